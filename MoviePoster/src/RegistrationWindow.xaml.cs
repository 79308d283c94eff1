/*
 * Shows the product's registration state and lets the user activate, import or back up a license.
 * The constructor calls init, which builds the shared _licenseManager, reads the license file
 * under locations.systemLocation and picks one of two grids. Activation and import write the
 * resulting license to that file and to the current user's registry. Backup reads that file, falls
 * back to the registry, and writes the license to a chosen path. Status text goes to lblMessage
 * and lblerror, and details of a valid or trial license go to the Reg* labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Registration;
using static System.Environment;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        /// <summary>
        /// Set once by init from the constructor. activate, importExsistingLicense and
        /// exportExsistingLicense use it for saving and activation, so they rely on init having run
        /// first.
        /// </summary>
        private ProductLicenseManager _licenseManager;
        private List<string> activationBindings;


        public RegistrationWindow()
        {
            // Must come before init, because init writes to lblMessage, lblerror and the Reg*
            // labels defined in the XAML.
            InitializeComponent();
            // init returns true only for a Valid or Trial license; every other outcome, including
            // a missing file, shows the new-registration form.
            if (init())
            {
                showRegisteredInfo();
            }
            else
            {
                showNewRegistration();
            }
        }

        /// <summary>
        /// The two grids are toggled as a pair, so exactly one is visible and enabled at a time;
        /// showRegisteredInfo is its mirror.
        /// </summary>
        private void showNewRegistration()
        {
            NewRegistrationGrid.Visibility = Visibility.Visible;
            NewRegistrationGrid.IsEnabled = true;
            RegisteredInfoGrid.Visibility = Visibility.Hidden;
            RegisteredInfoGrid.IsEnabled = false;
        }

        private void showRegisteredInfo()
        {
            NewRegistrationGrid.Visibility = Visibility.Hidden;
            NewRegistrationGrid.IsEnabled = false;
            RegisteredInfoGrid.Visibility = Visibility.Visible;
            RegisteredInfoGrid.IsEnabled = true;
        }

        /// <summary>
        /// Only switches the view back to the registration form; the saved file and registry entry
        /// are not touched here.
        /// </summary>
        private void voidRegistration()
        {
            showNewRegistration();
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The view changes only when the user answers Yes; No leaves the registered view as it
            // was.
            if (MessageBox.Show(
                    "This will void your current registration! Are you sure you want to Continue?",
                    "Warning!", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                voidRegistration();
            }
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            if (activate())
            {
                // Startup display is turned off only after a successful activation, and Save
                // persists it for later runs.
                Properties.Settings.Default.ShowRegistrationOnStartup = false;
                Properties.Settings.Default.Save();
                showRegisteredInfo();
            }
        }

        protected ProductLicenseManager InitializeLicenseManager()
        {
            // The string from Helpers.GetResourceString is handed straight to the
            // ProductLicenseManager constructor; LoadLicenceFromFile and LoadLicenceFromRegistry
            // build their own managers the same way.
            var publicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            return new ProductLicenseManager(publicKey);
        }

        private void populateRegistrationDetails(ProductLicense l)
        {
            // Any exception while reading the license fields is swallowed, so labels set before
            // the failure keep their new values and the rest keep their old ones.
            try
            {
                RegEmail.Content = l.LicenseInfo.RegisteredToEmail;
                RegFirstName.Content = l.LicenseInfo.RegisteredToFirstName;
                RegLastName.Content = l.LicenseInfo.RegisteredToLastName;
                RegType.Content = l.LicenseInfo.RegistrationCode;
                var RegTemp = "";
                // Example: TrialDays 30 and TrialDaysLeft 12 give "30 Trial , 12 Days Remaining";
                // with TrialDays 0 or less the details label is cleared.
                if (l.TrialDays > 0)
                {
                    RegTemp = l.TrialDays + " Trial , " + l.TrialDaysLeft + " Days Remaining";
                }
                else
                {
                    RegTemp = "";
                }

                RegDetails.Content = RegTemp;
            }
            catch
            {
            }
        }

        private bool init()
        {
            _licenseManager = InitializeLicenseManager();

            var FileLocation = locations.systemLocation;


            var registered = false;

            // Without the file there is no retry loop, registered stays false and the window
            // reports the file as not found.
            if (File.Exists(Path.Combine(FileLocation, "MoviePoster.lic")))
            {
                var i = 0;
                var retry = 10;
                var isRead = false;
                // Up to 10 attempts are made. A recognised status (Valid, Trial, Expired,
                // InvalidIdentity) ends the loop, while any other status leads to another read. If
                // all 10 fail, the last status reason stays on screen.
                while (i < retry && isRead == false)
                {
                    i++;
                    var license = _licenseManager.LoadLicenseFromFile(Path.Combine(FileLocation, "MoviePoster.lic"));
                    switch (license.Status)
                    {
                        case LicenseStatus.Valid:
                            lblMessage.Content = "This copy of MoviePoster has been registered.";
                            lblerror.Content = "";
                            populateRegistrationDetails(license);
                            registered = true;
                            isRead = true;
                            break;
                        case LicenseStatus.Trial:
                            lblMessage.Content = "This copy of MoviePoster has been registered as a trial. ";
                            lblerror.Content = license.StatusReason;
                            populateRegistrationDetails(license);
                            // Only Valid and Trial set registered; Expired and InvalidIdentity
                            // stop retrying but still lead to the new-registration form.
                            registered = true;
                            isRead = true;
                            break;
                        case LicenseStatus.Expired:
                            lblMessage.Content = "The trial period has expired.";
                            lblerror.Content = license.StatusReason;
                            isRead = true;
                            break;
                        case LicenseStatus.InvalidIdentity:
                            lblMessage.Content = "The current registration is not valid for this machine.";
                            lblerror.Content = "";
                            isRead = true;
                            break;
                        default:
                            lblMessage.Content = "MoviePoster is not registered.";
                            lblerror.Content = license.StatusReason;
                            isRead = false;
                            break;
                    }

                    // The pause follows every attempt, including the one that ends the loop. Ten
                    // unrecognised reads therefore hold this thread for about 5 seconds.
                    Thread.Sleep(500);
                }
            }
            else
            {
                lblMessage.Content = "MoviePoster is not registered.";
                lblerror.Content = "License File Was Not Found";
            }

            return registered;
        }

        /// <summary>
        /// Returns the license from the last read attempt, or a NoLicense license with reason "Not
        /// Found" when the path does not exist. It uses its own manager, not _licenseManager.
        /// </summary>
        private ProductLicense LoadLicenceFromFile(string FileName)
        {
            ProductLicenseManager mgr;

            ProductLicense license = null;
            var publicKey =
                Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            mgr = new ProductLicenseManager(publicKey);
            var FileLocation = locations.systemLocation;

            if (File.Exists(FileName))
            {
                var i = 0;
                var retry = 10;
                var isRead = false;
                while (i < retry && isRead == false)
                {
                    i++;
                    license = mgr.LoadLicenseFromFile(FileName);

                    // The same four statuses that end the loop in init end it here; other statuses
                    // trigger up to 10 reads, 500 ms apart.
                    if (license.Status == LicenseStatus.Valid || license.Status == LicenseStatus.Trial ||
                        license.Status == LicenseStatus.Expired || license.Status == LicenseStatus.InvalidIdentity)
                        isRead = true;
                    else
                        isRead = false;


                    Thread.Sleep(500);
                }
            }
            else
            {
                license = new ProductLicense(LicenseStatus.NoLicense, "Not Found");
            }

            return license;
        }

        /// <summary>
        /// Mirrors LoadLicenceFromFile, but reads through LoadLicenseFromRegistry and is gated on
        /// the subkey VendorName\ProductName\Registration existing under the current user's hive.
        /// </summary>
        private ProductLicense LoadLicenceFromRegistry(string VendorName, string ProductName)
        {
            ProductLicenseManager mgr;

            ProductLicense license = null;
            var publicKey =
                Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            mgr = new ProductLicenseManager(publicKey);
            var FileLocation = locations.systemLocation;

            var key = Registry.CurrentUser.OpenSubKey("Software", true);
            var RegPath = VendorName + "\\" + ProductName + "\\Registration";
            // If that subkey is missing, the result is a NoLicense license with reason "Not Found"
            // and no read is attempted.
            if (Registry.CurrentUser.OpenSubKey(RegPath) != null)
            {
                var i = 0;
                var retry = 10;
                var isRead = false;
                while (i < retry && isRead == false)
                {
                    i++;
                    license = mgr.LoadLicenseFromRegistry(VendorName, ProductName);

                    if (license.Status == LicenseStatus.Valid || license.Status == LicenseStatus.Trial ||
                        license.Status == LicenseStatus.Expired || license.Status == LicenseStatus.InvalidIdentity)
                        isRead = true;
                    else
                        isRead = false;


                    Thread.Sleep(500);
                }
            }
            else
            {
                license = new ProductLicense(LicenseStatus.NoLicense, "Not Found");
            }

            return license;
        }

        /// <summary>
        /// Copies a chosen license file into the system location and the registry, whatever status
        /// the load returned; any failure is swallowed without a message.
        /// </summary>
        private void importExsistingLicense(string sourceFileName)
        {
            try
            {
                var destFileName = Path.Combine(locations.systemLocation, "MoviePoster.lic");
                var VendorName = "BrabeVo";
                var ProductName = "MoviePoster";
                var license = LoadLicenceFromFile(sourceFileName);
                _licenseManager.SaveLicenseToFile(destFileName, license);
                _licenseManager.SaveLicenseToRegistry(VendorName, ProductName, license);
            }
            catch
            {
            }
        }


        private void exportExsistingLicense(string destFileName)
        {
            try
            {
                var sourceFileName = Path.Combine(locations.systemLocation, "MoviePoster.lic");
                var license = LoadLicenceFromFile(sourceFileName);
                // The registry is consulted only when the file gave NoLicense. A failure there
                // keeps the NoLicense result, which is still written to the destination.
                if (license.Status == LicenseStatus.NoLicense)
                    try
                    {
                        license = LoadLicenceFromRegistry("BrabeVo", "MoviePoster");
                    }
                    catch
                    {
                    }

                _licenseManager.SaveLicenseToFile(destFileName, license);
            }
            catch
            { }
        }
        
        private bool activate()
        {
            var result = false;
            try
            {
                var FileLocation = locations.systemLocation;
                string destFileName = Path.Combine(FileLocation, "MoviePoster.lic");
                var VendorName = "BrabeVo";
                var ProductName = "MoviePoster";
                // The wait cursor is reset on the next line after ActivateProduct returns.
                this.Cursor = Cursors.Wait;
                string activationBinding = "activationBinding3";


                // The registration code, names and email come straight from the text boxes; the
                // returned license's status decides everything below.
                var license = _licenseManager.ActivateProduct(activationBinding, txtRegistrationCode.Text,
                    txtFirstName.Text, txtLastName.Text, txtEmail.Text);
                
                Cursor = Cursors.Arrow;
                switch (license.Status)
                {
                    case LicenseStatus.Valid:
                        lblMessage.Content =
                            "The registration key is correct! MoviePoster is now registered.";
                        // Only Valid and Trial save the license, to both the file and the
                        // registry, and make activate return true; the other statuses just report
                        // on the labels.
                        _licenseManager.SaveLicenseToFile(destFileName, license);
                        _licenseManager.SaveLicenseToRegistry(VendorName, ProductName, license);
                        populateRegistrationDetails(license);
                        result = true;
                        break;
                    case LicenseStatus.Trial:
                        lblMessage.Content = "This registration code has a trial.";
                        lblerror.Content = license.StatusReason;
                        result = true;
                        _licenseManager.SaveLicenseToFile(destFileName, license);
                        _licenseManager.SaveLicenseToRegistry(VendorName, ProductName, license);
                        populateRegistrationDetails(license);
                        break;
                    case LicenseStatus.Expired:
                        lblMessage.Content = "The trial period has expired.";
                        lblerror.Content = license.StatusReason;
                        break;
                    case LicenseStatus.InvalidActivation:
                        lblMessage.Content = "There was an error trying to register MoviePoster.";
                        lblerror.Content = license.StatusReason;
                        break;
                    case LicenseStatus.ActivationTotalExceeded:
                        lblMessage.Content = "Maximum registrations have been exceeded.";
                        lblerror.Content = "";
                        break;
                    default:
                        lblMessage.Content = "The registration key you entered is not valid.";
                        lblerror.Content = "";
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception in activation or saving is logged with its message, and activate
                // returns false unless result was already set.
                PosterController.LogWriter.WriteLine("Error saving registration: " + e.Message);
            }

            return result;
        }

        private void txtRegistrationCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The Register button is enabled only for a code of exactly 35 characters. For
            // example, 34 or 36 characters leave it disabled.
            if (!string.IsNullOrEmpty(txtRegistrationCode.Text) && txtRegistrationCode.Text.Length == 35)
                RegisterButton.IsEnabled = true;

            else
                RegisterButton.IsEnabled = false;
        }

        private void ImportRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            var FileDialog = new System.Windows.Forms.OpenFileDialog();
            FileDialog.FileName = "MoviePoster.lic";
            FileDialog.Filter = "MoviePoster License File (*.lic)|*.lic";
            FileDialog.CheckFileExists = true;
            // Both dialogs open in the user's Personal folder with MoviePoster.lic as the
            // suggested name.
            FileDialog.InitialDirectory = GetFolderPath(SpecialFolder.Personal);
            var Result = FileDialog.ShowDialog();

            if (Result == System.Windows.Forms.DialogResult.OK)
            {
                var file = FileDialog.FileName;
                importExsistingLicense(file);
                // Runs after any confirmed import, whether or not importExsistingLicense
                // succeeded.
                showRegisteredInfo();
            }
        }

        private void backupRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            var FileDialog = new System.Windows.Forms.SaveFileDialog();
            FileDialog.AddExtension = true;
            FileDialog.FileName = "MoviePoster.lic";
            FileDialog.CheckFileExists = false;
            FileDialog.Filter = "MoviePoster License File (*.lic)|*.lic";
            FileDialog.InitialDirectory = GetFolderPath(SpecialFolder.Personal);
            var Result = FileDialog.ShowDialog();

            if (Result == System.Windows.Forms.DialogResult.OK)
            {
                var file = FileDialog.FileName;
                // Nothing reports the result; errors inside exportExsistingLicense are swallowed.
                exportExsistingLicense(file);
            }
        }
    }
}
