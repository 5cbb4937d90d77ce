SELECT Date, Level, Logger, Message, Exception, Properties FROM RepositoryLog
WHERE Date >= @startDate AND Date <= @endDate AND Level = @logLevel AND (@message IS NULL OR Message LIKE '%' || @message || '%')
ORDER BY Date DESC;
