SELECT Date, Level, Logger, Message, Exception, Properties FROM RepositoryLog WHERE Date >= @startDate AND Date <= @endDate ORDER BY Date DESC LIMIT @NumRecords;
