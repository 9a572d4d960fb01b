using System;
using System.Collections.Generic;

namespace ZALTADOR.Rocket.Features
{
    /// <summary>
    /// The features of a licence, read from its user data: name=value pairs separated by ';',
    /// for example "KeyType=Full;ProductCode=63190433;UserEmail=a@b.c;ExpirationDate=25/12/2027 13:05:09".
    /// </summary>
    public class FeatureSet
    {
        private string context;

        public FeatureSet(string context)
        {
            this.context = context;
        }

        public string KeyType { get; private set; }
        public string ProductCode { get; private set; }
        public string UserEmail { get; private set; }
        public string ExpirationDate { get; private set; }

        /// <summary>
        /// Throws FeatureSetPopulationFailedException when the data is empty or lacks KeyType,
        /// ProductCode or UserEmail. A missing ExpirationDate reads as "".
        /// </summary>
        public void PopulateFeatureSet(string userData)
        {
            if (string.IsNullOrEmpty(userData))
                throw new FeatureSetPopulationFailedException();

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in userData.Split(';'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0)
                    values[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
            }

            string keyType, productCode, userEmail, expirationDate;
            if (!values.TryGetValue("KeyType", out keyType) || !values.TryGetValue("ProductCode", out productCode)
                || !values.TryGetValue("UserEmail", out userEmail))
                throw new FeatureSetPopulationFailedException();
            values.TryGetValue("ExpirationDate", out expirationDate);

            KeyType = keyType;
            ProductCode = productCode;
            UserEmail = userEmail;
            ExpirationDate = expirationDate ?? "";
        }
    }

    public class FeatureSetPopulationFailedException : Exception
    {
        public FeatureSetPopulationFailedException() : base("The licence's user data holds no feature set.")
        {
        }
    }
}
