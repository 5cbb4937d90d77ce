/*
 * Exposes a fixed report id; each read parses the same literal into an equal Guid.
 */
using System;
namespace QuasaRia.Core.Logging
{
	public class LoggingReportId
	{
		public static Guid Value
        {
			get
            {
				return Guid.Parse("AD50D946-D45E-4D62-87AA-97E4C977A5AD");
            }
        }
    }
}
