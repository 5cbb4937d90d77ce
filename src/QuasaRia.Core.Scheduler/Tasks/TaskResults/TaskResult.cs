using System.Collections.Generic;
using QuasaRia.Core.Reports.Olap.Results;

namespace QuasaRia.Core.Scheduler.Tasks.TaskResults
{
	/// <summary>
	/// By default a result gives no files and no report pairs.
	/// </summary>
	public abstract class TaskResult
	{
		/// <summary>
		/// Gets whether this task produced a file as the result of the scheduled workflow.
		/// </summary>
		public virtual bool SupportsReportResultFileGeneration(GenerationFileType fileType)
		{
			return false;
		}

		public virtual IEnumerable<ReportResults> GetReportAndResultPairs()
		{
			// Null, not empty: callers must check SupportsReportResultFileGeneration first, or
			// enumerating this fails.
			return null;
		}
	}
}
