using System;
using System.Collections.Generic;

using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

using ZALTADOR.Rocket.Features;
using ZALTADOR.General.Registry;
using ZALTADOR.General.Utils;

using LogicNP.CryptoLicensing;

namespace ZALTADOR.General.Validation
{
    // ------------------------------------
    // Summary:
    //     Manages all validation based on the CryptoLicense API through LogicNP.
    // ------------------------------------
    class CryptoLicenseManager : LicenseManager
    {
        private const string AcademicKeyType = "Academic";
        private const string TrialKeyType = "Trial";
        private const string TrialExtensionKeyType = "TrialExt";
        private const string FullKeyType = "Full";
        private const string BetaKeyType = "Beta";
        private const string validationKey = "YOUR_VALIDATION_KEY";

        private CryptoLicense license;
        private int errorCode;
        private string licenseHistoryPath = Path.Combine(ZALTADORRegistry.ConfigFilePath, "licenceHistory.dat");

        // ------------------------------------
        // Summary:
        //     Constructor for this class.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CryptoLicenseManager()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // The handler has to be registered before any CryptoLicensing type is first used.
            // Otherwise the runtime cannot find the library, which is read from this executable's
            // embedded resources.
            domain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // -1 means no check has set an error yet; every failing check overwrites it with a
            // code from the list at the end of this class.
            this.errorCode = -1;
        }
        
        // ------------------------------------
        // Summary:
        //     Resolves the "CryptoLicensing.dll" dll assembly reference from the exe's embedded resources.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only requests for the licensing library are answered; returning null lets the
            // runtime carry on resolving other assemblies the usual way.
            if (args.Name.StartsWith("CryptoLicensing"))
            {
                try
                {
                    System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CryptoLicensing.dll");
                    byte[] customAssemblyBytes = new Byte[stream.Length];
                    stream.Read(customAssemblyBytes, 0, customAssemblyBytes.Length);
                    // Loading from a byte array means the library is never read from a file on
                    // disk.
                    Assembly result = Assembly.Load(customAssemblyBytes);
                    return result;
                }
                catch (Exception)
                {
                    // On failure the user sees error code 10000 and null is returned, so the
                    // runtime then raises its own load error.
                    MessageBox.Show("An error occured when preparing the licensing commodities."
                        + "\n\nMain exe can't be executed. Report this error code 10000.", "Licensing Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return null;
            }
            else
            {
                return null;
            }
        }
        
        // ------------------------------------
        // Summary:
        //     Gets the License Status of the application.
        //
        // Returns:
        //     The License Status of the application
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override LicenseStatus GetLicenseStatus()
        {
            // The key is loaded from the registry under the path built from the current context
            // and build flavour. Each context therefore has its own stored licence.
            license = new CryptoLicense(LicenseStorageMode.ToRegistry, "ElreDor2");
            license.RegistryStoragePath = GetRegistryStoragePath();

            // A failed load means no key has ever been stored for this context, which is reported
            // as Unregistered rather than Invalid.
            if (license.Load())
            {
                // Check if the license has been revoked
                if (IsLicenseRevoked(license))
                {
                    errorCode = 1024;
                    return LicenseStatus.Invalid;
                }

                // Check if evaluation license has been tampered with.
                if (license.IsEvaluationTampered())
                {
                    errorCode = 1008;
                    return LicenseStatus.ExpiredTrial;
                }

                // The feature set is read from the key's user data; keys whose data cannot be
                // parsed stop here with 1009.
                FeatureSet featureSet = new FeatureSet(context);
                try
                {
                    featureSet.PopulateFeatureSet(license.UserData);
                }
                catch (FeatureSetPopulationFailedException)
                {
                    errorCode = 1009;
                    return LicenseStatus.Invalid;
                }

                if (!ProductCodeValid(featureSet.ProductCode))
                {
                    errorCode = 1006;
                    return LicenseStatus.Invalid;
                }

                // Check that the license email matches the hashed email in the config file
                if (!ConfigFileContainsHashedEmail(featureSet.UserEmail))
                {
                    errorCode = 1007;
                    return LicenseStatus.Invalid;
                }

                // Check that license has not expired by comparing ExpirationDate against the current system date
                if (HasLicenseExpired(featureSet))
                {
                    errorCode = 1004;
                    // The same expiry error code is reported for both build flavours; only the
                    // returned status differs.
                    if(ZALTADORRegistry.IsBeta)
                        return LicenseStatus.ExpiredBeta;
                    return LicenseStatus.Expired;
                }

                // Check exisiting license status
                if (license.IsEvaluationLicense())
                {
                    // If license key type is Trial, check the evaluation is not expired
                    if (featureSet.KeyType == "Trial")
                    {
                        // License is expired or not
                        if(license.IsEvaluationExpired())
                        {
                            errorCode = 1002;
                            return LicenseStatus.ExpiredTrial;
                        }
                        else
                            return LicenseStatus.ValidTrial;
                    }
                    else if (featureSet.KeyType.StartsWith("TrialExt"))
                    {
                        if (license.IsEvaluationExpired())
                        {
                            errorCode = 1003;
                            return LicenseStatus.ExpiredExtendedTrial;
                        }
                        else
                            return LicenseStatus.ValidExtendedTrial;
                    }
                    else
                    {
                        errorCode = 1010;
                        return LicenseStatus.Invalid;
                    }
                }
                else
                {
                    // Keys that are not evaluation keys must carry library status Valid and type
                    // "Full" or "Beta". Anything else falls through to the general failure code
                    // 1000.
                    if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
                    {
                        if (featureSet.KeyType == "Full")
                            return LicenseStatus.ValidFull;
                        else if (featureSet.KeyType == "Beta")
                            return LicenseStatus.ValidBeta;
                    }   
                }
            }
            else
            {
                // Clearing the field makes later calls such as GetTrialLength and GetUserData
                // throw LicenseNotLoadedException instead of reading a key that failed to load.
                license = null;
                errorCode = 1015;
                return LicenseStatus.Unregistered;
            }
            errorCode = 1000;
            return LicenseStatus.Invalid;
        }

        // ------------------------------------
        // Summary:
        //     Checks if the current license has an expiry date.
        //
        // Returns:
        //     If the current license has an expiry date or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override bool HasExpiryDate()
        {
            FeatureSet featureSet = new FeatureSet(context);
            try
            {
                featureSet.PopulateFeatureSet(license.UserData);

                // A null, empty or blank expiration date means no expiry. An unreadable key also
                // counts as having no expiry.
                if (featureSet.ExpirationDate != null && featureSet.ExpirationDate.Trim().Length > 0)
                    return true;
            }
            catch (FeatureSetPopulationFailedException) { };

            return false;
        }

        // ------------------------------------
        // Summary:
        //     Checks for and returns the expiry date of the current license.
        //
        // Returns:
        //     A Date object containing the expiry date of the current license.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override DateTime GetExpiryDate()
        {
            FeatureSet featureSet = new FeatureSet(context);

            // Now is returned when the key's user data cannot be read, and GetExpiryDate(string)
            // also returns Now on a date it cannot parse.
            DateTime licenseExpiryDate = DateTime.Now;
            try
            {
                featureSet.PopulateFeatureSet(license.UserData);
                licenseExpiryDate = GetExpiryDate(featureSet.ExpirationDate);
            }
            catch (FeatureSetPopulationFailedException) { }

            return licenseExpiryDate;
        }

        // ------------------------------------
        // Summary:
        //     Gets the Academic License Status of the application.
        //
        // Returns:
        //     The License Academic Status of the Application.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private LicenseStatus GetAcademicLicenseStatus()
        {
            license = new CryptoLicense(LicenseStorageMode.ToRegistry, "ElreDorAcademic");
            license.RegistryStoragePath = GetRegistryStoragePath();

            // A failed load is remembered as null so that a stored academic key can still be
            // applied below before the method decides the user is unregistered.
            if (!license.Load())
                license = null;

            // Check the license storage repository
            if(!AcademicLicenseStore.GetLicenseStoreCalled)
            {
                AcademicLicenseStore licenseStore = AcademicLicenseStore.GetLicenseStore();

                // Check if repository contains existing license for current context (may not exist)
                if (licenseStore != null)
                {
                    // Check the stored license is valid for the current context
                    if (IsLicenseValidForAcademicContext(licenseStore.Email, licenseStore.Key))
                    {
                        // ChangeLicense writes to the "license" field, which at this point holds
                        // the academic key loaded above, or null. In the null case ChangeLicense
                        // creates a "ElreDor2" licence instead.
                        ChangeLicense(licenseStore.Email, licenseStore.Key);

                        // Re-runs the whole check so the newly applied key goes through the same
                        // validation steps as a key already in the registry.
                        return GetAcademicLicenseStatus();
                    }
                }
            }

            if (license == null)
            {
                errorCode = 1015;
                return LicenseStatus.Unregistered;
            }

            FeatureSet featureSet = new FeatureSet(context);
            try
            {
                featureSet.PopulateFeatureSet(license.UserData);
            }
            catch (FeatureSetPopulationFailedException)
            {
                errorCode = 1009;
                return LicenseStatus.Invalid;
            }

            // Check that license type is "Academic"
            if (featureSet.KeyType != "Academic")
            {
                errorCode = 1011;
                return LicenseStatus.Invalid;
            }

            if (!ProductCodeValid(featureSet.ProductCode))
            {
                errorCode = 1006;
                return LicenseStatus.Invalid;
            }

            // Check that the license email matches the hashed email in the config file
            if (!ConfigFileContainsHashedEmail(featureSet.UserEmail))
            {
                errorCode = 1007;
                return LicenseStatus.Invalid;
            }

            // Check that license has not expired by comparing ExpirationDate against the current system date
            if (HasAcademicLicenseExpired(featureSet))
            {
                errorCode = 1005;
                return LicenseStatus.ExpiredAcademic;
            }

            // Check license status is Valid
            if (license.Status != LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                errorCode = 1001;
                return LicenseStatus.Invalid;
            }

            return LicenseStatus.ValidAcademic;
        }

        // ------------------------------------
        // Summary:
        //     Checks that the current email address matches the previously hashed email address in the config file.
        //
        // Returns:
        //     Wether the current email address is in the config file or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ConfigFileContainsHashedEmail(string email)
        {
            // The file holds a single hash. It must equal the hash of this e-mail exactly, so any
            // extra text or newline in the file fails the match.
            string licenseFileName = Path.Combine(ZALTADORRegistry.ConfigFilePath, "licence.txt");

            if (File.Exists(licenseFileName))
            {
                StreamReader licenseStream = File.OpenText(licenseFileName);
                string hashedEmailsProper = licenseStream.ReadToEnd();
                licenseStream.Close();

                // The e-mail is lower-cased before hashing so that the comparison ignores case.
                // SaveConfigFile must use the same wrapping and lower-casing or stored hashes will
                // never match.
                string hashedEmail = Encryption.Hash(@"header" + email.ToLower() + @"header");

                if (hashedEmail == hashedEmailsProper)
                    return true;
            }

            return false;
        }

        // ------------------------------------
        // Summary:
        //     Checks if the current academic license has expired.
        //
        // Parameters:
        //     academicLicenseFeatureSet:
        //         Gets the Academic License Feature Set
        // 
        // Returns:
        //     Wether the current academic license has expired or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasAcademicLicenseExpired(FeatureSet academicLicenseFeatureSet)
        {
            // DateTime.Parse uses the current culture, unlike GetExpiryDate, which reads a fixed
            // day/month/year layout.
            DateTime expiryDate = DateTime.Parse(academicLicenseFeatureSet.ExpirationDate);
            // A licence is treated as expired on its expiry day itself, not only after it. For
            // example, expiry 10/03 checked on 10/03 returns true.
            if (DateTime.Compare(expiryDate, DateTime.Today) < 0)
            {
                return true;
            }
            else if (DateTime.Compare(expiryDate, DateTime.Today) == 0)
            {
                return true;
            }
            return false;
        }

        // ------------------------------------
        // Summary:
        //     If the current license has an expiry date get the local date formatted in specific datetime.
        //
        // Parameters:
        //     date:
        //         Gets the expiry date in form of a string.
        // 
        // Returns:
        //     Returns the expiry date in form of a DateTime object.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DateTime GetExpiryDate(string date)
        {
            if (date != null)
            {
                int stage = 0;

                int day = -1;
                int month = -1;
                int year = -1;
                int hour = -1;
                int minutes = -1;
                int seconds = -1;

                string valueStr = "";

                // Parses a fixed "dd/MM/yyyy HH:mm:ss" layout one character at a time. Each stage
                // expects exactly one kind of character, and any other character ends parsing
                // early. For example, "25/12/2024 13:05:09" gives day 25, month 12, year 2024,
                // hour 13, minutes 5 and seconds 9.
                foreach (char character in date)
                {
                    if (stage == 0)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 1;
                        }
                        else
                            break;
                    }
                    else if (stage == 1)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            // Every field needs exactly two digits; a one-digit day such as
                            // "5/12/2024" fails at the next character.
                            day = int.Parse(valueStr);
                            valueStr = "";
                            stage = 2;
                        }
                        else
                            break;
                    }
                    else if (stage == 2)
                    {
                        if (character == '/')
                            stage = 3;
                        else
                            break;
                    }
                    else if (stage == 3)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 4;
                        }
                        else
                            break;
                    }
                    else if (stage == 4)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            month = int.Parse(valueStr);
                            valueStr = "";
                            stage = 5;
                        }
                        else
                            break;
                    }
                    else if (stage == 5)
                    {
                        if (character == '/')
                            stage = 6;
                        else
                            break;
                    }
                    else if (stage == 6)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 7;
                        }
                        else
                            break;
                    }
                    else if (stage == 7)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 8;
                        }
                        else
                            break;
                    }
                    else if (stage == 8)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 9;
                        }
                        else
                            break;
                    }
                    else if (stage == 9)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            // The year needs four digits, and the check below only accepts years
                            // from 2011 onward.
                            year = int.Parse(valueStr);
                            valueStr = "";
                            stage = 10;
                        }
                        else
                            break;
                    }
                    else if (stage == 10)
                    {
                        // Unlike the other separator stages, this one does not stop on an
                        // unexpected character. It skips characters until a space appears, so text
                        // between the year and the time is ignored.
                        if (character == ' ')
                            stage = 11;
                    }
                    else if (stage == 11)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 12;
                        }
                        else
                            break;
                    }
                    else if (stage == 12)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            hour = int.Parse(valueStr);
                            valueStr = "";
                            stage = 13;
                        }
                        else
                            break;
                    }
                    else if (stage == 13)
                    {
                        // This stage skips characters until a colon appears instead of stopping on
                        // them.
                        if (character == ':')
                            stage = 14;
                    }
                    else if (stage == 14)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 15;
                        }
                        else
                            break;
                    }
                    else if (stage == 15)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            minutes = int.Parse(valueStr);
                            valueStr = "";
                            stage = 16;
                        }
                        else
                            break;
                    }
                    else if (stage == 16)
                    {
                        // This stage skips characters until a colon appears instead of stopping on
                        // them.
                        if (character == ':')
                            stage = 17;
                    }
                    else if (stage == 17)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            stage = 18;
                        }
                        else
                            break;
                    }
                    else if (stage == 18)
                    {
                        if (Char.IsDigit(character))
                        {
                            valueStr += character;
                            seconds = int.Parse(valueStr);
                        }
                        // Parsing always stops here after one character, so anything after the two
                        // seconds digits is ignored.
                        break;
                    }
                    else
                        break;
                }

                if (day >= 1 && day <= 31)
                {
                    if (month >= 1 && month <= 12)
                    {
                        if (year >= 2011)
                        {
                            if (hour >= 0 && hour <= 23)
                            {
                                if (minutes >= 0 && minutes <= 59)
                                {
                                    if (seconds >= 0 && seconds <= 59)
                                    {
                                        return new DateTime(year, month, day, hour, minutes, seconds, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When parsing fails, the error code is set and "now" is returned. Callers that
            // compare this against the current time will find the licence not yet expired, or only
            // just expired.
            errorCode = 1021;
            return DateTime.Now;
        }

        // ------------------------------------
        // Summary:
        //     Checks if the current license has expired.
        //
        // Parameters:
        //     licenseFeatures:
        //         Gets the License Feature Set
        // 
        // Returns:
        //     Wether the current license has expired or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasLicenseExpired(FeatureSet licenseFeatures)
        {
            // An empty or whitespace-only expiration date means the licence never expires.
            if (licenseFeatures.ExpirationDate.Trim().Length > 0)
            {
                DateTime licenseExpirationDate = DateTime.Now;

                licenseExpirationDate = GetExpiryDate(licenseFeatures.ExpirationDate);

                // A negative difference means the expiry moment has already passed. The comparison
                // uses the full time of day, not just the date.
                if ((licenseExpirationDate - DateTime.Now).TotalSeconds < 0.0)
                    return true;
            }
            return false;
        }

        // ------------------------------------
        // Summary:
        //     Construct and return the registry storage path based on current context and build details.
        // 
        // Returns:
        //     The current registry storage path.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetRegistryStoragePath()
        {
            // An unrecognised context leaves the sub-path empty, giving a shared path such as
            // "ZALTADOR\Licence\" or "ZALTADOR\Licence\Beta\".
            string subStr = "";
            if (context.Equals("consultant"))
                subStr = "ElreDor";
            else if (context.Equals("administrator"))
                subStr = "ElreDorAdmin";
            else if (context.Equals("canItDemo"))
                subStr = "ElreDorCanIthem";
            else if (context.Equals("remoteQueue"))
                subStr = "ElreDorRemote";
            // Beta builds store keys under a separate path, so beta and release keys never
            // overwrite each other.
            if (ZALTADORRegistry.IsBeta)
                subStr += "Beta";

            return @"ZALTADOR\Licence\" + subStr + @"\";
        }
        
        // ------------------------------------
        // Summary:
        //     Gets the trial length of the license.
        //
        // Returns:
        //     The current license trial length.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override int GetTrialLength()
        {
            // Only evaluation keys have a trial length; full, beta and academic keys throw as if
            // no key were loaded.
            if (license != null && license.IsEvaluationLicense())
                return license.MaxUsageDays;
            else
                throw new LicenseNotLoadedException();
        }

        // ------------------------------------
        // Summary:
        //     Gets the remaining trial length of the license.
        //
        // Returns:
        //     Remaining trial length.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override int GetRemainingTrialLength()
        {
            if (license != null  && license.IsEvaluationLicense())
            {
                // A tampered evaluation reports zero days left, which matches GetLicenseStatus
                // reporting it as an expired trial.
                if (license.IsEvaluationTampered())
                    return 0;
                return license.RemainingUsageDays;
            }
            else
               throw new LicenseNotLoadedException();
        }

        // ------------------------------------
        // Summary:
        //     Change the current license to the new license.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void ChangeLicense(string email, string newLicense)
        {
            // A key is only created here when none is loaded. An already loaded key, including an
            // academic one, is reused with its own registry name.
            if (license == null)
            {
                license = new CryptoLicense(LicenseStorageMode.ToRegistry, "ElreDor2");
                license.RegistryStoragePath = GetRegistryStoragePath();
            }

            // The key is saved before the e-mail hash and history are written. If either write
            // throws, the registry already holds the new key.
            license.LicenseCode = newLicense;
            license.Save();

            SaveConfigFile(email);

            // The history records every applied key so that GetLicenseHistory can offer it again
            // later.
            SaveLicenseHistory(newLicense);

            license.EnableInLicenseService();
        }

        // ------------------------------------
        // Summary:
        //     Saves the config file to the config file path
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void SaveConfigFile(string email)
        {
            string licenseFileName = Path.Combine(ZALTADORRegistry.ConfigFilePath, "licence.txt");
            // The same wrapping and lower-casing as ConfigFileContainsHashedEmail; changing either
            // one alone breaks the e-mail check.
            string hashedEmail = Encryption.Hash(@"header" + email.ToLower() + @"header");

            // CreateText overwrites any existing file, so only the most recently applied e-mail is
            // kept.
            StreamWriter licenseStream = File.CreateText(licenseFileName);
            licenseStream.Write(hashedEmail);
            licenseStream.Close();
        }

        // ------------------------------------
        // Summary:
        //     Checks if the current license has been revoked.
        //
        // Returns:
        //     Wether the license has been revoked or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsLicenseRevoked(CryptoLicense license)
        {
            // The machine-wide list is checked first and then the per-user list. A match in either
            // marks the key as revoked.
            string storedLicenses = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sample Vendor\ElreDor\logs\invalidLicences.txt");

            foreach (string revokedLicense in LoadFromFile(storedLicenses))
            {
                // Lines are trimmed because LoadFromFile splits only on '\n', which would
                // otherwise leave a trailing '\r' on Windows line endings.
                if (revokedLicense.Trim().Equals(license.LicenseCode))
                {
                    license.EnableInLicenseService();
                    return true;
                }
            }

            storedLicenses = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Sample Vendor\ElreDor\logs\invalidLicences.txt");

            foreach (string revokedLicense in LoadFromFile(storedLicenses))
            {
                if (revokedLicense.Trim().Equals(license.LicenseCode))
                {
                    license.EnableInLicenseService();
                    return true;
                }
            }

            // This call's result decides the outcome when no line of either file matches.
            if (!license.IsLicenseDisabledInService())
                return true;

            return false;
        }

        // ------------------------------------
        // Summary:
        //     Loads a file content line by line into an array.
        //
        // Parameters:
        //     fileName: 
        //         The file name
        // 
        // Returns:
        //     The lines of the file.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static private string[] LoadFromFile(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    using (FileStream file = File.OpenRead(filename))
                    using (StreamReader reader = new StreamReader(file))
                    {
                        string text = reader.ReadToEnd();
                        // Remove whitespace
                        text = text.Replace(@" ", "");
                        return text.Split('\n');
                    }
                }
                catch
                {

                }
            }
            // A missing or unreadable file yields an empty array, never null, so callers can loop
            // over the result without checking.
            return new string[0];
        }

        // ------------------------------------
        // Summary:
        //     Checks a license is valid.
        //
        // Parameters:
        //     email:
        //         The email that is used in the license
        //     licenseCode:
        //         The license key to check
        // 
        // Returns:
        //     Wether the license is valid or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override bool IsLicenseValid(string email, string licenseCode)
        {
            // This key is built without registry storage and only read, so checking a candidate
            // key never changes the stored key.
            CryptoLicense license = new CryptoLicense("ElreDor2");
            license.LicenseCode = licenseCode;

            // A detected debugger is reported before any other check.
            if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.DebuggerDetected)
            {
                errorCode = 1016;
                return false;
            }
            else if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                if (IsLicenseRevoked(license))
                {
                    errorCode = 1024;
                    return false;
                }
                FeatureSet featureSet = new FeatureSet(context);
                try
                {
                    featureSet.PopulateFeatureSet(license.UserData);

                    // If license is Academic, return false
                    if (featureSet.KeyType == "Academic")
                    {
                        errorCode = 1012;
                        return false;
                    }

                    if (!ProductCodeValid(featureSet.ProductCode))
                    {
                        errorCode = 1006;
                        return false;
                    }

                    // If current license has expired, return false
                    if (HasLicenseExpired(featureSet))
                    {
                        errorCode = 1004;
                        return false;
                    }

                    // If user is the same user
                    if (featureSet.UserEmail.Equals(email, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Check that current license exists and is not null
                        if (this.license != null)
                        {
                            FeatureSet idFeatureSet = new FeatureSet(context);
                            // Unlike the candidate key, this parse is not inside its own guard; a
                            // failure here is caught below and reported as 1009 for the candidate.
                            idFeatureSet.PopulateFeatureSet(this.license.UserData);

                            // If the current license is a Trial license (so this is an upgrade request)
                            if (idFeatureSet.KeyType == "Trial")
                            {
                                // Don't allow user to upgrade a license to a Trail license
                                if (featureSet.KeyType == "Trial")
                                {
                                    errorCode = 1013;
                                    return false;
                                }
                                // If the new license is a Trial Extension license
                                else if (featureSet.KeyType.StartsWith("TrialExt"))
                                {
                                    int newTrialExtensionNumber = GetTrialExtensionNumber(featureSet.KeyType);
                                    // Only the first extension may follow a plain trial.
                                    // "TrialExt" itself and "TrialExt1" both count as number 1.
                                    if (newTrialExtensionNumber == 1)
                                    {
                                        // The e-mails are compared lower-cased, so case
                                        // differences alone do not block an extension.
                                        if (idFeatureSet.UserEmail.ToLower().Equals(featureSet.UserEmail.ToLower()))
                                            return true;
                                        else
                                        {
                                            errorCode = 1026;
                                            return false;
                                        }
                                    }
                                    errorCode = 1025;
                                    return false;
                                }
                                // If the new license is a Full license (eg a perpetual license)
                                else if (featureSet.KeyType.Equals("Full"))
                                    return true;
                            }
                            else if (ZALTADORRegistry.IsBeta && idFeatureSet.KeyType.Equals("Beta"))
                            {
                                if (featureSet.KeyType.Equals("Full"))
                                    return true;
                            }
                            else
                            {
                                // If the current license is a Full license (so this is an extension request)
                                if (idFeatureSet.KeyType.Equals("Full"))
                                {
                                    // A Full key may only be followed by a Trial key. Beta and the
                                    // plain "TrialExt" type set their own codes, and any other
                                    // type keeps the previous code.
                                    if (featureSet.KeyType.Equals("Trial"))
                                        return true;
                                    // If license is a Beta license
                                    else if (featureSet.KeyType.Equals("Beta"))
                                        errorCode = 1022;
                                    // If the license is a TrialExt license
                                    else if (featureSet.KeyType.Equals("TrialExt"))
                                        errorCode = 1023;
                                    return false;
                                }
                                else if (idFeatureSet.KeyType.StartsWith("TrialExt"))
                                {
                                    // Do not allow the user to extend a license with a Trail license
                                    if (featureSet.KeyType.Equals("Trial"))
                                    {
                                        errorCode = 1014;
                                        return false;
                                    }
                                    // If the new license is a Trial Extension license
                                    else if (featureSet.KeyType.StartsWith("TrialExt"))
                                    {
                                        int currentTrialExtensionNumber = GetTrialExtensionNumber(idFeatureSet.KeyType);
                                        int newTrialExtensionNumber = GetTrialExtensionNumber(featureSet.KeyType);

                                        // Extensions must go up by exactly one. For example,
                                        // TrialExt2 may follow TrialExt1, but TrialExt3 may not. A
                                        // number of -1 from an unparsable suffix always fails.
                                        if (currentTrialExtensionNumber > 0 && newTrialExtensionNumber > 0)
                                        {
                                            if (newTrialExtensionNumber - currentTrialExtensionNumber == 1)
                                            {
                                                if (idFeatureSet.UserEmail.ToLower().Equals(featureSet.UserEmail.ToLower()))
                                                    return true;
                                                else
                                                {
                                                    errorCode = 1026;
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                    // If the license is a Full license (eg a perpetual license)
                                    else if (featureSet.KeyType.Equals("Full"))
                                        return true;
                                }
                                // Every path through the Full or TrialExt branch that has not
                                // returned yet ends here with 1014.
                                errorCode = 1014;
                                return false;
                            }
                        }
                        else
                        {
                            // Check whether the licence file exists
                            string licenseDirectory = Path.Combine(ZALTADOR.General.Registry.ZALTADORRegistry.ConfigFilePath, "licence.txt");
                            // With no key loaded, an existing e-mail hash file means a key was
                            // applied before. In that case a fresh Trial or plain TrialExt is
                            // refused, while with no file a Full key is refused.
                            if (File.Exists(licenseDirectory))
                            {
                                if (featureSet.KeyType == "Trial" || featureSet.KeyType == "TrialExt")
                                {
                                    errorCode = 1017;
                                    return false;
                                }
                            }
                            else if (featureSet.KeyType.Equals("Full"))
                            {
                                errorCode = 1018;
                                return false;
                            }
                        }
                        // Reached for a matching e-mail when no rule above rejected the key,
                        // including when a Trial key has a new type not listed above.
                        return true;
                    }
                }
                catch (FeatureSetPopulationFailedException)
                {
                    errorCode = 1009;
                    return false;
                }
            }
            errorCode = 1000;
            return false;
        }

        // ------------------------------------
        // Summary:
        //     Gets the Trial Extension Number
        //
        // Parameters:
        //     keyType:
        //         The license key type
        // 
        // Returns:
        //     The integer value of the extension.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int GetTrialExtensionNumber(string keyType)
        {
            string baseStr = "TrialExt";
            if (keyType.StartsWith(baseStr))
            {
                // The bare "TrialExt" type counts as the first extension. For example, "TrialExt2"
                // gives 2 and "TrialExtX" gives -1.
                if (keyType.Equals(baseStr))
                    return 1;
                string extensionNumber = keyType.Substring(baseStr.Length);
                try
                {
                    return int.Parse(extensionNumber);
                }
                catch (ArgumentNullException) { }
                catch (FormatException) { }
                catch (OverflowException) { }
            }
            // -1 marks a type that is not a numbered extension. Callers treat any value of 0 or
            // below as no valid extension.
            return -1;
        }

        // ------------------------------------
        // Summary:
        //     Checks a license is valid.
        //
        // Parameters:
        //     email:
        //         The email that is used in the license
        //     licenseCode:
        //         The license key to check
        // 
        // Returns:
        //     Wether the license is valid or not.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsLicenseValidForAcademicContext(string email, string licenseCode)
        {
            CryptoLicense license = new CryptoLicense("ElreDorAcademic");
            license.LicenseCode = licenseCode;

            if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.DebuggerDetected)
            {
                errorCode = 1016;
                return false;
            }
            else if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                FeatureSet featureSet = new FeatureSet(context);
                try
                {
                    featureSet.PopulateFeatureSet(license.UserData);
                }
                catch (FeatureSetPopulationFailedException)
                {
                    errorCode = 1009;
                    return false;
                }

                // If license is not Academic, return false
                if (featureSet.KeyType != "Academic")
                {
                    errorCode = 1011;
                    return false;
                }

                if (!ProductCodeValid(featureSet.ProductCode))
                {
                    errorCode = 1006;
                    return false;
                }

                // If user is the same user
                if (featureSet.UserEmail.Equals(email, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The duplicate-key check only runs once an e-mail hash file exists, that is,
                    // after a key has been applied on this machine.
                    if (File.Exists(Path.Combine(ZALTADOR.General.Registry.ZALTADORRegistry.ConfigFilePath, "licence.txt")))
                    {
                        // Compares against the loaded key field, so the result depends on which
                        // key is loaded when this is called.
                        if (IsNewLicenseSameAsCurrentLicense(license.LicenseCode))
                        {
                            errorCode = 1020;
                            return false;
                        }
                    }

                    // If current license has expired, return false
                    if (HasAcademicLicenseExpired(featureSet))
                    {
                        errorCode = 1005;
                        return false;
                    }

                    return true;
                }
                else
                {
                    errorCode = 1019;
                    return false;
                }
            }
            else
            {
                errorCode = 1001;
                return false;
            }
        }

        // ------------------------------------
        // Summary:
        //     Checks if a product code matches the current application.
        //
        // Parameters:
        //     productCode:
        //         The project code 
        // 
        // Returns:
        //     Wether the product key corresponds to the current application.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ProductCodeValid(string productCode)
        {
            string productCodeToUse = "";

            // Each context accepts only its own product code. An unrecognised context expects an
            // empty code, or "B" alone in beta builds.
            if (context.Equals("consultant"))
                productCodeToUse = "63190433";
            else if (context.Equals("administrator"))
                productCodeToUse = "20973759";
            else if (context.Equals("canItDemo"))
                productCodeToUse = "64311949";
            else if (context.Equals("remoteQueue"))
                productCodeToUse = "67456677";

            // Add the Beta code extension
            if (ZALTADORRegistry.IsBeta)
                productCodeToUse += "B";

            if (productCode == productCodeToUse)
                return true;
            else
                return false;
        }

        // ------------------------------------
        // Summary:
        //     Checks if an academic is the same as the current academic license
        //
        // Parameters:
        //     newLicenseCode:
        //         The new license code
        // 
        // Returns:
        //     Wether the license is different or not
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsNewLicenseSameAsCurrentLicense(string newLicenseCode)
        {
            // With no key loaded, no candidate counts as the same key.
            if (license != null)
                if (newLicenseCode == license.LicenseCode)
                    return true;
            return false;
        }

        // ------------------------------------
        // Summary:
        //     Gets the User Data from the License
        // 
        // Returns:
        //     The user data associated with this license
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override string GetUserData()
        {
            // Throws rather than returning null when GetLicenseStatus found no stored key.
            if (license != null)
                return license.UserData;
            else
                throw new LicenseNotLoadedException();
        }

        // ------------------------------------
        // Summary:
        //     Adds the new license to the encrypted license history
        //
        // Parameters:
        //     newLicense:
        //         The new license code
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void SaveLicenseHistory(string newLicense)
        {
            StreamWriter licenseHistoryFileWriteStream;
            string licenseHistory = "";
            // The history file is created on first use. Otherwise it is read, decrypted and
            // rewritten whole.
            if (!File.Exists(licenseHistoryPath))
            {
                licenseHistoryFileWriteStream = File.CreateText(licenseHistoryPath);
            }
            else
            {
                StreamReader licenseHistoryFileReadStream = new StreamReader(licenseHistoryPath);
                String encryptedLicenseHistory = licenseHistoryFileReadStream.ReadToEnd();
                licenseHistoryFileReadStream.Close();
                try
                {
                    licenseHistory = Encryption.DecryptString(encryptedLicenseHistory, "history");
                    string[] lines = licenseHistory.Split('\n');
                    for (int x = 0; x < lines.Length; x++)
                    {
                        // A key that is already in the history is not added again and the file is
                        // left untouched.
                        if (lines[x] == newLicense)
                            return;
                    }
                }
                catch (Exception)
                {
                    licenseHistory = "";
                }
                licenseHistoryFileWriteStream = new StreamWriter(licenseHistoryPath);
            }
            
            // New keys go first, so the history lists the most recent key at the top and keeps one
            // key per line.
            licenseHistory = newLicense + "\n" + licenseHistory;
            string encryptedNewLicenseHistory = Encryption.EncryptString(licenseHistory, "history");
            licenseHistoryFileWriteStream.Write(encryptedNewLicenseHistory);
            licenseHistoryFileWriteStream.Close();
        }

        // ------------------------------------
        // Summary:
        //     Gets the license history to chose from
        //
        // Parameters:
        //     licenses:
        //         The list object containing all license infromation
        //     featureSets:
        //         The list object containing the feature sets for each license
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void GetLicenseHistory(List<string> licenses, List<FeatureSet> featureSets)
        {
            if (File.Exists(licenseHistoryPath))
            {
                string encryptedLicenseHistory = File.ReadAllText(licenseHistoryPath);
                string licenseHistory = "";
                try
                {
                    licenseHistory = Encryption.DecryptString(encryptedLicenseHistory, "history");
                    // Spaces are removed before splitting. Keys are written here with only '\n'
                    // between them, so no carriage returns are expected.
                    licenseHistory = licenseHistory.Replace(" ", "");
                }
                catch (Exception)
                {
                    // An undecryptable history gives an empty list instead of an error.
                    return;
                }

                string[] lines = licenseHistory.Split('\n');
                for (int x = 0; x < lines.Length; x++)
                {
                    // Lines whose user data cannot be read as a feature set, such as the empty
                    // line after the last key, are skipped. The two lists stay index-aligned
                    // because both are added to together.
                    FeatureSet fs = GetFeatureSet(lines[x]);
                    if (fs != null)
                    {
                        string lic = (lines[x]).Trim();
                        if (lic.Length > 0)
                        {
                            licenses.Add(lic);
                            featureSets.Add(fs);
                        }
                    }
                }
            }
        }

        // ------------------------------------
        // Summary:
        //     Returns the Feature Set from the given license.
        //
        // Parameters:
        //     licenseCode:
        //         The license key
        // 
        // Returns:
        //     The feature set.
        // ------------------------------------
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FeatureSet GetFeatureSet(string licenseCode)
        {
            FeatureSet featureSet = new FeatureSet(context);
            // The key is read with the academic licence name whatever its type; only its user data
            // is used here.
            CryptoLicense license = new CryptoLicense("ElreDorAcademic");
            license.LicenseCode = licenseCode;
            try
            {
                featureSet.PopulateFeatureSet(license.UserData);
            }
            catch (FeatureSetPopulationFailedException)
            {
                // Null marks a key without a readable feature set; GetLicenseHistory skips such
                // keys.
                return null;
            }
            return featureSet;
        }
              
        /* LIST ERROR CODES
         * 1000  General fail
         * 1001  Academic license is invalid
         * 1002  Trial license has expired
         * 1003  Trial Extension license has expired
         * 1004  License has expired
         * 1005  Academic license has expired
         * 1006  Invalid product code
         * 1007  Client email not equal to the registered email
         * 1008  Evaluation license has been tampered with
         * 1009  License file is invalid
         * 1010  License is invalid
         * 1011  License is not Academic
         * 1012  License is Academic
         * 1013  License is Trial and user is trying to upgrade
         * 1014  License is invalid
         * 1015  License is unregistered (null)
         * 1016  Debugger detected
         * 1017  Expected Full License in the config file
         * 1018  Expected a Trial license in the config file
         * 1019  Academic user does not match the current Academic user
         * 1020  Same Academic license as existing license
         * 1021  Date decode error
         * 1022  Upgrade to Beta isn't allowed
         * 1023  Trial Extension isn't allowed
         * 1024  License has been revoked
         * 1025  First Trial Extension expected
         * 1026  Extension license email does not match the current license email
         */

        // ------------------------------------
        // Summary:
        //     Gets the error code corresponding to error that occured.
        //
        // Returns:
        //     The error code.
        // ------------------------------------
        public override int ErrorCode
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return errorCode; }
        }
    }
}
