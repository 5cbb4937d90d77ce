using System;

namespace QuasaRia.Core.RuntimeInfo
{
	/// <summary>
	/// Classifies the runtime by major version; .NET Core 3.x and .NET 5 match neither property.
	/// </summary>
	public static class DotNetVersion
	{
		/// <summary>
		/// Indicates if the runtime is .NET 6+, which has a more stable & efficient runtime that works with other technologies.
		/// </summary>
		public static bool IsModern => Environment.Version.Major >= 6;

		/// <summary>
		/// Indicates if the runtime is full .NET Framework (from Microsoft).
		/// </summary>
		public static bool IsNetFramework => Environment.Version.Major == 4;
	}
}
