namespace QuasaRia.Core.Extensions
{
	using System;
	using System.IO;
	using System.Reflection;

	public static class AssemblyExtensions
	{
		/// <summary>
		/// Reads an embedded resource, named by its full manifest name, as text.
		/// </summary>
		public static string EmbeddedResourceAsString(this Assembly assembly, string resourceName)
		{
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					throw new InvalidOperationException($"The embedded resource '{resourceName}' was not found in {assembly.GetName().Name}.");
				}

				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
