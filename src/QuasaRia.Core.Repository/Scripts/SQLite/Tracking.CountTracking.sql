SELECT CAST(COUNT(*) AS TEXT) FROM UserTracking WHERE Key = @key;
