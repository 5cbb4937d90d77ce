/*
 * Holds one message raised during an import or export: its log level, its text and an optional
 * exception. The text must be non-null and non-empty, but HasMessage is still false for
 * whitespace-only text such as "  ".
 */
using System;
using Microsoft.Extensions.Logging;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Repository.ImportExport
{
    public class ImportExportIssue
    {
        public ImportExportIssue (LogLevel level, string messageText, Exception exception = null)
        {
            Contract.RequiresNotNullOrEmpty (messageText, nameof (messageText));
            MessageLevel = level;
            MessageText = messageText;
            Exception = exception;
        }

        public string MessageText { get; private set; }

        public bool HasMessage => !string.IsNullOrWhiteSpace (MessageText);

        public Exception Exception { get; private set; }

        public LogLevel MessageLevel { get; private set; } = LogLevel.Debug;
    }
}
