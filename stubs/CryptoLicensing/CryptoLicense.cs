// Stand-in for the LogicNP.CryptoLicensing library, which no package registry serves. It holds
// only the members that CryptoLicenseManager calls. It stores and reads licence codes for real,
// but verifies no key: Status is never Valid and no code is an evaluation licence. It also stands
// in for the licence service, which refuses every licence.
using System;
using System.Text;
using Microsoft.Win32;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStorageMode { ToRegistry }

    public enum LicenseStatus { Valid, NotValidated, DebuggerDetected }

    public class CryptoLicense
    {
        private string validationKey;

        public CryptoLicense(LicenseStorageMode storageMode, string validationKey)
        {
            this.validationKey = validationKey;
        }

        public CryptoLicense(string validationKey)
        {
            this.validationKey = validationKey;
        }

        public string RegistryStoragePath { get; set; }

        public string LicenseCode { get; set; }

        // Codes are kept in the current user's registry, one value per validation key, since
        // several licences share a storage path.
        public bool Load()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryStoragePath))
            {
                string code = key == null ? null : key.GetValue(validationKey) as string;
                if (code == null)
                    return false;
                LicenseCode = code;
                return true;
            }
        }

        public void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryStoragePath))
            {
                key.SetValue(validationKey, LicenseCode);
            }
        }

        // No signature is checked, so no code is ever valid.
        public LicenseStatus Status
        {
            get { return LicenseStatus.NotValidated; }
        }

        // A code here is the base64 of its user data.
        public string UserData
        {
            get
            {
                try
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(LicenseCode));
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public bool IsEvaluationLicense()
        {
            return false;
        }

        public bool IsEvaluationExpired()
        {
            return true;
        }

        public bool IsEvaluationTampered()
        {
            return false;
        }

        public int MaxUsageDays
        {
            get { return 0; }
        }

        public int RemainingUsageDays
        {
            get { return 0; }
        }

        public void EnableInLicenseService()
        {
        }

        public bool IsLicenseDisabledInService()
        {
            return true;
        }
    }
}
