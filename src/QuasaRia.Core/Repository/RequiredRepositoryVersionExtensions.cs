/*
 * Supplies the repository version this code requires as a constant, exposed as an extension on any
 * repository.
 */
namespace QuasaRia.Core.Repository
{
	public static class RequiredRepositoryVersionExtensions
	{
		public const int RequiredRepositoryVersionNumber = 22;

		/// <summary>
		/// Ignores its argument, so every repository, even a null one, reports 22.
		/// </summary>
		public static int RequiredRepositoryVersion(this IQuasaRiaRepository quasaRiaRepository)
		{
			return RequiredRepositoryVersionNumber;
		}
	}
}
