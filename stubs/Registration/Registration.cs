// Stand-in for the maker's licence and update library (Registration), the client of a licence server
// that is not rebuilt here. It always refuses: no licence it loads or activates is Valid or Trial, it
// sends no check-in and reports no update. It holds no key and verifies nothing.
using System;
using System.IO;
using System.Reflection;

namespace Registration
{
    public enum LicenseStatus
    {
        NotRegistered,
        Initializing,
        Valid,
        Full,
        Trial,
        Expired,
        Blacklisted,
        Corrupt,
        Error,
        Signature_Verification_Failed,
        InvalidIdentity,
        InvalidActivation,
        ActivationTotalExceeded,
        NoLicense
    }

    public class LicenseInfo
    {
        public string RegistrationCode { get; set; }
        public string machineHash { get; set; }
        public string RegisteredToFirstName { get; set; }
        public string RegisteredToLastName { get; set; }
        public string RegisteredToEmail { get; set; }
    }

    public class ProductLicense
    {
        public ProductLicense(LicenseStatus status, string reason)
        {
            Status = status;
            StatusReason = reason;
            LicenseInfo = new LicenseInfo();
        }

        public LicenseStatus Status { get; private set; }
        public string StatusReason { get; private set; }
        public LicenseInfo LicenseInfo { get; private set; }
        /// <summary>
        /// Both trial counters are fixed at zero here, whatever the status, while the library
        /// reports the remaining days of a Trial licence.
        /// </summary>
        public int TrialDays { get { return 0; } }
        public string TrialDaysLeft { get { return "0"; } }
    }

    public class UpdateInfo
    {
        public string Version { get; set; }
        public string DownloadURL { get; set; }
        public string releaseNotes { get; set; }
    }

    public class ProductLicenseManager
    {
        public ProductLicenseManager(string publicKey)
        {
        }

        public ProductLicense LoadLicense(string productName)
        {
            return new ProductLicense(LicenseStatus.NoLicense, "No licence server");
        }

        public ProductLicense LoadLicenseFromFile(string fileName)
        {
            if (!File.Exists(fileName))
                return new ProductLicense(LicenseStatus.NoLicense, "Not Found");
            return new ProductLicense(LicenseStatus.Signature_Verification_Failed, "The licence cannot be verified");
        }

        public ProductLicense LoadLicenseFromRegistry(string vendorName, string productName)
        {
            return new ProductLicense(LicenseStatus.Signature_Verification_Failed, "The licence cannot be verified");
        }

        public ProductLicense ActivateProduct(string binding, string code, string firstName, string lastName, string email)
        {
            return new ProductLicense(LicenseStatus.InvalidActivation, "Activation is not available");
        }

        /// <summary>
        /// The body is empty here, so no file is written and a later LoadLicenseFromFile on the
        /// same name still gives NoLicense unless the file was already there.
        /// </summary>
        public void SaveLicenseToFile(string fileName, ProductLicense license)
        {
        }

        public void SaveLicenseToRegistry(string vendorName, string productName, ProductLicense license)
        {
        }

        public void CheckIn(string code, object machineHash, object firstName, object lastName, object email, DateTime time, string version)
        {
        }

        public static bool isUpdateAvailable(string version)
        {
            return false;
        }

        public static UpdateInfo getUpdateDetails()
        {
            return new UpdateInfo();
        }
    }

    public static class ProductUpdateManager
    {
        public static UpdateInfo getUpdateDetails()
        {
            return new UpdateInfo();
        }
    }

    public static class Helpers
    {
        public static string GetResourceString(string name)
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            using (Stream stream = program.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
