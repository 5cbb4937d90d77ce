/*
 * Server communication failure derived directly from Exception. It therefore has no severity or
 * logging flag, and a catch for QuasaRiaException does not catch it.
 */
namespace QuasaRia.Core.Exceptions
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class QuasaRiaServerCommunicationException : Exception
	{
		public QuasaRiaServerCommunicationException() { }
		public QuasaRiaServerCommunicationException(string message) : base(message) { }
		public QuasaRiaServerCommunicationException(string message, Exception inner) : base(message, inner) { }
		protected QuasaRiaServerCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
