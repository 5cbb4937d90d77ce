/*
 * Registers ColumnProvider for dependency injection, as a singleton by default so its cache spans
 * the application, or scoped on request.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRia.Core.Catalog
{
	public static class ColumnProviderExtensions
	{
		public static void AddColumnProvider(this IServiceCollection services,
			bool registerColumnProviderAsScoped = false)
		{
			if (registerColumnProviderAsScoped)
				services.AddScoped<ColumnProvider>();
			else
				services.AddSingleton<ColumnProvider>();
		}
	}
}
