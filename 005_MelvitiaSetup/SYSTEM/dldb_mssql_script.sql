-- Melvitia database structure for SQL Server. The setup wizard runs it in the new database, splitting
-- it on the lines that read "go" and sending each part as one batch.

CREATE ROLE [dldb_reader]
CREATE ROLE [dldb_writer]
go

CREATE SCHEMA [dldb_writer] AUTHORIZATION [dbo]
go

CREATE TABLE [dbo].[keyVersion] (
  [major] int NOT NULL,
  [minor] int NOT NULL,
  [version_order] int NOT NULL PRIMARY KEY
)
CREATE TABLE [dbo].[keyDbIdentification] (
  [db_guid] uniqueidentifier NOT NULL PRIMARY KEY
)
INSERT INTO [dbo].[keyVersion] ([major], [minor], [version_order]) VALUES (13, 0, 1)
go

-- @all_exists: every object of this script exists; @keys_ok: the key tables hold a version and at most
-- one identification row; @version_check_result: -1, 0 or 1 as the given version is older than, equal
-- to or newer than the database's newest version.
CREATE PROCEDURE [dbo].[procVerifyAllObjects]
  @version_major int,
  @version_minor int,
  @all_exists bit OUTPUT,
  @keys_ok bit OUTPUT,
  @version_check_result int OUTPUT
WITH EXECUTE AS OWNER
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @major int, @minor int
  SET @keys_ok = 0
  SET @version_check_result = 0
  SET @all_exists = CASE WHEN
    OBJECT_ID(N'dbo.keyVersion') IS NOT NULL AND
    OBJECT_ID(N'dbo.keyDbIdentification') IS NOT NULL
    THEN 1 ELSE 0 END
  IF @all_exists = 0 RETURN 1
  SELECT TOP (1) @major = [major], @minor = [minor] FROM [dbo].[keyVersion] ORDER BY [version_order] DESC
  IF @major IS NULL RETURN 0
  IF (SELECT COUNT(*) FROM [dbo].[keyDbIdentification]) <= 1 SET @keys_ok = 1
  SET @version_check_result = CASE
    WHEN @version_major < @major OR (@version_major = @major AND @version_minor < @minor) THEN -1
    WHEN @version_major = @major AND @version_minor = @minor THEN 0
    ELSE 1 END
  RETURN 0
END
go

GRANT EXECUTE ON [dbo].[procVerifyAllObjects] TO [dldb_reader]
GRANT SELECT ON [dbo].[keyVersion] TO [dldb_reader]
GRANT EXECUTE ON SCHEMA::[dldb_writer] TO [dldb_writer]
go
