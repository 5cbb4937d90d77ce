using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using System;

namespace QuasaRia.Core.Utilities
{

    /// <summary>
    /// Provides utility methods for creating and handling URIs.
    /// </summary>
    public static class UriUtilities
    {
        /// <summary>
        /// Forward slash.
        /// </summary>
        private static readonly char[] forwardSlash = { '/' };

        /// <summary>
        /// Create Uri.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="relativeUri">The relative URI.</param>
        /// <returns>A full uri.</returns>
        public static Uri CreateUri(this string baseUri, string? relativeUri)
        {
            Contract.RequiresNotNullOrEmpty(baseUri, nameof(baseUri));

            string trimmedBaseUri = baseUri.Trim().TrimEnd(forwardSlash);
            string? trimmedRelativeUri = relativeUri?.Trim().TrimStart(forwardSlash);

            return new Uri(new[] { trimmedBaseUri, trimmedRelativeUri }.JoinNonNullOrWhitespace("/"));
        }
    }
}
