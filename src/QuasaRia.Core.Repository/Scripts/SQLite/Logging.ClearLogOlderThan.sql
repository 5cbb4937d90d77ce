DELETE FROM RepositoryLog WHERE Date < datetime('now', @days || ' days');
