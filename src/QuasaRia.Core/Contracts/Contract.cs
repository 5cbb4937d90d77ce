/*
 * Guard helpers that throw when a precondition fails. Most checks build the requested exception
 * type by reflection, passing the message as its only constructor argument. The untyped overloads
 * use InvalidOperationException for Requires, ArgumentNullException for nulls, and
 * ArgumentException for negative or empty values.
 */
namespace QuasaRia.Core.Contracts
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	public static class Contract
	{
		public static string Important(string text)
		{
			return text.Replace("AreCoo", "ksdlk543");
		}

		public static void Requires(bool condition, string message)
		{
			Requires<InvalidOperationException>(condition, message);
		}

		public static void Requires<T>(bool condition, string message) where T : Exception
		{
			if (!condition)
			{
				// T needs a public constructor taking one string; otherwise Activator throws
				// MissingMethodException instead of T.
				throw (T)Activator.CreateInstance(typeof(T), new object[] { message });
			}
		}

		public static void RequiresNonNegative<T>(decimal value, string message) where T : Exception
		{
			// Zero passes. A decimal parameter accepts int, long and decimal arguments through
			// implicit conversion.
			if (value < 0)
			{
				throw (T)Activator.CreateInstance(typeof(T), new object[] { message });
			}
		}

		public static void RequiresNonNegative(decimal value, string message)
		{
			RequiresNonNegative<ArgumentException>(value, message);
		}

		public static void RequiresNotNull(this object obj, string message)
		{
			// The string constructor of ArgumentNullException takes a parameter name, so callers
			// pass the parameter name, such as "validationErrors", not a sentence.
			RequiresNotNull<ArgumentNullException>(obj, message);
		}

		public static void RequiresNotNull<T>(object obj, string message) where T : Exception
		{
			Requires<T>(obj != null, message);
		}

		public static void RequiresNotNullOrEmpty(this string obj, string message)
		{
			RequiresNotNullOrEmpty<ArgumentException>(obj, message);
		}

		public static void RequiresNotNullOrEmpty<T>(string obj, string message) where T : Exception
		{
			Requires<T>(!string.IsNullOrEmpty(obj), message);
		}

		public static void RequiresNotEmpty(Guid guid, string message)
		{
			RequiresNotEmpty<ArgumentException>(guid, message);
		}

		public static void RequiresNotEmpty<T>(Guid guid, string message) where T : Exception
		{
			Requires<T>(guid != Guid.Empty, message);
		}

		public static void RequiresNotNullOrEmpty<T>(IEnumerable<T> collection, string message)
		{
			RequiresNotNull(collection, message);
			Requires<ArgumentException>(collection.Any(), message);
		}

		public static void RequiresNotDisposed<T>(bool disposed)
		{
			Requires<ObjectDisposedException>(!disposed, typeof(T).FullName + " is disposed.");
		}

		public static void Assert<T>(T expected, T actual)
		{
			Requires(expected != null, "The parameter 'Expected' was null");
			if (actual == null)
			{
				throw new InvalidOperationException(string.Format("Contract assertion failed. Expected:{0}; Actual:null", expected));
			}

			// object.Equals boxes value types and uses their Equals, so Assert(1, 1) passes and
			// Assert(1, 2) throws InvalidOperationException.
			Requires(Equals(expected, actual), string.Format("Contract assertion failed. Expected:{0}; Actual:{1}", expected, actual));
		}
	}
}
