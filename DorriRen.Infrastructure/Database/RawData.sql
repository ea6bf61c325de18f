-- The table LogsRepository imports relay log lines into.
CREATE SCHEMA [IN];
GO
CREATE TABLE [IN].[_RawData] (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Type NVARCHAR(50) NOT NULL,
    Source NVARCHAR(255) NOT NULL,
    Data NVARCHAR(MAX) NOT NULL,
    CreatedOn DATETIME NOT NULL,
    Utc INT NULL
);
GO
