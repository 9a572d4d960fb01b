/*
 * Enumerates license states, with valid and expired forms of trial, extended trial, beta and
 * academic licenses.
 */
namespace ZALTADOR.General.Validation
{
    internal enum LicenseStatus
    {
        /// <summary>
        /// Unregistered is zero, the default value, since no member sets an explicit number.
        /// </summary>
        Unregistered, 
        ValidTrial, 
        ExpiredTrial, 
        ValidExtendedTrial, 
        ExpiredExtendedTrial, 
        ValidFull, 
        ValidBeta, 
        Invalid, 
        BlackListed, 
        ValidAcademic, 
        ExpiredAcademic, 
        ExpiredBeta, 
        Expired,
    }
}
