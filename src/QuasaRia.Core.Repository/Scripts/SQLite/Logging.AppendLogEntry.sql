INSERT INTO RepositoryLog (Date, Level, Logger, Message, Exception, Properties, MachineName, Username, BuildNumber, ReportId, Application)
VALUES (@logDate, @logLevel, @logger, @message, @exception, @properties, @machineName, @username, @buildNumber, @reportId, @application);
