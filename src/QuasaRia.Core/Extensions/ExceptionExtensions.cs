/*
 * Tests whether an exception, or an exception nested inside it, matches a type. One check demands
 * the exact runtime type; the other also accepts subclasses.
 */
namespace QuasaRia.Core.Extensions
{
	using QuasaRia.Core.Contracts;
	using System;

	public static class ExceptionExtensions
	{
		/// <summary>
		/// Searches only AggregateException children, recursively; an ordinary InnerException chain
		/// is not followed.
		/// </summary>
		public static bool IsExceptionExactlyOfType<T>(this Exception ex) where T : Exception
		{
			Contract.RequiresNotNull(ex, nameof(ex));

			//If this exception is of this type or cast in
			if (ex.GetType() == typeof(T))
			{
				return true;
			}
			bool result = false;
			//If we are an aggregate exception then see if any of our inner exceptions
			if (ex is AggregateException aggEx)
			{
				foreach (var innerEx in aggEx.InnerExceptions)
				{
					result = IsExceptionExactlyOfType<T>(innerEx);
					if (result) break;
				}
			}
			return result;
		}

		public static bool IsExceptionOfType<T>(this Exception ex) where T : Exception
		{
			return TryGetExceptionOfType<T>(ex, out var _);
		}

		/// <summary>
		/// Checks the exception itself, then the innermost exception returned by GetBaseException,
		/// then any aggregate children. Middle links of an InnerException chain are skipped: if A
		/// wraps B, which wraps C, and only B matches, the result is false.
		/// </summary>
		public static bool TryGetExceptionOfType<T>(this Exception ex, out T targetException) where T : Exception
		{
			Contract.RequiresNotNull(ex, nameof(ex));
			targetException = ex as T;
			if (targetException != null) return true;

			targetException = ex.GetBaseException() as T;
			if (targetException != null) return true;

			if (ex is AggregateException aggEx)
			{
				foreach (var innerEx in aggEx.InnerExceptions)
				{
					if (TryGetExceptionOfType<T>(innerEx, out targetException))
						return true;
				}
			}

			return false;
		}
	}
}
