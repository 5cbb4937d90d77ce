/*
 * Shared authentication settings: the identity cookie name, a web reader idle time in minutes, a
 * one-year authentication lifetime, and a bearer token lifetime of five minutes when
 * ConfigurationMode.IsDebug is true and one hour otherwise.
 */
using System;
using QuasaRia.Core.RuntimeInfo;

namespace QuasaRia.Core.ApiClient.Models
{
    public static class QuasaRiaServerAuthConfiguration
    {
        public const string AuthenticationCookieName = ".AspNetCore.Identity.Application";
        public const int WebReaderClientIdleTimeMinutes = 60;

        public static TimeSpan AuthenticationValidTimeSpan = TimeSpan.FromDays(365);
        /// <summary>
        /// The time that the bearer token stays valid for
        /// </summary>
        public static TimeSpan BearerTokenExpiration = ConfigurationMode.IsDebug ? TimeSpan.FromMinutes(5) : TimeSpan.FromHours(1);
    }
}
