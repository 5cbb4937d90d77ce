/*
 * Gathers the issues raised during one import or export run and a count of items handled.
 * AddWarning and AddError wrap a message in an ImportExportIssue, whose constructor rejects null
 * or empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Repository.ImportExport
{
    public class ImportExportResult
    {
        private List<ImportExportIssue> issues = new List<ImportExportIssue> ();

        /// <summary>
        /// Callers set and increase this themselves; RepositoryImporter adds the size of each batch
        /// it hands to the destination.
        /// </summary>
        public int ItemCount { get; set; }

        public IEnumerable<ImportExportIssue> Issues => issues;

        public bool HasIssues => issues.Any ();

        public void Add (ImportExportIssue issue)
        {
            issues.Add (issue);
        }

        public void AddWarning (string message)
        {
            Add (new ImportExportIssue (LogLevel.Warning, message));
        }

        public void AddError (string message, Exception exception = null)
        {
            Add (new ImportExportIssue (LogLevel.Error, message, exception));
        }
    }
}
