DELETE FROM UserTracking WHERE UserId = @userId;
