SELECT UserId, Key FROM UserTracking WHERE Value = 'App';
