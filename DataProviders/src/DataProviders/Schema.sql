-- VisioTask database (pdm.s3db). DbConnectionBuilder runs this script once, when the file does
-- not exist yet. It holds every table and column that the SQL of the data layer (DataProviders)
-- and of the program (VisioTask) reads or writes. Dates are stored as text, as the code writes them.
-- The *FTS tables are full-text tables; each row shares its rowid with the row of its data table
-- (MailFTS.rowid = MailData.rowid, FileInfoFTS.rowid = FileInfoData.rowid).

CREATE TABLE Settings (
    id INTEGER PRIMARY KEY,
    name TEXT NOT NULL,
    value TEXT
);

CREATE TABLE MainWindowSettings (
    name TEXT PRIMARY KEY,
    value TEXT
);

CREATE TABLE TimeTableSettings (
    name TEXT PRIMARY KEY,
    value TEXT
);

CREATE TABLE TaskCategories (
    id INTEGER PRIMARY KEY,
    name TEXT NOT NULL
);

CREATE TABLE UserSettings (
    id INTEGER PRIMARY KEY,
    userGuid TEXT,
    showCancelAreaFormMessage INTEGER,
    mailListTooltipsEnabled INTEGER,
    openAttachmentFromTaskFolder INTEGER,
    saveAttachmentBeforeOpening INTEGER,
    doNotRemindAttachmentNotSorted INTEGER,
    attachmentListHeight INTEGER,
    deleteAreaRequestEnabled INTEGER,
    applicationTooltipsEnabled INTEGER,
    showAreaFromAreaSliderMessage INTEGER
);

CREATE TABLE MailManagerSettings (
    id INTEGER PRIMARY KEY,
    userGuid TEXT,
    lastReceivedTime TEXT
);

CREATE TABLE AreaFormSettings (
    settingsId INTEGER PRIMARY KEY,
    areaGuid TEXT,
    width INTEGER,
    height INTEGER,
    eventVisible INTEGER,
    openDateVisible INTEGER,
    selectedSubtaskGuid TEXT,
    subtaskVisible INTEGER,
    sortColumn INTEGER,
    sortDirection INTEGER,
    idColumnWidth INTEGER,
    eventColumnWidth INTEGER,
    dateOpenColumnWidth INTEGER,
    taskColumnWidth INTEGER,
    whoColumnWidth INTEGER,
    dueDateColumnWidth INTEGER,
    statusColumnWidth INTEGER,
    commentColumnWidth INTEGER
);

CREATE TABLE Accountable (
    accountableID INTEGER PRIMARY KEY,
    accountableGuid TEXT,
    accountable TEXT,
    isDeleted INTEGER DEFAULT 0
);

CREATE TABLE StrategicObjective (
    strategicId INTEGER PRIMARY KEY,
    strategicGuid TEXT,
    strategic TEXT,
    isDeleted INTEGER DEFAULT 0
);

CREATE TABLE AreaInfoData (
    areaId INTEGER PRIMARY KEY,
    areaGuid TEXT,
    accountableId INTEGER,
    strategicId INTEGER,
    [when] TEXT,
    priority INTEGER,
    importance INTEGER,
    urgency INTEGER,
    difficulty INTEGER,
    riskLate INTEGER,
    status NUMERIC,
    mailSortStatus INTEGER,
    inRecycle INTEGER DEFAULT 0,
    newSubtaskOrder INTEGER,
    createDate TEXT,
    newMessageCount INTEGER,
    scheduledDate TEXT,
    completedDate TEXT,
    categoryId INTEGER DEFAULT 1
);

CREATE VIRTUAL TABLE AreaInfoFTS USING fts4 (areaId, task);

CREATE TABLE TaskExpectation (
    expectationId INTEGER PRIMARY KEY,
    expectationGuid TEXT,
    areaId INTEGER,
    expectation TEXT
);

CREATE TABLE SubtaskData (
    subtaskId INTEGER PRIMARY KEY,
    subtaskGuid TEXT,
    areaId INTEGER,
    eventSource TEXT,
    dateOpen TEXT,
    who TEXT,
    [when] TEXT,
    status TEXT,
    [order] TEXT,
    inRecycle INTEGER DEFAULT 0,
    scheduledDate TEXT,
    completedDate TEXT,
    categoryId INTEGER DEFAULT 1,
    timeTablePriority INTEGER DEFAULT 0
);

CREATE VIRTUAL TABLE SubtaskFTS USING fts4 (subtaskId, taskText, comment);

CREATE TABLE MailGroupData (
    groupId INTEGER PRIMARY KEY,
    mailGroupGuid TEXT,
    areaGuid TEXT,
    subject TEXT,
    isExpanded INTEGER DEFAULT 0,
    inRecycle INTEGER DEFAULT 0
);

CREATE TABLE MailData (
    mailId INTEGER PRIMARY KEY,
    mailGuid TEXT,
    entryId TEXT,
    areaGuid TEXT,
    groupGuid TEXT,
    receivedTime TEXT,
    priority INTEGER,
    urgency INTEGER,
    unread INTEGER DEFAULT 0,
    parsedSubject TEXT,
    mailItemType INTEGER DEFAULT 0,
    mailStatus INTEGER DEFAULT 0,
    mailTrackingStatus INTEGER DEFAULT 0,
    inRecycle INTEGER DEFAULT 0,
    isIncoming INTEGER
);

CREATE VIRTUAL TABLE MailFTS USING fts4 (mailId, subject, body, senderName, receivedByName, cc, bcc, senderAddress, recipients, attachments);

CREATE TABLE MailRecipientAddress (
    mailId INTEGER,
    recipientAddress TEXT
);

CREATE TABLE MailTrackingTask (
    id INTEGER PRIMARY KEY,
    trackingMailId INTEGER,
    startDate TEXT,
    endDate TEXT,
    childMailId INTEGER,
    correspondentAddress TEXT
);

CREATE TABLE FileInfoData (
    fileInfoId INTEGER PRIMARY KEY,
    fileInfoGuid TEXT,
    createDate TEXT,
    lastOpenDate TEXT,
    entryId TEXT,
    inRecycle INTEGER DEFAULT 0
);

CREATE VIRTUAL TABLE FileInfoFTS USING fts4 (fileInfoId, fileName, filePath);

CREATE TABLE FileLinkData (
    fileLinkId INTEGER PRIMARY KEY,
    fileLinkGuid TEXT,
    areaGuid TEXT,
    fileInfoGuid TEXT,
    inRecycle INTEGER DEFAULT 0
);

CREATE TABLE RecycleData (
    id INTEGER PRIMARY KEY,
    objectId TEXT,
    objectType INTEGER,
    objectName TEXT,
    objectSize INTEGER,
    objectParentId TEXT,
    objectParentType INTEGER,
    deleteDate TEXT,
    deleteSessionId TEXT
);

CREATE INDEX IX_MailData_groupGuid ON MailData (groupGuid);
CREATE INDEX IX_MailData_areaGuid ON MailData (areaGuid);
CREATE INDEX IX_MailData_mailGuid ON MailData (mailGuid);
CREATE INDEX IX_MailTrackingTask_trackingMailId ON MailTrackingTask (trackingMailId);
CREATE INDEX IX_MailGroupData_mailGroupGuid ON MailGroupData (mailGroupGuid);

-- Time-table priority of a task per category (AreaInfoSQLiteCoder, VisioTask).
CREATE TABLE AreaCategoryPriority (
    areaId INTEGER,
    categoryId INTEGER,
    priority INTEGER
);

-- Layout of the mail list window of a task (MailListFormSettingsSQLiteCoder, VisioTask).
CREATE TABLE MailListFormSettings (
    settingsId INTEGER PRIMARY KEY,
    areaGuid TEXT,
    [left] INTEGER,
    [top] INTEGER,
    width INTEGER,
    height INTEGER,
    formMaximized INTEGER,
    previewExpanded INTEGER,
    previewWidth INTEGER,
    mailListWidth INTEGER,
    showOnlyUnread INTEGER,
    sortAscending INTEGER,
    sortField INTEGER,
    selectedItemGuid TEXT,
    trackingStatus INTEGER,
    mailAttachedFilesHeight INTEGER
);

-- Rows the code reads or updates without creating them.
INSERT INTO Settings (name, value) VALUES ('BaseVersion', '1');
INSERT INTO TaskCategories (id, name) VALUES (1, 'Unsorted');
INSERT INTO MainWindowSettings (name, value) VALUES ('height', '768');
INSERT INTO MainWindowSettings (name, value) VALUES ('width', '1024');
INSERT INTO MainWindowSettings (name, value) VALUES ('isFullScreen', 'False');
INSERT INTO TimeTableSettings (name, value) VALUES ('height', '700');
INSERT INTO TimeTableSettings (name, value) VALUES ('width', '900');
INSERT INTO TimeTableSettings (name, value) VALUES ('openCategoryId', '');
INSERT INTO TimeTableSettings (name, value) VALUES ('activeFiltersId', '');
