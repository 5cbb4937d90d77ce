using System;
using System.Linq;

namespace QuasaRia.Core.Helpers
{
    /// <summary>
    /// Makes random strings, e.g. for unique names and CSS class selectors.
    /// </summary>
    public static class StringHelpers
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string Digits = "0123456789";
        private static readonly Random random = new Random();

        /// <summary>
        /// A random string of letters and digits of the given length.
        /// </summary>
        public static string RandomString(int length) => Random(Letters + Digits, length);

        /// <summary>
        /// A random string of letters only of the given length.
        /// </summary>
        public static string RandomStringNoNumbers(int length) => Random(Letters, length);

        private static string Random(string characters, int length)
        {
            lock (random)
            {
                return new string(Enumerable.Range(0, length).Select(i => characters[random.Next(characters.Length)]).ToArray());
            }
        }
    }
}
