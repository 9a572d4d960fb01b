/*
 * Reads an academic license file from the all-users core folder. When its License root holds both
 * a LicenseProfile and a LicenseCode element, GetLicenseStore wraps their trimmed text as an email
 * and key pair. It sets a static flag to record that it ran before it touches the file.
 */
using ZALTADOR.General.Registry;
using System;
using System.IO;
using System.Xml;

namespace ZALTADOR.General.Validation
{
    class AcademicLicenseStore
    {
        string email;
        string key;

        public AcademicLicenseStore(string e, string k)
        {
            this.email = e;
            this.key = k;
        }

        public static AcademicLicenseStore GetLicenseStore()
        {
            AcademicLicenseStore.GetLicenseStoreCalled = true;
            string licensePath = Path.Combine(ZALTADORRegistry.AllUserCoreFilePath, "Academic.lic");
            // Any failure to read or parse is swallowed, so a missing file, malformed XML or a
            // missing element all yield null.
            try
            {
                if (File.Exists(licensePath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(licensePath);
                    XmlNode rootNode = xmlDoc.SelectSingleNode("License");
                    if (null != rootNode)
                    {
                        XmlNode lpNode = rootNode.SelectSingleNode("LicenseProfile");
                        XmlNode licenseNode = rootNode.SelectSingleNode("LicenseCode");
                        if (null != lpNode && null != licenseNode)
                        {
                            // The LicenseProfile text becomes Email and the LicenseCode text
                            // becomes Key.
                            AcademicLicenseStore store = new AcademicLicenseStore(lpNode.InnerText.Trim(), licenseNode.InnerText.Trim());
                            return store;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public string Email { get { return this.email; } }
        public string Key { get { return this.key; } }
        internal static bool GetLicenseStoreCalled = false;
    }
}
