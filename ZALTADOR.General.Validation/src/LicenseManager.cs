/*
 * Gives the default behaviour for license checks that subclasses override. With no override, a
 * license reads as invalid, has no expiry date and reports a 30-day trial with 30 days left. It
 * also fails every email and code pair. Each subclass must supply ErrorCode.
 */
using ZALTADOR.Rocket.Features;
using System;
using System.Collections.Generic;

namespace ZALTADOR.General.Validation
{
    abstract class LicenseManager
    {
        protected string context = "ocket";

        virtual internal LicenseStatus GetLicenseStatus()
        {
            return LicenseStatus.Invalid;
        }

        virtual internal bool HasExpiryDate()
        {
            return false;
        }

        /// <summary>
        /// Returns the current time. HasExpiryDate returns false by default, so this value marks no
        /// real expiry.
        /// </summary>
        virtual internal DateTime GetExpiryDate()
        {
            return DateTime.Now;
        }

        virtual internal int GetTrialLength()
        {
            return 30;
        }

        virtual internal int GetRemainingTrialLength()
        {
            return 30;
        }

        virtual internal void ChangeLicense(string email, string newLicense)
        {
        }

        virtual internal bool IsLicenseValid(string email, string licenseCode)
        {
            return false;
        }

        virtual internal string GetUserData()
        {
            return "";
        }

        /// <summary>
        /// Does nothing by default and leaves both lists unchanged.
        /// </summary>
        virtual internal void GetLicenseHistory(List<string> lines, List<FeatureSet> featureSets)
        {
        }

        public abstract int ErrorCode
        {
            get;
        }

        public string Context
        {
            get
            {
                return this.context;
            }
            set
            {
                this.context = value;
            }
        }
    }
}
