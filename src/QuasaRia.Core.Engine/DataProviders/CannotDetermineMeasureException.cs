/*
 * Signals that no single measure can be chosen for a report. It carries a fixed message that tells
 * the user how to resolve this, sets a Warning severity, and turns logging off.
 */
using System;
using System.Runtime.Serialization;
using QuasaRia.Core.Exceptions;
using Microsoft.Extensions.Logging;

namespace QuasaRia.Core.Engine.DataProviders
{
	[Serializable]
	public class CannotDetermineMeasureException : QuasaRiaException
	{
		private const LogLevel SeverityLevel = LogLevel.Warning;
		private const bool ShouldWriteLogMessage = false;

		public CannotDetermineMeasureException()
			: base("QuasaRia cannot determine which measure to use.  Either include the measures dimension in the report, select a single measure in the Measures filter or remove all dimensions from the across axis to focus on dimension content.")
		{
			base.WriteLogMessage = false;
			base.ExceptionSeverityLevel = SeverityLevel;
		}

		protected CannotDetermineMeasureException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The deserializing constructor turns logging off again but does not set the severity
			// here.
			base.WriteLogMessage = false;
		}
	}
}
