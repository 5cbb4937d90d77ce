/*
 * Exception the tuple cache throws when a member's dimension is not stored.
 */
using System;
namespace QuasaRia.Core.Engine.InMemory
{

	public class TupleCacheException : Exception
	{
		public TupleCacheException(string message)
			: base(message)
		{ }

		public TupleCacheException(string message, Exception e)
			: base(message, e)
		{ }
	}
}
