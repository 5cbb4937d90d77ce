/*
 * Plain serializable record of one log entry; Date defaults to the UTC time the object is created
 * and Properties stays null unless assigned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace QuasaRia.Core.Logging
{
    [JsonObject]
    public class LogEntryModel
    {
        public DateTime Date { get; set; } = DateTime.UtcNow; //FileTargetLog uses ToString, which by default is lcoal time.
        public LogLevel LogLevel { get; set; }

        public string Logger { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
