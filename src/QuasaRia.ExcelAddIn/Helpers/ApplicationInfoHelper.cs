/*
 * Registers this add-in's identity with the shared ApplicationInfo holder: a name, a short name, a
 * flag, a logo resource and a fixed set of claims. ConfigureApplicationInfo builds the claim set
 * through ApplicationClaims and passes it in one call, so the claims are set once, when that call
 * runs.
 */
using System.Security.Claims;
using QuasaRia.Core.Applications;
using QuasaRia.Core.CommonInterfaces.Application;
using QuasaRia.Core.CommonInterfaces.Claims;
using QuasaRia.Core.Security.Claims;
using QuasaRia.Core.Security.ClaimTypes.Data.Repositories;
using QuasaRia.Core.Security.ClaimTypes.Planning;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Selections;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.ClaimTypes.ReportUsage;
using QuasaRia.Core.Security.Permissions;

namespace QuasaRia.Excel.AddIn.Helpers
{
	internal static class ApplicationInfoHelper
	{
		/// <summary>
		/// Builds a new ApplicationInfo and hands it to SetApplicationInfo. The claim set is
		/// created fresh inside this call.
		/// </summary>
		internal static void ConfigureApplicationInfo()
		{
			ApplicationInfo.SetApplicationInfo(new ApplicationInfo(QuasaRiaApplication.ExcelAddIn,
																   "QuasaRia Excel Add-In",
																   "Excel Add-In",
																   true,
                                                                   "pack://application:,,,/QuasaRia.ExcelAddIn;component/Resources/Images/logo.jpg",
																   ApplicationClaims()));
		}

		/// <summary>
		/// Claims this add-in grants itself, each with the value "Granted" that the claim sets use.
		/// </summary>
		private static ClaimSet ApplicationClaims()
		{
			// Both locals hold the same "Granted" string, so every claim below gets the same value
			// whichever name it uses.
			const string granted = "Granted";
			string permissionTypeGranted = granted;

			var claimSet = new ClaimSet();

			//Report Usage
			var reportUsageClaimTypes = new ReportUsageClaimTypes();
			// Each Add contributes one claim type taken from a newly created claim-types object.
			// The resulting set holds six claims: two for report usage and one each for
			// selections, repository connections, variables and planning submit.
			claimSet.Add(new Claim(reportUsageClaimTypes.OpenReport, granted));
			claimSet.Add(new Claim(reportUsageClaimTypes.RunReport, granted));

			//Report Design
			claimSet.Add(new Claim(new SelectionsClaimTypes().CanRemoveSelection, permissionTypeGranted));

			//Data
			claimSet.Add(new Claim(new RepositoryClaimTypes().SaveRepositoryConnections, permissionTypeGranted));

			claimSet.Add(new Claim(new VariableClaimTypes().EditVariables, granted));

			//Reports / Planning / Submit;
			claimSet.Add(new Claim(new PlanningClaimTypes().Submit, granted));

			// The caller receives the whole set as the application's claims.
			return claimSet;
		}
	}
}
