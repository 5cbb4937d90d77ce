/*
 * Builds and parses the one-line log entry written after a report runs. CreateLogMessage writes
 * space-separated "Key:value" fields behind a fixed prefix. The Extract methods read those fields
 * back. Every Extract method except the name extractor uses FindValueAfter, which splits on spaces
 * and colons.
 */
using System;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Reports;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Statistics;

namespace QuasaRia.Core.Engine.Helpers
{
	public static class ReportRunLog
	{
		public const string ReportHasRunMessage = "Report has run.";

		public static string CreateLogMessage(string reportName, ReportType reportType, OlapQueryResult olapQueryResult)
		{
			// Cancelled or empty results use a shorter format with no Rows, Columns or timing
			// fields, so the row, column and time extractors throw FormatException on these
			// entries.
			if (olapQueryResult.ReportCancelled || !olapQueryResult.HasResult)
			{
				return string.Format("{0} Name:'{1}' Type:{2} Cancelled:{3}", ReportHasRunMessage, reportName, reportType.ToDescription(), olapQueryResult.ReportCancelled);
			}
			string log = string.Format("{0} Name:'{1}' Type:{2} Rows:{3} Columns:{4}", ReportHasRunMessage, reportName, reportType.ToDescription(), olapQueryResult.SizeOfResult, olapQueryResult.ColumnHeaders.Count);
			// The timing field is added only when exactly one "Total Engine Time" statistic
			// exists. If there are more, SingleOrDefault throws.
			var totalEngineTime = olapQueryResult.Statistics.Where(x => x is Statistic).Cast<Statistic>()
				.SingleOrDefault(x => x.Stage.Equals("Total Engine Time"));
			if (totalEngineTime != null)
			{
				log += string.Format(" TotalEngineTimeSeconds:{0}", totalEngineTime.Elapsed.TotalSeconds);
			}
			return log;
		}

		public static bool IsReportHasRunLogMessage(string log)
		{
			return log.StartsWith(ReportHasRunMessage);
		}

		public static string ExtractReportNameFromLog(string log)
		{
			try
			{
				if (!IsReportHasRunLogMessage(log))
				{
					throw new InvalidOperationException("Log was not of type ReportHasRun.");
				}
				int nameStart = log.IndexOf("Name:'");
				if (nameStart < 0)
				{
					throw new InvalidOperationException("Could not find 'Name:' string.");
				}
				// 6 is the length of "Name:'", so nameStart now points at the first character of
				// the name.
				nameStart += 6;
				// This is a length, not an index. For "Report has run. Name:'A' Type:X", nameStart
				// is 22 and "' Type:" is at 23, which gives a length of 1 and the name "A".
				int nameEnd = log.IndexOf("' Type:") - nameStart;
				// Only the last backslash-separated segment is kept, so "Folder\Sales" yields
				// "Sales".
				string[] reportParts = log.Substring(nameStart, nameEnd).Trim().Split('\\');
				return reportParts[reportParts.Length - 1];
			}
			catch (Exception ex)
			{
				// Any failure, including a missing "' Type:" that makes the length negative,
				// surfaces as a FormatException carrying the whole log.
				throw new FormatException("Could not extract Report name from " + log, ex);
			}
		}

		public static int ExtractRowCountFromLog(string log)
		{
			return int.Parse(FindValueAfter(log, "Rows"));
		}

		public static int ExtractColumnCountFromLog(string log)
		{
			return int.Parse(FindValueAfter(log, "Columns"));
		}

		public static string ExtractReportTypeFromLog(string log)
		{
			return FindValueAfter(log, "Type");
		}

		public static decimal ExtractTotalEngineTimeSecondsFromLog(string log)
		{
			return decimal.Parse(FindValueAfter(log, "TotalEngineTimeSeconds"));
		}

		private static string FindValueAfter(string log, string searchString)
		{
			// The method returns the token after the first token exactly equal to searchString.
			// For "Rows:12 Columns:3" the tokens are Rows, 12, Columns, 3, so "Rows" yields "12".
			string[] parts = log.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
			bool valueNextPart = false;
			foreach (string part in parts)
			{
				if (valueNextPart)
				{
					return part;
				}
				if (part == searchString)
				{
					valueNextPart = true;
				}
			}
			throw new FormatException("Could not find " + searchString + " in: " + log);
		}
	}
}
