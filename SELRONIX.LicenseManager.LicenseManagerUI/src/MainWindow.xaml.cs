/*
 * Hosts the license manager control in a WPF window and seeds both from static configuration. The
 * constructor copies the configured paths and flags into the window's dependency properties,
 * adjusts the layout, and then pushes those values to the control once. Later changes to the
 * window's properties are not forwarded. The one exception is the extra-data file path, which is
 * never pushed: the control's extra-information callback reads it from the window each time it
 * runs.
 */
using SELRONIX.LicenseManager.Common;
using System.Windows;

namespace SELRONIX.LicenseManager.LicenseManagerUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly DependencyProperty LicenseRequestPathProperty = DependencyProperty.Register("LicenseRequestPath", typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public string LicenseRequestPath
        {
            get => (string)GetValue(LicenseRequestPathProperty);
            set => SetValue(LicenseRequestPathProperty, value);
        }

        public static readonly DependencyProperty LicenseInstallationPathProperty = DependencyProperty.Register("LicenseInstallationPath", typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public string LicenseInstallationPath
        {
            get => (string)GetValue(LicenseInstallationPathProperty);
            set => SetValue(LicenseInstallationPathProperty, value);
        }

        /// <summary>
        /// Unlike the other paths, this one is not loaded from configuration, so it stays empty
        /// until something else sets it. It is only consumed by RequestExtraInfo.
        /// </summary>
        public static readonly DependencyProperty ExtraDataFilePathProperty = DependencyProperty.Register("ExtraDataFilePath", typeof(string), typeof(MainWindow), new PropertyMetadata(string.Empty));
        public string ExtraDataFilePath
        {
            get => (string)GetValue(ExtraDataFilePathProperty);
            set => SetValue(ExtraDataFilePathProperty, value);
        }

        public static readonly DependencyProperty UseOnlyIPAddressProperty = DependencyProperty.Register("UseOnlyIPAddress", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public bool UseOnlyIPAddress
        {
            get => (bool)GetValue(UseOnlyIPAddressProperty);
            set => SetValue(UseOnlyIPAddressProperty, value);
        }

        public static readonly DependencyProperty UseOnlyMachineInformationProperty = DependencyProperty.Register("UseOnlyMachineInformation", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public bool UseOnlyMachineInformation
        {
            get => (bool)GetValue(UseOnlyMachineInformationProperty);
            set => SetValue(UseOnlyMachineInformationProperty, value);
        }

        /// <summary>
        /// The default is read from configuration when the static field is initialized, which
        /// happens once per type and not once per window. The constructor never assigns this
        /// property, so every new window starts with that value.
        /// </summary>
        public static readonly DependencyProperty AcceptExtraInfoProperty = DependencyProperty.Register("AcceptExtraInfo", typeof(bool), typeof(MainWindow), new PropertyMetadata(LicenseManagerUIConfiguration.AcceptExtraInfo));
        public bool AcceptExtraInfo
        {
            get => (bool)GetValue(AcceptExtraInfoProperty);
            set => SetValue(AcceptExtraInfoProperty, value);
        }

        /// <summary>
        /// Starts as Visible. The constructor switches it to Collapsed only when the configuration
        /// flag is false.
        /// </summary>
        public static readonly DependencyProperty LicenseManagerUIShowPathGridProperty = DependencyProperty.Register("LicenseManagerUIShowPathGrid", typeof(Visibility), typeof(MainWindow), new PropertyMetadata(Visibility.Visible));
        public Visibility LicenseManagerUIShowPathGrid
        {
            get => (Visibility)GetValue(LicenseManagerUIShowPathGridProperty);
            set => SetValue(LicenseManagerUIShowPathGridProperty, value);
        }

        public MainWindow()
        {
            // Must run before the statements below, because it creates the named elements upGrid
            // and licManagerControl that they use.
            InitializeComponent();

            Title = string.Format("License Manager UI - {0} - {1}", "JCOBridge", "2.4.6.0");

            LicenseRequestPath = LicenseManagerUIConfiguration.LicenseRequestPath;
            LicenseInstallationPath = LicenseManagerUIConfiguration.LicenseInstallationPath;
            UseOnlyIPAddress = LicenseManagerUIConfiguration.UseOnlyIPAddress;
            UseOnlyMachineInformation = LicenseManagerUIConfiguration.UseOnlyMachineInformation;
            if (!LicenseManagerUIConfiguration.LicenseManagerUIShowPathGrid) LicenseManagerUIShowPathGrid = Visibility.Collapsed;
            // Setting the third row's height to zero hides that row without removing its elements.
            // The indexer throws if upGrid has fewer than three row definitions.
            if (!AcceptExtraInfo) upGrid.RowDefinitions[2].Height = new GridLength(0);
            // The control has no path grid; the other settings and the extra-data hook go to it.
            licManagerControl.LicenseRequestPath = LicenseRequestPath;
            licManagerControl.LicenseInstallationPath = LicenseInstallationPath;
            licManagerControl.UseOnlyIPAddress = UseOnlyIPAddress;
            licManagerControl.UseOnlyMachineInformation = UseOnlyMachineInformation;
            licManagerControl.AcceptExtraInfo = AcceptExtraInfo;
            // Passing the method, rather than the current ExtraDataFilePath value, defers reading
            // the path until the control asks for extra information.
            licManagerControl.PrepareExtraInformationHandler = RequestExtraInfo;
        }
        private void RequestExtraInfo(object sender, ExtraInformationEventArgs args)
        {
            // Reads the window's current value at call time, so a path set after construction
            // still reaches the control. If the path was never set, the empty default is passed.
            args.ExtraDataFilePath = ExtraDataFilePath;
        }
    }
}
