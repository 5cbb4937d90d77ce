DELETE FROM RepositoryLog;
