using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZALTADOR.General.Registry;
using ZALTADOR.General.Validation;
using ZALTADOR.Rocket.Features;

namespace Tests
{
    /// <summary>
    /// Inheriting MachineState clears stored codes, licence files and registry keys before and
    /// after every test.
    /// </summary>
    public class LicenceTests : MachineState
    {
        // The consultant context's product code.
        const string Full = "KeyType=Full;ProductCode=63190433;UserEmail=a@b.c";

        static LicenseManager Manager()
        {
            // This is the same context the tests give Validator, so a code applied here is the one
            // Validator reads.
            return LicenseManagerFactory.GetLicenseManager("consultant");
        }

        [Fact]
        public void ValidateLicenseIsFalseWhenNoLicenceIsStored()
        {
            Validator.Context = "consultant";
            Assert.False(Validator.ValidateLicense(true));
            // The status was read: no key is loaded.
            Assert.Throws<LicenseNotLoadedException>(() => Validator.GetFeatureSet());
        }

        [Fact]
        public void DialogRefusesAMadeUpKeyAndStaysOpen()
        {
            using (ValidatorDialog2 dialog = new ValidatorDialog2(Manager()))
            {
                dialog.SetMode(ValidatorDialog2.Mode.ChangeLicense);
                // The dialog is shown so that Visible can tell whether registering closed it.
                dialog.Show();
                // Controls are found by name, searching nested ones too, so renaming them in the
                // dialog breaks this test.
                dialog.Controls.Find("emailBox", true)[0].Text = "a@b.c";
                dialog.Controls.Find("keyBox", true)[0].Text = "ABCD-EFGH-IJKL";
                ((Button)dialog.Controls.Find("registerButton", true)[0]).PerformClick();

                Assert.True(dialog.Visible);
                Assert.Contains("1000", dialog.Controls.Find("errorLabel", true)[0].Text);
            }
        }

        [Fact]
        public void HistoryListsAppliedCodesNewestFirstAndNothingWhenItDoesNotDecrypt()
        {
            LicenseManager manager = Manager();
            string first = Code(Full), second = Code("KeyType=Beta;ProductCode=63190433;UserEmail=b@b.c");
            // Reapplying first adds no entry and does not move it, so the newest-first list stays
            // second, then first.
            manager.ChangeLicense("a@b.c", first);
            manager.ChangeLicense("b@b.c", second);
            manager.ChangeLicense("a@b.c", first);

            List<string> licences = new List<string>();
            List<FeatureSet> featureSets = new List<FeatureSet>();
            manager.GetLicenseHistory(licences, featureSets);
            Assert.Equal(new[] { second, first }, licences);
            // featureSets runs parallel to licences, so index 0 holds the Beta code's data.
            Assert.Equal("Beta", featureSets[0].KeyType);
            Assert.Equal("a@b.c", featureSets[1].UserEmail);

            // Plain text in the history file cannot be decrypted, and the history then comes back
            // empty rather than throwing.
            File.WriteAllText(Path.Combine(ZALTADORRegistry.ConfigFilePath, "licenceHistory.dat"), "not encrypted");
            licences.Clear();
            manager.GetLicenseHistory(licences, featureSets = new List<FeatureSet>());
            Assert.Empty(licences);
        }

        [Fact]
        public void GetFeatureSetReadsTheStoredCode()
        {
            Manager().ChangeLicense("a@b.c", Code(Full + ";ExpirationDate=25/12/2099 13:05:09"));
            Validator.Context = "consultant";
            // The status is still refused, yet the code stays loaded, so GetFeatureSet reads it.
            Assert.False(Validator.ValidateLicense(true));

            FeatureSet featureSet = Validator.GetFeatureSet();
            Assert.Equal("Full", featureSet.KeyType);
            Assert.Equal("a@b.c", featureSet.UserEmail);
            Assert.Equal("25/12/2099 13:05:09", featureSet.ExpirationDate);
        }

        /// <summary>
        /// Each row breaks one rule: a product code other than 63190433 gives 1006, another email
        /// 1007, a past ExpirationDate 1004, a missing KeyType 1009 and a listed code 1024. The
        /// last row's upper-case email passes, so emails are matched without regard to case.
        /// </summary>
        [Theory]
        [InlineData("KeyType=Full;ProductCode=11111111;UserEmail=a@b.c", "a@b.c", false, "Invalid", 1006)]
        [InlineData(Full, "x@y.z", false, "Invalid", 1007)]
        [InlineData(Full + ";ExpirationDate=01/01/2020 00:00:00", "a@b.c", false, "Expired", 1004)]
        [InlineData("ProductCode=63190433;UserEmail=a@b.c", "a@b.c", false, "Invalid", 1009)]
        [InlineData(Full, "a@b.c", true, "Invalid", 1024)]
        // Nothing verifies the code's signature, so a code that passes every rule is still refused.
        [InlineData(Full + ";ExpirationDate=25/12/2099 13:05:09", "A@B.C", false, "Invalid", 1000)]
        public void StoredCodesGetTheStatusTheRulesGive(string userData, string email, bool revoked, string status, int errorCode)
        {
            LicenseManager manager = Manager();
            manager.ChangeLicense(email, Code(userData));
            if (revoked)
            {
                Directory.CreateDirectory(Path.Combine(ZALTADORRegistry.ConfigFilePath, "logs"));
                // The revoked list holds one code per line; an unrelated first line shows the code
                // is found among others.
                File.WriteAllText(Path.Combine(ZALTADORRegistry.ConfigFilePath, "logs", "invalidLicences.txt"), "OTHER\r\n" + Code(userData) + "\r\n");
            }

            Assert.Equal(status, manager.GetLicenseStatus().ToString());
            Assert.Equal(errorCode, manager.ErrorCode);
        }
    }
}
