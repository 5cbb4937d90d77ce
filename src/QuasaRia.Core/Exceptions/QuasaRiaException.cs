/*
 * Application exception base that carries a log severity, Error by default, and a logging flag,
 * true by default. Derived classes change both through protected setters.
 */
namespace QuasaRia.Core.Exceptions
{
	using Microsoft.Extensions.Logging;
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class QuasaRiaException : Exception
	{
		public LogLevel ExceptionSeverityLevel { get; protected set; } = LogLevel.Error;
		public bool WriteLogMessage { get; protected set; } = true;

		public QuasaRiaException() { }
		public QuasaRiaException(string message) : base(message) { }
		public QuasaRiaException(string message, Exception inner) : base(message, inner) { }
		protected QuasaRiaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
