-- PWA staging database, SQLite form of the SQL Server schema that the EF6 model (Model/PWAStaging.ssdl) maps.
-- Create a database file with:  sqlite3 PWAStaging.db < PWAStaging.sql
-- Dates are stored as ISO-8601 text (yyyy-MM-dd HH:mm:ss.fff), as System.Data.SQLite writes them.

CREATE TABLE [ActualsQueue] (
    [ActualsQueue_Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [AddedDt] datetime,
    [ProcessedDt] datetime,
    [ErrorMessage] nvarchar
);

CREATE TABLE [BackupDurationTasks] (
    [BackupDurationTasks_Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [TaskName] nvarchar,
    [DraftDuration] nvarchar
);

CREATE TABLE [CodePublishType] (
    [code] nvarchar PRIMARY KEY,
    [Description] nvarchar
);

CREATE TABLE [DurationUpdates] (
    [DurationUpdatesId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [AwaitingApproval] bit NOT NULL
);

CREATE TABLE [PublishQueue] (
    [PublishQueueId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [PublishTypeCode] nvarchar
);

CREATE TABLE [ReBaseLineUpdates] (
    [ReBaseLineUpdatesId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [RequiresScopingRebaseline] bit NOT NULL,
    [RequiresDesignRebaseline] bit NOT NULL,
    [RequiresFinalRebaseline] bit NOT NULL
);

CREATE TABLE [CodeBaseLineType] (
    [code] nvarchar PRIMARY KEY,
    [Description] nvarchar
);

CREATE TABLE [SetBaseLine] (
    [SetBaseLine_Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [ErrorMessage] nvarchar,
    [BaseLineTypeCode] nvarchar REFERENCES [CodeBaseLineType]([code]),
    [ProcessStatus] nvarchar,
    [Last_Update_Date] datetime
);

CREATE TABLE [debNotification] (
    [notification_id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [interface_system_nm] nvarchar,
    [processed_flag] int,
    [updated_dt] datetime
);

CREATE TABLE [PWAProcessTemplateUpdate] (
    [PWAProcessTemplateUpdateId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [CurrentEPT] nvarchar,
    [RequestedEPT] nvarchar,
    [InsertedDate] datetime,
    [ProcessedDate] datetime,
    [ErrorMessage] nvarchar,
    [ProcessStatus] nvarchar,
    [PoolRevisionId] int,
    [LastUpdateDate] datetime
);

CREATE TABLE [PoolPWAMigration] (
    [UPC] int PRIMARY KEY,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [MigrationStep] nvarchar,
    [Status] nvarchar,
    [Last_Update_Date] datetime,
    [ErrorMessage] nvarchar,
    [Phase] int,
    [ReadyToMigrate] int,
    [ValidationSuccess] int,
    [PostMigrationValidationMessage] nvarchar
);

CREATE TABLE [PWAScheduleRUMS] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [Activity_Code] nvarchar,
    [Actual_Begin_Date] datetime,
    [Actual_End_Date] datetime,
    [Created_Date] datetime NOT NULL,
    [Created_User] nvarchar,
    [Processed_Date] datetime,
    [ToBeProcessed] int,
    [PWAErrorMessage] nvarchar,
    [transaction_seq] decimal(18,0),
    [Comments] nvarchar
);

CREATE TABLE [PWAScheduleCEDAR] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] nvarchar,
    [Activity_Code] nvarchar,
    [Actual_Begin_Date] datetime,
    [Actual_End_Date] datetime,
    [Comments] nvarchar,
    [Created_Date] datetime NOT NULL,
    [Created_User] nvarchar,
    [Processed_Date] datetime,
    [ToBeProcessed] int,
    [PWAErrorMessage] nvarchar,
    [transaction_seq] decimal(18,0)
);

CREATE TABLE [PoolPWASyncQueue] (
    [UPC] int PRIMARY KEY,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [Processed] int,
    [Last_Update_Date] datetime,
    [ErrorMessage] nvarchar
);

CREATE TABLE [PWAProcessArchival] (
    [PWAProcessArchivalId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] int,
    [InsertedDate] datetime,
    [ProcessedDate] datetime,
    [ErrorMessage] nvarchar,
    [ProcessStatus] nvarchar,
    [PoolRevisionId] int,
    [LastUpdateDate] datetime
);

CREATE TABLE [POLMigrationQueue] (
    [UPC] int PRIMARY KEY,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [MigrationStatus] nvarchar,
    [Last_Update_Date] datetime,
    [ErrorMessage] nvarchar,
    [ReadyToMigrate] int,
    [ValidationSuccess] int
);

CREATE TABLE [POLPublishQueue] (
    [POLPublishQueueId] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UPC] int,
    [Inserted_Date] datetime,
    [Processed_Date] datetime,
    [PublishTypeCode] nvarchar,
    [RevisionID] int,
    [ErrorMessage] nvarchar,
    [ProcessStatus] nvarchar,
    [UserName] nvarchar
);
-- Baseline types that GetReBaseLineUpdates hands out for scoping, design and final rebaselines.
INSERT INTO [CodeBaseLineType] ([code], [Description]) VALUES ('SS', 'Scoping Baseline');
INSERT INTO [CodeBaseLineType] ([code], [Description]) VALUES ('DA', 'Design Approval Baseline');
INSERT INTO [CodeBaseLineType] ([code], [Description]) VALUES ('FP', 'Final Plans Baseline');

-- pwa.spSetPublishQueueRecord @upc, @publishTypecode: one PublishQueue row per UPC and publish type.
-- An existing row is queued again (Inserted_Date now, Processed_Date cleared), otherwise a row is added.
-- SQLite has no stored procedures: the procedure is run by an INSERT of its parameters into this view.
CREATE VIEW [spSetPublishQueueRecord] AS SELECT NULL AS [upc], NULL AS [publishTypecode] WHERE 0;

CREATE TRIGGER [spSetPublishQueueRecord_Run] INSTEAD OF INSERT ON [spSetPublishQueueRecord]
BEGIN
    UPDATE [PublishQueue] SET [Inserted_Date] = strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'), [Processed_Date] = NULL
        WHERE [UPC] = NEW.[upc] AND [PublishTypeCode] = NEW.[publishTypecode];
    INSERT INTO [PublishQueue] ([UPC], [Inserted_Date], [PublishTypeCode])
        SELECT NEW.[upc], strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'), NEW.[publishTypecode]
        WHERE NOT EXISTS (SELECT 1 FROM [PublishQueue] WHERE [UPC] = NEW.[upc] AND [PublishTypeCode] = NEW.[publishTypecode]);
END;
