namespace QuasaRia.Core.CommonInterfaces.Application
{
	using System;
	using System.Reflection;
	using QuasaRia.Core.Applications;
	using QuasaRia.Core.CommonInterfaces.Claims;
	using QuasaRia.Core.Contracts;

	public class ApplicationInfo
	{
		/// <summary>
		/// Null until SetApplicationInfo runs; a later call replaces it.
		/// </summary>
		public static ApplicationInfo Instance { get; private set; }

		public static void SetApplicationInfo(ApplicationInfo applicationInfo)
		{
			Contract.RequiresNotNull(applicationInfo, "applicationInfo");
			Instance = applicationInfo;
		}

		public string Copyright => $"© 2015 - {DateTime.Now.Year} QuasaRia Ltd.";

		/// <summary>
		/// GetExecutingAssembly returns the assembly holding this code, so this is this library's
		/// version, not necessarily the entry application's. BuildNumber renders it like 1.2.3.4.
		/// </summary>
		public Version BuildVersion => Assembly.GetExecutingAssembly().GetName().Version;

		public string BuildNumber => this.BuildVersion.ToString();

		public QuasaRiaApplication ApplicationCode { get; }

		public string ApplicationName { get; }
		public string ApplicationTitle { get; }

		public string SplashImageURL { get; }

		public bool IsReader { get; }

		public IClaimSet ApplicationClaims { get; }

		/// <summary>
		/// Every QuasaRiaApplication value must be listed here. An unlisted value throws when this
		/// property is read.
		/// </summary>
		public bool IsSingleClientApp
		{
			get
			{
				switch (ApplicationCode)
				{
					case QuasaRiaApplication.Admin:
					case QuasaRiaApplication.Agent:
					case QuasaRiaApplication.Reader:
					case QuasaRiaApplication.Designer:
					case QuasaRiaApplication.ExcelAddIn:
						return true;

					case QuasaRiaApplication.ClientAdmin:
					case QuasaRiaApplication.ClientAccountExec:
					case QuasaRiaApplication.AdvancedReader:
					case QuasaRiaApplication.ReaderWebApp:
						return false;

					default:
						throw new NotImplementedException(ApplicationCode.ToString());
				}
			}
		}

		/// <summary>
		/// Arguments are stored as given, without checks; the stub factory passes null claims and
		/// an empty splash image.
		/// </summary>
		public ApplicationInfo(QuasaRiaApplication applicationCode, string applicationName, string applicationTitle, bool isReader, string splashImageURL, IClaimSet applicationClaims)
		{
			this.ApplicationCode = applicationCode;
			this.ApplicationName = applicationName;
			this.ApplicationTitle = applicationTitle;
			this.SplashImageURL = splashImageURL;
			this.IsReader = isReader;
			this.ApplicationClaims = applicationClaims;
		}
	}
}
