/*
 * Builds an IEqualityComparer from two delegates, so sets, dictionaries and Distinct can compare
 * by any rule. Items the equals delegate accepts need matching hashes.
 */
namespace QuasaRia.Core.Collections
{
	using System;
	using System.Collections.Generic;

	public class LambdaComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> equals;

		private readonly Func<T, int> hashCode;

		public LambdaComparer(Func<T, T, bool> equals, Func<T, int> hashCode)
		{
			this.equals = equals;
			this.hashCode = hashCode;
		}

		public bool Equals(T x, T y)
		{
			return this.equals(x, y);
		}

		public int GetHashCode(T obj)
		{
			return this.hashCode(obj);
		}
	}
}
