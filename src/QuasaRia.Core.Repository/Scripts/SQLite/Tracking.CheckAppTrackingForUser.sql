SELECT Key FROM UserTracking WHERE UserId = @userId AND Value = 'App';
