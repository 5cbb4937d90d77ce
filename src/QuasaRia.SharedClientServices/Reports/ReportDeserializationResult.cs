/*
 * Carries the outcome of checking and loading one report: the licence flag, the module short code,
 * the report if it was deserialized, the time deserialization took, and any validation messages.
 */
using System;
using System.Collections.Generic;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;

namespace QuasaRia.SharedClientServices.Reports
{
    public class ReportDeserializationResult
    {
        public bool IsReportLicenced { get; set; }
        public OlapReport Report { get; set; }
        public string ModuleShortCode { get; set; }
        public TimeSpan DeserializeElapsedTime { get; set; }

        public List<ValidationMessage> ValidationMessages { get; } = new List<ValidationMessage>();
    }
}
