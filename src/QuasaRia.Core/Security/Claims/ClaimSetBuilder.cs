/*
 * Builds claim sets whose claims all carry the value "Granted". The constructor uses reflection to
 * collect every claim type string declared in this assembly's ClaimTypes hierarchy into a master
 * set, which BuildAllGrantedClaimSet copies. The two reader-app methods instead list a fixed
 * subset by hand.
 */
using System;
using System.Linq;
using System.Reflection;
using QuasaRia.Core.Security.ClaimTypes.Data.Repositories;
using QuasaRia.Core.Security.ClaimTypes.Logging;
using QuasaRia.Core.Security.ClaimTypes.Planning;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Variables;
using QuasaRia.Core.Security.ClaimTypes.ReportUsage;

namespace QuasaRia.Core.Security.Claims
{
	public class ClaimSetBuilder
	{
		private ClaimSet allClaims = new ClaimSet();

		public ClaimSetBuilder()
		{
			var grantedClaimValue = "Granted";

			var baseClaimType = typeof (QuasaRia.Core.Security.ClaimTypes.ClaimTypes);
			// IsAssignableFrom also matches ClaimTypes itself. Every matching type needs a public
			// parameterless constructor, or Activator.CreateInstance throws.
			var claimClassTypes = baseClaimType.Assembly.GetTypes().Where(t => baseClaimType.IsAssignableFrom(t));

			foreach (var claimClass in claimClassTypes)
			{
				var instance = Activator.CreateInstance(claimClass);

				// DeclaredOnly stops a class from re-adding public properties inherited from a
				// parent claim class. Each string is therefore read once, from the class that
				// declares it.
				foreach (var prop in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) //getting only those declared here. This so the namespace string doesn't get pulled in.
				{
					// The cast requires every declared public instance property to be a string; a
					// property of any other type throws InvalidCastException.
					var type = (string)prop.GetValue(instance);
					// Add keys by claim type, so two properties producing the same string leave
					// only one claim.
					this.allClaims.Add(new System.Security.Claims.Claim(type, grantedClaimValue));
				}
			}
		}

		/// <summary>
		/// Desktop reader set: the open, run, run-all and export-to-Excel report claims, plus view
		/// log, edit variables, edit repositories and planning submit.
		/// </summary>
		public ClaimSet BuildQuasaRiaDesktopReaderAppClaimSet()
		{
			var result = new ClaimSet();
			var grantedClaimValue = "Granted";
			var reportUsageClaimTypes = new ReportUsageClaimTypes();
			var loggingClaimTypes = new LoggingClaimTypes();
			var variableClaimTypes = new VariableClaimTypes();
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.OpenReport, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.RunReport, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.RunAllReports, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.ExportReportToExcel, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(loggingClaimTypes.ViewLog, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(variableClaimTypes.EditVariables, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(new RepositoryClaimTypes().EditRepositories, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(new PlanningClaimTypes().Submit, grantedClaimValue));

			return result;
		}

		/// <summary>
		/// Holds the same report and variable claims as the desktop set, without the logging,
		/// repository or planning claims.
		/// </summary>
		public ClaimSet BuildQuasaRiaReaderWebAppClaimSet()
		{
			var result = new ClaimSet();
			var grantedClaimValue = "Granted";
			var reportUsageClaimTypes = new ReportUsageClaimTypes();
			var variableClaimTypes = new VariableClaimTypes();
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.OpenReport, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.RunReport, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.RunAllReports, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(reportUsageClaimTypes.ExportReportToExcel, grantedClaimValue));
			result.Add(new System.Security.Claims.Claim(variableClaimTypes.EditVariables, grantedClaimValue));

			return result;
		}

		public ClaimSet BuildAllGrantedClaimSet()
		{
			// Returns a new ClaimSet, so callers can add or remove claims without changing the
			// builder's master set. The Claim objects themselves are shared between the two.
			return new ClaimSet(allClaims);
		}
	}
}
