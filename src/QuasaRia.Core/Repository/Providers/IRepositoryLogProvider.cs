/*
 * Defines storage for log entries: batch appends are asynchronous, reads and filtered queries
 * cover a date range, and ClearLog prunes using a day count.
 */
using QuasaRia.Core.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuasaRia.Core.Repository.Providers;

public interface IRepositoryLogProvider
{
    void ClearLog(int saveDays);
    Task Append(IEnumerable<LogEntryModel> logEntries);
    IReadOnlyCollection<LogEntryModel> GetAll(DateTime startDate, DateTime endDate, int numRecords);
    IReadOnlyCollection<LogEntryModel> Query(DateTime startDate, DateTime endDate, LogLevel logLevel, string message);
}
