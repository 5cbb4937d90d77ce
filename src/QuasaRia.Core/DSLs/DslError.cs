/*
 * Immutable record of one DSL failure: an error code, a message and an optional exception, all
 * fixed by the constructor and exposed read-only.
 */
namespace QuasaRia.Core.DSLs
{
	using System;

	public class DslError
	{
		private DslErrorCode errorCode;
		private string message;
		private Exception exception;

		public DslErrorCode ErrorCode
		{
			get { return errorCode; }
		}

		public string Message
		{
			get { return message; }
		}

		public Exception Exception
		{
			get { return exception; }
		}

		public DslError(DslErrorCode errorCode, string message, Exception exception = null)
		{
			this.errorCode = errorCode;
			this.message = message;
			this.exception = exception;
		}

		public override string ToString()
		{
			// Formats as the code's enum name, then the message in parentheses.
			return string.Format("{0} ({1})", this.errorCode, this.message);
		}
	}
}
