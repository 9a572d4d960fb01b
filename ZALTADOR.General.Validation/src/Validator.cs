/*
 * Checks the program's license status through a CryptoLicensing LicenseManager and, unless asked
 * to stay silent, shows ValidatorDialog2 in a mode that matches that status. One shared static
 * licenseManager and a cached context string back every member: ValidateLicense and
 * ShowTrialDialog decide whether the program may run, GetFeatureSet turns the license's user data
 * into a FeatureSet, and ViewLicenses and ChangeLicense open the dialog for viewing or replacing a
 * license.
 */
using System.ComponentModel;
using LogicNP.CryptoLicensing;

using Microsoft.Win32;

using ZALTADOR.Rocket;
using ZALTADOR.Rocket.Features;

namespace ZALTADOR.General.Validation
{
	/// <summary>
	/// Summary description for Validator.
	/// </summary>

    public class Validator
    {
        #region Constructor

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Validator()
		{
 		}
		#endregion

        #region Public Methods

        /// <summary>
        /// Returns true when the program may run. Valid full, beta and academic licenses pass at
        /// once, and valid trials pass without a dialog when silent. Other statuses either fail
        /// silently or show a dialog, where only a DialogResult.OK result counts as success.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static bool ValidateLicense(bool silently)
		{
			try 
			{
				LicenseStatus licenseStatus = licenseManager.GetLicenseStatus();

				// Unregistered
				if (licenseStatus == LicenseStatus.Unregistered)
				{
					// In silent mode every expired, missing or invalid state returns false before
					// any window is created, so no user interaction can happen.
					if (silently)
						return false;

					ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
					dlg.SetMode(ValidatorDialog2.Mode.NoLicense);
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						return true;
				}
				else if (licenseStatus == LicenseStatus.ValidTrial)
				{
					if (silently)
						return true;
					// The result of a valid trial depends on the dialog's result, so a user who
					// closes the trial dialog without OK is refused even though the trial is still
					// valid.
					return ShowTrialDialog(false);
				}
				else if (licenseStatus == LicenseStatus.ExpiredTrial)
				{
					if (silently)
						return false;
					// Passing true disables the dialog's continue button, so an expired trial can
					// only succeed through whatever OK path the dialog still offers.
					return ShowTrialDialog(true);
				}
				else if (licenseStatus == LicenseStatus.ValidExtendedTrial)
				{
					if (silently)
						return true;
                    return ShowTrialDialog(false);
				}
				else if (licenseStatus == LicenseStatus.ExpiredExtendedTrial)
				{
					if (silently)
						return false;
					return ShowTrialDialog(true);
				}
				else if (licenseStatus == LicenseStatus.ValidFull)
				{
					// A full license returns true even when silently is false, so no dialog ever
					// appears for it.
					return true;
				}
				else if (licenseStatus == LicenseStatus.ValidBeta)
				{
					return true;
				}
				else if (licenseStatus == LicenseStatus.Invalid)
				{					
					if (silently)
						return false;

					ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
					dlg.SetMode(ValidatorDialog2.Mode.InvalidLicense);
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						return true;
				}
 				else if (licenseStatus == LicenseStatus.BlackListed)
				{
				}
				else if (licenseStatus == LicenseStatus.ValidAcademic)
				{
					return true;
				}
				else if (licenseStatus == LicenseStatus.ExpiredAcademic)
				{
					if (silently)
						return false;

					ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
					dlg.SetMode(ValidatorDialog2.Mode.ExpiredAcademic);
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						return true;
				}
				else if (licenseStatus == LicenseStatus.ExpiredBeta)
				{
					if (silently)
						return false;

					ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
					dlg.SetMode(ValidatorDialog2.Mode.ExpiredBeta);
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						return true;
				}
				else if (licenseStatus == LicenseStatus.Expired)
				{
					if (silently)
						return false;

					ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
					dlg.SetMode(ValidatorDialog2.Mode.Expired);
					if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						return true;
				}
			}
			catch {}

			// Reached when any call in the try block throws, when a dialog closes without OK, or
			// when a status branch does not return.
			return false;
		}

        /// <summary>
        /// Clamps the remaining days into the range 0 to the trial length before showing the dialog
        /// in Evaluation mode. For example, with a 30-day trial, a remaining value of 45 shows 30,
        /// -2 shows 0, and 12 shows 12.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool ShowTrialDialog(bool trialExpired)
		{
			ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
			dlg.NumEvaluationDays = licenseManager.GetTrialLength();
			int remainingTrialLength = licenseManager.GetRemainingTrialLength();
			if (remainingTrialLength <= 0)
			{
				dlg.RemainingEvaluationDays = 0;
			}
			else if (remainingTrialLength >= dlg.NumEvaluationDays)
			
			{
				dlg.RemainingEvaluationDays = dlg.NumEvaluationDays;
			}			
			else
			{
				dlg.RemainingEvaluationDays = remainingTrialLength;
			}
			
			// Set before SetMode, so the Evaluation mode setup can see it.
			dlg.DisableContinueButton = trialExpired;
			dlg.SetMode(ValidatorDialog2.Mode.Evaluation);
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				return true;

			return false;
		}

		
		
		/// <summary>
		/// Both fields are created by static initializers before any static member of Validator is
		/// first used, so every method shares this one manager.
		/// </summary>
		private static LicenseManager licenseManager = LicenseManagerFactory.GetLicenseManager(MemoryPatching.ProcessMemoryPatcher.DecryptString(6064));
		private static string context = MemoryPatching.ProcessMemoryPatcher.DecryptString(6094);

		#endregion

		#region Feature


        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static FeatureSet GetFeatureSet()
		{
			// The feature set is built from the cached context, so it follows whatever Context was
			// last set.
			FeatureSet feature_set = new FeatureSet(context);
			feature_set.PopulateFeatureSet(licenseManager.GetUserData());
			return feature_set;
		}

		#endregion

		#region License Properties

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ViewLicenses()
		{
			ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
			dlg.SetMode(ValidatorDialog2.Mode.LicenseViewer);
			dlg.ShowDialog();
		}

		/// <summary>
		/// The getter returns the cached field rather than reading licenseManager.Context. Because
		/// the setter writes both, the two values stay the same only when changes go through this
		/// property.
		/// </summary>
		public static string Context
		{
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return context; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { licenseManager.Context = value; context = value; }
		}

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ChangeLicense()
		{
			ValidatorDialog2 dlg = new ValidatorDialog2(licenseManager);
			dlg.SetMode(ValidatorDialog2.Mode.ChangeLicense);
			dlg.ShowDialog();
		}
		#endregion

		#region Blacklist
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BlackListLicense()
		{
		}
		#endregion
	}
}
