INSERT OR REPLACE INTO UserTracking (UserId, Key, Value) VALUES (@userId, @key, @value);
