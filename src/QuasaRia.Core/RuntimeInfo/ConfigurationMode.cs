/*
 * Holds a process-wide debug flag. The static constructor sets it from whether a debugger is
 * attached, and the DetermineIsDebug overloads can later switch it on from app settings, the host
 * environment or configuration. Nothing here sets it back to false, so the flag only moves from
 * false to true.
 */
using QuasaRia.Core.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace QuasaRia.Core.RuntimeInfo
{
	public static class ConfigurationMode
	{
		private const string IsDebugAppSettingsKey = "IsDebug";

		public static bool IsDebug { get; private set; }

		static ConfigurationMode()
		{
			IsDebug = DetermineIsDebugCommon();
		}

		public static void DetermineIsDebug(IAppSettings appSettings)
		{
			var isDebugSetting = appSettings.Get<bool?>(IsDebugAppSettingsKey);
			// A missing setting (null) or an explicit false leaves the current value unchanged.
			if (isDebugSetting ?? false) IsDebug = true;
		}

		/// <summary>
		/// Determines if the code should be considered "in debug mode", from the host environment or the configuration.
		/// </summary>
		public static void DetermineIsDebug(IHostEnvironment hostEnvironment, IConfiguration configuration)
		{
			// A null host environment is skipped, but configuration is not null-checked.
			if (hostEnvironment?.IsDevelopment() ?? false)
				IsDebug = true;

			// A missing key is read as false.
			if (configuration.GetValue(IsDebugAppSettingsKey, false))
				IsDebug = true;
		}

		private static bool DetermineIsDebugCommon()
		{
			if (System.Diagnostics.Debugger.IsAttached)
				return true;

			return false;
		}

	}
}
