/*
 * Builds a WPF group box that lets a user create license requests, install and check license
 * files, and attach extra data to requests, with the licensing work handed to the static
 * LicenseManagerWrapper. Settings come in through dependency properties, so the host can bind or
 * set them in XAML. Their change callbacks keep related settings in step: the license type,
 * whether the IP list is enabled, and which extra-information widgets are visible. Button handlers
 * read those properties, run the wrapper call and report every outcome through message boxes
 * rather than exceptions. Two handler properties let the host supply extra request data before a
 * request is made, and take over the display of a checked license.
 */
using SELRONIX.LicenseManager.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SELRONIX.LicenseManager.LicenseManagerUI
{
    /// <summary>
    /// Interaction logic for LicenseManagementControl.xaml
    /// </summary>
    public partial class LicenseManagementControl : GroupBox, ILicenseManagementControl
    {
        public static readonly DependencyProperty LicenseControlHeaderProperty
            = DependencyProperty.Register(
                  nameof(LicenseControlHeader),
                  typeof(string), typeof(LicenseManagementControl),
                  new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AskLicenseRequestPathProperty
            = DependencyProperty.Register(
                  nameof(AskLicenseRequestPath),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false));

        public static readonly DependencyProperty LicenseRequestPathProperty
            = DependencyProperty.Register(
                  nameof(LicenseRequestPath),
                  typeof(string), typeof(LicenseManagementControl),
                  new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty LicenseInstallationPathProperty
            = DependencyProperty.Register(
                nameof(LicenseInstallationPath),
                typeof(string), typeof(LicenseManagementControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The callback runs only when the value really changes. The default MachineInformation
        /// therefore never fires it, and AvailableIPsEnabled keeps its own default of false until
        /// the type is first changed.
        /// </summary>
        public static readonly DependencyProperty LicenseTypeProperty
            = DependencyProperty.Register(
                  nameof(LicenseType),
                  typeof(DataLicenseType), typeof(LicenseManagementControl),
                  new PropertyMetadata(DataLicenseType.MachineInformation, LicenseTypePropertyChangedCallback));

        /// <summary>
        /// The default is the full array of enum values, so every type option is offered unless the
        /// host narrows the list.
        /// </summary>
        public static readonly DependencyProperty LicenseTypesProperty
            = DependencyProperty.Register(
                nameof(LicenseTypes),
                typeof(IEnumerable<DataLicenseType>), typeof(LicenseManagementControl),
                new PropertyMetadata(Enum.GetValues(typeof(DataLicenseType))));

        public static readonly DependencyProperty SelectedIPProperty
            = DependencyProperty.Register(
                  nameof(SelectedIP),
                  typeof(IPMacPair), typeof(LicenseManagementControl),
                  new PropertyMetadata(default(IPMacPair), SelectedIPPropertyChangedCallback));

        /// <summary>
        /// This has no metadata, so its default is null. The constructor replaces it with the
        /// detected addresses.
        /// </summary>
        public static readonly DependencyProperty AvailableIPsProperty
            = DependencyProperty.Register(
                    nameof(AvailableIPs),
                    typeof(IEnumerable<KeyValuePair<string, IPMacPair>>), typeof(LicenseManagementControl));

        public static readonly DependencyProperty AvailableIPsEnabledProperty
            = DependencyProperty.Register(
                  nameof(AvailableIPsEnabled),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false));

        /// <summary>
        /// When true, the inline info block is hidden, and btnCheckLicense_Click hands the license
        /// details to ExternalShowInfoHandler instead of filling the bound text properties.
        /// </summary>
        public static readonly DependencyProperty ExternalShowInfoProperty
            = DependencyProperty.Register(
                  nameof(ExternalShowInfo),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false, ExternalShowInfoChangedCallback));

        public static readonly DependencyProperty LicenseTypeEnabledProperty
            = DependencyProperty.Register(
                  nameof(LicenseTypeEnabled),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false));

        /// <summary>
        /// Both this flag and UseOnlyMachineInformation lock the type selector and force a specific
        /// LicenseType. If both are set, the one changed last decides the type.
        /// </summary>
        public static readonly DependencyProperty UseOnlyIPAddressProperty
            = DependencyProperty.Register(
                  nameof(UseOnlyIPAddress),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false, UseOnlyIPAddressChangedCallback));

        public static readonly DependencyProperty UseOnlyMachineInformationProperty
            = DependencyProperty.Register(
                  nameof(UseOnlyMachineInformation),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false, UseOnlyMachineInformationChangedCallback));

        public static readonly DependencyProperty IsEnableAppendExtraInfoProperty
            = DependencyProperty.Register(
                  nameof(IsEnableAppendExtraInfo),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false, IsEnableAppendExtraInfoChangedCallback));

        public static readonly DependencyProperty ExpirationDateTimeProperty
            = DependencyProperty.Register(
                  nameof(ExpirationDateTime),
                  typeof(string), typeof(LicenseManagementControl),
                  new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty LicenseTypeFromFileProperty
            = DependencyProperty.Register(
                  nameof(LicenseTypeFromFile),
                  typeof(string), typeof(LicenseManagementControl),
                  new PropertyMetadata(string.Empty));

        /// <summary>
        /// This default text shows until a license check fills in, or fails to fill in, the extra
        /// information.
        /// </summary>
        public static readonly DependencyProperty ExtraInformationProperty
            = DependencyProperty.Register(
                  nameof(ExtraInformation),
                  typeof(string), typeof(LicenseManagementControl),
                  new PropertyMetadata("No extra info"));

        public static readonly DependencyProperty AcceptExtraInfoProperty
            = DependencyProperty.Register(
                  nameof(AcceptExtraInfo),
                  typeof(bool), typeof(LicenseManagementControl),
                  new PropertyMetadata(false, AcceptExtraInfoChangedCallback));

        public LicenseManagementControl()
        {
            // InitializeComponent must run first, because the callbacks below reach named elements
            // such as showInfoBlock and btnAppendExtraInformation that only exist after the XAML
            // is loaded.
            InitializeComponent();
            Dictionary<string, IPMacPair> availableIPs = new Dictionary<string, IPMacPair>();
            // Each usable address becomes one list entry keyed by a readable label, shaped as
            // "Status: <status> - IP: <address> - Usable: <True/False>". Dictionary.Add throws on
            // a duplicate label, so two interfaces that give the same status, address and virtual
            // flag would make the constructor throw.
            foreach (var ipMac in LicenseManagerWrapper.UsableIpAddress())
            {
                var key = $"Status: {ipMac.OperationalStatus} - IP: {ipMac.IPAddress.ToString()} - Usable: {!ipMac.IsVirtualInterface}";
                availableIPs.Add(key, ipMac);
            }
            AvailableIPs = availableIPs;
            LicenseControlHeader = $"License management for {LicenseManagerWrapper.ApplicationName} at version {LicenseManagerWrapper.ApplicationVersion}";
            // This seeds the selector's enabled state from the current flag. Any later change to
            // UseOnlyIPAddress goes through UseOnlyIPAddressChangedCallback instead.
            LicenseTypeEnabled = !UseOnlyIPAddress;
        }

        public string LicenseControlHeader
        {
            get => (string)GetValue(LicenseControlHeaderProperty);
            set => SetValue(LicenseControlHeaderProperty, value);
        }

        public bool AskLicenseRequestPath
        {
            get => (bool)GetValue(AskLicenseRequestPathProperty);
            set => SetValue(AskLicenseRequestPathProperty, value);
        }

        public string LicenseRequestPath
        {
            get => (string)GetValue(LicenseRequestPathProperty);
            set => SetValue(LicenseRequestPathProperty, value);
        }

        /// <summary>
        /// This is built from LicenseInstallationPath on each read, so it always follows the
        /// current installation folder.
        /// </summary>
        public string LicenseFilename => licenseFilename(LicenseInstallationPath);

        public string LicenseRequestFilename => licenseRequestFilename(LicenseRequestPath);

        public string LicenseInstallationPath
        {
            get => (string)GetValue(LicenseInstallationPathProperty);
            set => SetValue(LicenseInstallationPathProperty, value);
        }

        /// <summary>
        /// This is called by btnGenLicRequest_Click before a request is generated. The handler can
        /// abort, supply an extra-data file path and ask for that file to be deleted afterwards.
        /// </summary>
        public EventHandler<ExtraInformationEventArgs> PrepareExtraInformationHandler { get; set; }

        /// <summary>
        /// This is called by btnCheckLicense_Click only when ExternalShowInfo is true. If it is
        /// null, a successful check shows nothing.
        /// </summary>
        public EventHandler<ShowExtraInformationEventArgs> ExternalShowInfoHandler { get; set; }

        public DataLicenseType LicenseType
        {
            get => (DataLicenseType)GetValue(LicenseTypeProperty);
            set => SetValue(LicenseTypeProperty, value);
        }

        private static void LicenseTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LicenseManagementControl).changedLicenseType((DataLicenseType)e.OldValue, (DataLicenseType)e.NewValue);
        }

        public IEnumerable<DataLicenseType> LicenseTypes
        {
            get => (IEnumerable<DataLicenseType>)GetValue(LicenseTypesProperty);
            set => SetValue(LicenseTypesProperty, value);
        }

        public IPMacPair SelectedIP
        {
            get => (IPMacPair)GetValue(SelectedIPProperty);
            set => SetValue(SelectedIPProperty, value);
        }

        private static void SelectedIPPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public IEnumerable<KeyValuePair<string, IPMacPair>> AvailableIPs
        {
            get => (IEnumerable<KeyValuePair<string, IPMacPair>>)GetValue(AvailableIPsProperty);
            set => SetValue(AvailableIPsProperty, value);
        }

        public bool AvailableIPsEnabled
        {
            get => (bool)GetValue(AvailableIPsEnabledProperty);
            set => SetValue(AvailableIPsEnabledProperty, value);
        }

        public bool ExternalShowInfo
        {
            get => (bool)GetValue(ExternalShowInfoProperty);
            set => SetValue(ExternalShowInfoProperty, value);
        }

        private static void ExternalShowInfoChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LicenseManagementControl).showInfoBlock.Visibility = ((bool)e.NewValue) == true ? Visibility.Collapsed : Visibility.Visible;
        }

        public bool LicenseTypeEnabled
        {
            get => (bool)GetValue(LicenseTypeEnabledProperty);
            set => SetValue(LicenseTypeEnabledProperty, value);
        }

        public bool UseOnlyIPAddress
        {
            get => (bool)GetValue(UseOnlyIPAddressProperty);
            set => SetValue(UseOnlyIPAddressProperty, value);
        }

        private static void UseOnlyIPAddressChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LicenseManagementControl).LicenseTypeEnabled = !(bool)e.NewValue;
            (d as LicenseManagementControl).LicenseType = DataLicenseType.IPInformation;
        }

        public bool UseOnlyMachineInformation
        {
            get => (bool)GetValue(UseOnlyMachineInformationProperty);
            set => SetValue(UseOnlyMachineInformationProperty, value);
        }

        private static void UseOnlyMachineInformationChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LicenseManagementControl).LicenseTypeEnabled = !(bool)e.NewValue;
            (d as LicenseManagementControl).LicenseType = DataLicenseType.MachineInformation;
        }

        public bool IsEnableAppendExtraInfo
        {
            get => (bool)GetValue(IsEnableAppendExtraInfoProperty);
            set => SetValue(IsEnableAppendExtraInfoProperty, value);
        }

        private static void IsEnableAppendExtraInfoChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LicenseManagementControl lmc = (d as LicenseManagementControl);
            // The append button needs both IsEnableAppendExtraInfo and AcceptExtraInfo. Each of
            // the two callbacks reads the other property, so the result is the same whichever is
            // set first.
            lmc.btnAppendExtraInformation.Visibility = (((bool)e.NewValue) == true && lmc.AcceptExtraInfo == true ? Visibility.Visible : Visibility.Collapsed);
        }

        public string ExpirationDateTime
        {
            get => (string)GetValue(ExpirationDateTimeProperty);
            set => SetValue(ExpirationDateTimeProperty, value);
        }

        public string LicenseTypeFromFile
        {
            get => (string)GetValue(LicenseTypeFromFileProperty);
            set => SetValue(LicenseTypeFromFileProperty, value);
        }

        public string ExtraInformation
        {
            get => (string)GetValue(ExtraInformationProperty);
            set => SetValue(ExtraInformationProperty, value);
        }

        public bool AcceptExtraInfo
        {
            get => (bool)GetValue(AcceptExtraInfoProperty);
            set => SetValue(AcceptExtraInfoProperty, value);
        }

        private static void AcceptExtraInfoChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LicenseManagementControl lmc = (d as LicenseManagementControl);
            lmc.btnAppendExtraInformation.Visibility = (((bool)e.NewValue) == true && lmc.IsEnableAppendExtraInfo == true ? Visibility.Visible : Visibility.Collapsed);
            // The extra-data group depends on AcceptExtraInfo alone, while the append button
            // inside that logic also needs IsEnableAppendExtraInfo.
            lmc.extraDataGroup.Visibility = (bool)e.NewValue == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void changedLicenseType(DataLicenseType oldValue, DataLicenseType newValue)
        {
            // The list is reset first, so that every type other than IPInformation ends with the
            // IP list disabled.
            AvailableIPsEnabled = false;
            switch (newValue)
            {
                case DataLicenseType.MachineInformation:
                    break;
                case DataLicenseType.IPInformation:
                    AvailableIPsEnabled = true;
                    break;
                default:
                    break;
            }
        }

        private string licenseFilename(string folderPath)
        {
            // Path.Combine with an empty folder, which is the property default, returns just the
            // file name. The lookup then resolves against the process's current directory.
            return Path.Combine(folderPath, LicenseManagerWrapper.LicenseFilename);
        }

        private string licenseRequestFilename(string folderPath)
        {
            return Path.Combine(folderPath, LicenseManagerWrapper.LicenseRequestFilename);
        }

        /// <summary>
        /// This is a convenience overload that runs the full check and discards the expiration,
        /// type and extra data.
        /// </summary>
        public bool CheckLicense(string filePath = null)
        {
            DateTime expirationDt = DateTime.MinValue;
            DataLicenseType type = DataLicenseType.IPInformation;
            byte[] extra = null;
            return CheckLicense(out expirationDt, out type, out extra, filePath);
        }

        /// <summary>
        /// filePath is a folder, not a file. The license is looked up as
        /// LicenseManagerWrapper.LicenseFilename inside it, and a null folder means
        /// LicenseInstallationPath.
        /// </summary>
        public bool CheckLicense(out DateTime expirationDt,
                                 out DataLicenseType info,
                                 out byte[] extra,
                                 string filePath = null)
        {
            // The out values are assigned before any check, so callers get these fallbacks on
            // every false return.
            expirationDt = DateTime.MinValue;
            info = DataLicenseType.IPInformation;
            extra = null;
            if (filePath == null) filePath = LicenseInstallationPath;
            // Check license file existence
            if (File.Exists(licenseFilename(filePath)))
            {
                try
                {
                    // Success is judged only by the wrapper not throwing. Any exception becomes a
                    // message box and a false return, so callers never see it.
                    LicenseManagerWrapper.CheckLicense(filePath, out expirationDt, out info, out extra);
                    return true;
                }
                catch (CorruptedLicenseFileException)
                {
                    // For a corrupted file, the reason text comes from TestLicenseFailReason. That
                    // method can show its own error box and return null, and then this box shows
                    // no text.
                    MessageBox.Show(TestLicenseFailReason(filePath), "Corrupted file Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show($"Missing file license for {LicenseManagerWrapper.ApplicationName}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        /// <summary>
        /// This returns the wrapper's text explaining why the license in the folder fails. It
        /// returns null, after showing an error, when the file is missing or the wrapper throws.
        /// The detailed InvalidLicenseType result is discarded.
        /// </summary>
        public string TestLicenseFailReason(string filePath = null)
        {
            if (filePath == null) filePath = LicenseInstallationPath;
            // Check license file existence
            if (File.Exists(licenseFilename(filePath)))
            {
                try
                {
                    InvalidLicenseType type;
                    return LicenseManagerWrapper.TestLicenseFailReason(filePath, out type);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show($"Missing file license for {LicenseManagerWrapper.ApplicationName}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        private void btnGenLicRequest_Click(object sender, RoutedEventArgs e)
        {
            ExtraInformationEventArgs args = new ExtraInformationEventArgs();

            try
            {
                // The host handler runs before anything else, so it can cancel the request or
                // supply ExtraDataFilePath. The finally block still honours DeleteFile after an
                // abort.
                PrepareExtraInformationHandler?.Invoke(this, args);
                if (args.Aborted == true) return;

                DataLicenseType requestType = LicenseType;
                string licenseRequestPathToUse = LicenseRequestPath;

                // In ask mode, the request is first generated in a new, uniquely named temporary
                // folder and then copied to wherever the user chooses. Otherwise it stays in
                // LicenseRequestPath.
                if (AskLicenseRequestPath == true)
                {
                    // I'll use a temp dir to store the license request
                    licenseRequestPathToUse = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    if (Directory.Exists(licenseRequestPathToUse) == false) Directory.CreateDirectory(licenseRequestPathToUse);
                }

                switch (requestType)
                {
                    case DataLicenseType.MachineInformation:
                        LicenseManagerWrapper.LicenseByMachineId(licenseRequestPathToUse, args.ExtraDataFilePath);
                        break;
                    case DataLicenseType.IPInformation:
                        // An IP request needs a selected address. Returning here skips the save
                        // step but still runs the finally cleanup.
                        if (SelectedIP == null)
                        {
                            MessageBox.Show("Select an IP from the list.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        LicenseManagerWrapper.LicenseByIpAddress(licenseRequestPathToUse, SelectedIP.IPAddress, args.ExtraDataFilePath);
                        break;
                }

                if (AskLicenseRequestPath == true)
                {
                    // The filter allows only the exact name <ApplicationName>.licreq. The dialog
                    // opens in LicenseRequestPath even though the file is generated in the
                    // temporary folder.
                    SaveFileDialog sfd = new SaveFileDialog()
                    {
                        InitialDirectory = LicenseRequestPath,
                        Filter = $"{LicenseManagerWrapper.ApplicationName} license request ({LicenseManagerWrapper.ApplicationName}.licreq)|{LicenseManagerWrapper.ApplicationName}.licreq",
                        FileName = $"{LicenseManagerWrapper.ApplicationName}.licreq",
                        OverwritePrompt = true,
                    };

                    if (sfd.ShowDialog() == true)
                    {
                        // The copy overwrites, because the dialog has already asked the user about
                        // replacing an existing file.
                        File.Copy(licenseRequestFilename(licenseRequestPathToUse), sfd.FileName, true);
                        MessageBox.Show(sfd.FileName, "License request available in", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // The temporary folder and its request are removed whether or not the user
                    // saved a copy. Cancelling the dialog therefore discards the generated
                    // request.
                    if (Directory.Exists(licenseRequestPathToUse) == true) Directory.Delete(licenseRequestPathToUse, true);
                }
                else
                {
                    MessageBox.Show(licenseRequestFilename(licenseRequestPathToUse), "License request available in", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                try
                {
                    // This cleanup swallows every error, so a failed delete can never replace the
                    // message the user has already seen.
                    if (args.DeleteFile == true) File.Delete(args.ExtraDataFilePath);
                }
                catch { }
            }
        }

        private void btnAddLicense_Click(object sender, RoutedEventArgs e)
        {
            // The filter allows only the exact name <ApplicationName>.lic, and it suggests
            // LicenseRequestPath as the starting folder.
            OpenFileDialog ofd = new OpenFileDialog()
            {
                InitialDirectory = LicenseRequestPath,
                Filter = $"{LicenseManagerWrapper.ApplicationName} license file ({LicenseManagerWrapper.ApplicationName}.lic)|{LicenseManagerWrapper.ApplicationName}.lic",
                CheckFileExists = true,
            };

            if (ofd.ShowDialog() == true)
            {
                string parentPath = Path.GetDirectoryName(ofd.FileName);

                // This is an exact string comparison. A picked file that already sits in the
                // installation folder is refused, but the same folder written with different case
                // or a trailing separator would not be caught.
                if (LicenseInstallationPath == parentPath)
                {
                    MessageBox.Show("Cannot install in the folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Validation runs on the folder the file was picked from, through CheckLicense.
                // CheckLicense looks for LicenseManagerWrapper.LicenseFilename there rather than
                // reading ofd.FileName directly, and it reports any failure itself.
                if (File.Exists(ofd.FileName)
                    && CheckLicense(out DateTime expirationDt, out DataLicenseType type, out byte[] extra, parentPath))
                {
                    if (Directory.Exists(LicenseInstallationPath) == false) Directory.CreateDirectory(LicenseInstallationPath);
                    if (File.Exists(LicenseFilename) == true)
                    {
                        if (MessageBox.Show("Overwrite?", "License already installed.", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                        // The old license is deleted before copying, because File.Copy without the
                        // overwrite flag throws when the target exists. Errors from creating the
                        // folder or copying are not caught here.
                        File.Delete(LicenseFilename);
                    }
                    File.Copy(ofd.FileName, LicenseFilename);
                    MessageBox.Show("License installed.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void btnCheckLicense_Click(object sender, RoutedEventArgs e)
        {
            DateTime expirationDt;
            DataLicenseType info;
            byte[] extra;
            // This checks the installed license at LicenseInstallationPath. On failure,
            // CheckLicense has already shown the reason, so nothing more happens.
            if (CheckLicense(out expirationDt, out info, out extra))
            {
                if (ExternalShowInfo == true)
                {
                    if (ExternalShowInfoHandler != null)
                    {
                        ShowExtraInformationEventArgs args = new ShowExtraInformationEventArgs(expirationDt, info);

                        try
                        {
                            // The extra bytes are written to a fresh temporary file, and the
                            // handler gets its path. The handler can clear DeleteFile to keep the
                            // file. A null extra array makes WriteAllBytes throw, which ends up in
                            // the error box below.
                            string tempFile = Path.GetTempFileName();
                            File.WriteAllBytes(tempFile, extra);
                            args.ExtraDataFilePath = tempFile;
                            args.DeleteFile = true;
                            ExternalShowInfoHandler.Invoke(this, args);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Failed to get extra information. Reason is {ex.Message}", string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            if (args.DeleteFile == true && File.Exists(args.ExtraDataFilePath)) File.Delete(args.ExtraDataFilePath);
                        }
                    }
                }
                else
                {
                    // The date is formatted by DateTime's default, culture-dependent ToString.
                    ExpirationDateTime = $"Expires on {expirationDt}";
                    LicenseTypeFromFile = $"Type: {info}";
                    try
                    {
                        // The bytes go through a temporary file and are read back as text.
                        // ReadAllText detects a byte-order mark or assumes UTF-8. If extra is
                        // null, the write throws and the failure text replaces the extra
                        // information.
                        string tempFile = Path.GetTempFileName();
                        File.WriteAllBytes(tempFile, extra);
                        ExtraInformation = File.ReadAllText(tempFile);
                    }
                    catch (Exception ex)
                    {
                        ExtraInformation = $"Failed to get extra information. Reason is {ex.Message}";
                    }
                }
            }
        }

        private void btnAppendExtraInformation_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other dialogs, this filter accepts any *.licreq name. The chosen request
            // and a second, freely chosen data file are passed to AddExtraData.
            OpenFileDialog ofd = new OpenFileDialog()
            {
                InitialDirectory = LicenseRequestPath,
                Filter = $"{LicenseManagerWrapper.ApplicationName} license file (*.licreq)| *.licreq",
                CheckFileExists = true,
            };

            if (ofd.ShowDialog() == true)
            {
                OpenFileDialog extraDataDialog = new OpenFileDialog()
                {
                    InitialDirectory = LicenseRequestPath,
                    Filter = "Extra data (*.*)| *.*",
                    CheckFileExists = true,
                };

                if (extraDataDialog.ShowDialog() == true)
                {
                    try
                    {
                        try
                        {
                            // The first attempt does not overwrite. The wrapper's
                            // InvalidOperationException is treated as the "already has extra data"
                            // case, and its message becomes the confirm box caption.
                            LicenseManagerWrapper.AddExtraData(ofd.FileName, extraDataDialog.FileName, false);
                        }
                        catch (InvalidOperationException ex)
                        {
                            if (MessageBox.Show("Overwrite?", ex.Message, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                // The overwriting retry sits inside the outer try, so its failures
                                // reach the generic error box below.
                                LicenseManagerWrapper.AddExtraData(ofd.FileName, extraDataDialog.FileName, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}
