/*
 * A plain Exception subclass with the usual four constructors, including the protected one that
 * binary serialization of [Serializable] types calls.
 */
using System;
using System.Runtime.Serialization;

namespace QuasaRia.Core.Catalog
{
	[Serializable]
	public class CatalogException : Exception
	{
		public CatalogException()
		{ }

		public CatalogException(string message)
			: base(message)
		{ }

		public CatalogException(string message, Exception inner)
			: base(message, inner)
		{ }

		protected CatalogException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
