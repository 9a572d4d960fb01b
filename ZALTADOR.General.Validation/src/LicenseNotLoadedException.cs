using System;

namespace ZALTADOR.General.Validation
{
    /// <summary>
    /// Thrown when a licence's data is asked for while no key is loaded.
    /// </summary>
    public class LicenseNotLoadedException : Exception
    {
        public LicenseNotLoadedException() : base("No licence key is loaded.")
        {
        }
    }
}
