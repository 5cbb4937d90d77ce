-- The whole repository schema. Objects and folders keep one row per version; the latest
-- version of an id is its current state.
CREATE TABLE IF NOT EXISTS RepositoryObject (
    Id TEXT NOT NULL,
    Name TEXT NOT NULL,
    FolderId TEXT,
    Type TEXT,
    Version INT NOT NULL DEFAULT 1,
    DateModified DATETIME,
    ModifiedBy TEXT,
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    DateDeleted DATETIME,
    DeletedBy TEXT,
    DateLastAccessed DATETIME,
    Comments TEXT,
    SerializedObject TEXT,
    CompressedSerializedObject BLOB,
    PRIMARY KEY (Id, Version)
);
CREATE INDEX IF NOT EXISTS IX_RepositoryObject_FolderId ON RepositoryObject (FolderId);
CREATE TABLE IF NOT EXISTS RepositoryFolder (
    Id TEXT NOT NULL,
    Name TEXT NOT NULL,
    ParentId TEXT,
    Type INT NOT NULL,
    Description TEXT,
    Version INT NOT NULL DEFAULT 1,
    DateModified DATETIME,
    ModifiedBy TEXT,
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    DateDeleted DATETIME,
    DeletedBy TEXT,
    PRIMARY KEY (Id, Version)
);
CREATE TABLE IF NOT EXISTS RepositoryObjectProperty (
    RepositoryObjectId TEXT NOT NULL,
    PropertyName TEXT NOT NULL,
    PropertyValue TEXT
);
CREATE INDEX IF NOT EXISTS IX_RepositoryObjectProperty_Id ON RepositoryObjectProperty (RepositoryObjectId);
CREATE TABLE IF NOT EXISTS RepositoryRelationship (
    Id TEXT NOT NULL PRIMARY KEY,
    PrimaryRepositoryObjectId TEXT NOT NULL,
    ForeignRepositoryObjectId TEXT NOT NULL,
    RelationshipType INT NOT NULL,
    Version INT NOT NULL DEFAULT 1,
    DateModified DATETIME,
    ModifiedBy TEXT,
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    DateDeleted DATETIME,
    DeletedBy TEXT,
    Comments TEXT
);
CREATE TABLE IF NOT EXISTS RepositoryPermission (
    Id TEXT NOT NULL PRIMARY KEY,
    RepositoryObjectId TEXT NOT NULL,
    UserGroupId TEXT NOT NULL,
    PermissionType INT NOT NULL,
    Version INT NOT NULL DEFAULT 1,
    DateModified DATETIME,
    ModifiedBy TEXT,
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    DateDeleted DATETIME,
    DeletedBy TEXT,
    Comments TEXT
);
CREATE TABLE IF NOT EXISTS RepositoryLog (
    Date DATETIME NOT NULL,
    Level TEXT,
    Logger TEXT,
    Message TEXT,
    Exception TEXT,
    Properties TEXT,
    MachineName TEXT,
    Username TEXT,
    BuildNumber TEXT,
    ReportId TEXT,
    Application TEXT
);
CREATE TABLE IF NOT EXISTS ScheduledWorkflowResult (
    Id TEXT NOT NULL PRIMARY KEY,
    ScheduledWorkflowId TEXT NOT NULL,
    DateScheduled DATETIME,
    DateFinished DATETIME,
    Status INT NOT NULL,
    SerializedWorkflow TEXT,
    SchedulerService TEXT,
    RunNow BOOLEAN NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS WorkflowTaskResult (
    Id TEXT NOT NULL PRIMARY KEY,
    ScheduledWorkflowResultId TEXT NOT NULL,
    TaskId TEXT,
    TaskDescription TEXT,
    DateStarted DATETIME,
    DateFinished DATETIME,
    Exception TEXT
);
CREATE TABLE IF NOT EXISTS UserTracking (
    UserId TEXT NOT NULL,
    Key TEXT NOT NULL,
    Value TEXT,
    PRIMARY KEY (UserId, Key)
);
