SELECT Value FROM UserTracking WHERE UserId = @userId AND Key = @key;
