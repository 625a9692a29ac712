using System.Windows;

namespace SELRONIX.LicenseManager.LicenseManagerUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
