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

-- Lookup tables; their ids are those of SourceTypeEnum, GenericDataTypeEnum and DataOriginEnum.
CREATE TABLE [dbo].[sourceType] (
  [id_source_type] int NOT NULL PRIMARY KEY,
  [name] varchar(50) NOT NULL
)
CREATE TABLE [dbo].[genericDataType] (
  [id_generic_data_type] tinyint NOT NULL PRIMARY KEY,
  [name] varchar(50) NOT NULL
)
CREATE TABLE [dbo].[dataOrigin] (
  [id_data_origin] tinyint NOT NULL PRIMARY KEY,
  [name] varchar(50) NOT NULL
)
INSERT INTO [dbo].[sourceType] ([id_source_type], [name]) VALUES (1, 'online'), (2, 'download')
INSERT INTO [dbo].[genericDataType] ([id_generic_data_type], [name]) VALUES (1, 'analog'), (2, 'binary')
INSERT INTO [dbo].[dataOrigin] ([id_data_origin], [name]) VALUES (1, 'online'), (2, 'download')
go

CREATE TABLE [dbo].[source] (
  [id_source] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [id_source_type] int NOT NULL REFERENCES [dbo].[sourceType] ([id_source_type]),
  [name] varchar(100) NULL,
  [description] varchar(255) NULL,
  [start_time] datetime NULL,
  [end_time] datetime NULL
)
-- A multilogger by its serial number; the last four columns hold its latest online state.
CREATE TABLE [dbo].[mul] (
  [serial_number] int NOT NULL PRIMARY KEY,
  [name] varchar(100) NULL,
  [code] int NULL,
  [id_source] int NULL,
  [online] bit NULL,
  [sample_rate_in_sec] int NULL,
  [last_sample_from_ip] varchar(50) NULL,
  [last_sample_date] datetime NULL,
  [alarms_1] binary(4) NULL,
  [alarms_2] binary(4) NULL,
  [flags] binary(4) NULL
)
CREATE TABLE [dbo].[dataType] (
  [id_data_type] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [id_generic_data_type] tinyint NOT NULL REFERENCES [dbo].[genericDataType] ([id_generic_data_type]),
  [quantity_name] varchar(50) NULL,
  [data_unit] varchar(20) NULL,
  [decimal_places] tinyint NULL,
  [is_average_value] bit NULL,
  [bin_desc_0] varchar(50) NULL,
  [bin_desc_1] varchar(50) NULL
)
-- A virtual channel: one physical channel of a logger with one data type.
CREATE TABLE [dbo].[mulChannel] (
  [id_virtual_channel] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [serial_number] int NOT NULL REFERENCES [dbo].[mul] ([serial_number]),
  [phys_chan_number] int NOT NULL,
  [id_data_type] int NOT NULL REFERENCES [dbo].[dataType] ([id_data_type]),
  [description] varchar(255) NULL,
  [id_data_origin] tinyint NOT NULL REFERENCES [dbo].[dataOrigin] ([id_data_origin]),
  [id_source] int NULL
)
go

-- Analog values are stored state-encoded as Cdb.FloatAndStateToDBDouble makes them.
CREATE TABLE [dbo].[mulDataAnalog] (
  [id_virtual_channel] int NOT NULL REFERENCES [dbo].[mulChannel] ([id_virtual_channel]),
  [date_time] datetime NOT NULL,
  [id_source] int NULL,
  [value] float NULL,
  [value_min] float NULL,
  [value_max] float NULL,
  [interrupt] bit NULL,
  [alarm_1] bit NULL,
  [alarm_2] bit NULL,
  PRIMARY KEY ([id_virtual_channel], [date_time])
)
CREATE TABLE [dbo].[mulDataBinary] (
  [id_virtual_channel] int NOT NULL REFERENCES [dbo].[mulChannel] ([id_virtual_channel]),
  [date_time] datetime NOT NULL,
  [id_source] int NULL,
  [state] bit NULL,
  [interrupt] bit NULL,
  [alarm_1] bit NULL,
  [alarm_2] bit NULL,
  PRIMARY KEY ([id_virtual_channel], [date_time])
)
CREATE TABLE [dbo].[mulAlarm] (
  [id_virtual_channel] int NOT NULL REFERENCES [dbo].[mulChannel] ([id_virtual_channel]),
  [date_time] datetime NOT NULL,
  [id_source] int NULL,
  [interrupt] bit NULL,
  [alarms_1] binary(4) NULL,
  [alarms_2] binary(4) NULL,
  [flags] binary(4) NULL,
  [action] tinyint NULL,
  PRIMARY KEY ([id_virtual_channel], [date_time])
)
-- Channel values staged by procInsertOnlineMulDataToTmp, per connection (spid), until procInsertDataLinkMul.
CREATE TABLE [dbo].[onlineMulDataTmp] (
  [spid] int NOT NULL,
  [phys_chan_number] int NOT NULL,
  [id_generic_data_type] tinyint NOT NULL,
  [description] varchar(255) NULL,
  [quantity_name] varchar(50) NULL,
  [data_unit] varchar(20) NULL,
  [decimal_places] tinyint NULL,
  [bin_desc_0] varchar(50) NULL,
  [bin_desc_1] varchar(50) NULL,
  [value] float NULL,
  [value_min] float NULL,
  [value_max] float NULL,
  [state] bit NULL,
  [alarm_1] bit NULL,
  [alarm_2] bit NULL
)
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
    OBJECT_ID(N'dbo.keyDbIdentification') IS NOT NULL AND
    OBJECT_ID(N'dbo.sourceType') IS NOT NULL AND
    OBJECT_ID(N'dbo.genericDataType') IS NOT NULL AND
    OBJECT_ID(N'dbo.dataOrigin') IS NOT NULL AND
    OBJECT_ID(N'dbo.source') IS NOT NULL AND
    OBJECT_ID(N'dbo.mul') IS NOT NULL AND
    OBJECT_ID(N'dbo.dataType') IS NOT NULL AND
    OBJECT_ID(N'dbo.mulChannel') IS NOT NULL AND
    OBJECT_ID(N'dbo.mulDataAnalog') IS NOT NULL AND
    OBJECT_ID(N'dbo.mulDataBinary') IS NOT NULL AND
    OBJECT_ID(N'dbo.mulAlarm') IS NOT NULL AND
    OBJECT_ID(N'dbo.onlineMulDataTmp') IS NOT NULL AND
    OBJECT_ID(N'dbo.fnBinaryToFloat') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertSource') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMul') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulChannel') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulDataAnalog') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulDataBinary') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulAlarm') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulDataAnalogBatch') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulDataBinaryBatch') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertMulAlarmBatch') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertOnlineMulDataToTmp') IS NOT NULL AND
    OBJECT_ID(N'dldb_writer.procInsertDataLinkMul') IS NOT NULL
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

-- The dldb_writer procedures return 0 on success and another number for a row they refuse.

-- A new source; its id in @id_source (0 for an unknown source type).
CREATE PROCEDURE [dldb_writer].[procInsertSource]
  @id_source_type int,
  @name varchar(100),
  @description varchar(255),
  @start_time datetime,
  @end_time datetime,
  @id_source int OUTPUT
AS
BEGIN
  SET NOCOUNT ON
  SET @id_source = 0
  IF NOT EXISTS (SELECT * FROM [dbo].[sourceType] WHERE [id_source_type] = @id_source_type) RETURN 1
  INSERT INTO [dbo].[source] ([id_source_type], [name], [description], [start_time], [end_time])
  VALUES (@id_source_type, @name, @description, @start_time, @end_time)
  SET @id_source = SCOPE_IDENTITY()
  RETURN 0
END
go

-- Adds the multilogger, or updates the one with this serial number.
CREATE PROCEDURE [dldb_writer].[procInsertMul]
  @serial_number int,
  @name varchar(100),
  @code int,
  @id_source int,
  @online bit,
  @sample_rate_in_sec int,
  @last_sample_from_ip varchar(50)
AS
BEGIN
  SET NOCOUNT ON
  IF @serial_number IS NULL RETURN 1
  IF EXISTS (SELECT * FROM [dbo].[mul] WHERE [serial_number] = @serial_number)
    UPDATE [dbo].[mul] SET [name] = @name, [code] = @code, [id_source] = @id_source, [online] = @online,
      [sample_rate_in_sec] = @sample_rate_in_sec, [last_sample_from_ip] = @last_sample_from_ip
    WHERE [serial_number] = @serial_number
  ELSE
    INSERT INTO [dbo].[mul] ([serial_number], [name], [code], [id_source], [online], [sample_rate_in_sec], [last_sample_from_ip])
    VALUES (@serial_number, @name, @code, @id_source, @online, @sample_rate_in_sec, @last_sample_from_ip)
  RETURN 0
END
go

-- Finds or creates the data type, then the virtual channel of the logger's physical channel with that
-- data type; the same inputs give the same ids.
CREATE PROCEDURE [dldb_writer].[procInsertMulChannel]
  @serial_number int,
  @phys_chan_number int,
  @id_generic_data_type tinyint,
  @description varchar(255),
  @quantity_name varchar(50),
  @data_unit varchar(20),
  @decimal_places tinyint,
  @is_average_value bit,
  @bin_desc_0 varchar(50),
  @bin_desc_1 varchar(50),
  @id_data_origin tinyint,
  @id_source int,
  @id_virtual_channel int OUTPUT,
  @id_data_type int OUTPUT
AS
BEGIN
  SET NOCOUNT ON
  SET @id_virtual_channel = 0
  SET @id_data_type = 0
  IF @phys_chan_number IS NULL OR NOT EXISTS (SELECT * FROM [dbo].[mul] WHERE [serial_number] = @serial_number) RETURN 1
  IF NOT EXISTS (SELECT * FROM [dbo].[genericDataType] WHERE [id_generic_data_type] = @id_generic_data_type) RETURN 2
  IF NOT EXISTS (SELECT * FROM [dbo].[dataOrigin] WHERE [id_data_origin] = @id_data_origin) RETURN 3
  SELECT @id_data_type = [id_data_type] FROM [dbo].[dataType]
  WHERE EXISTS (SELECT [id_generic_data_type], [quantity_name], [data_unit], [decimal_places], [is_average_value], [bin_desc_0], [bin_desc_1]
    INTERSECT SELECT @id_generic_data_type, @quantity_name, @data_unit, @decimal_places, @is_average_value, @bin_desc_0, @bin_desc_1)
  IF @id_data_type = 0
  BEGIN
    INSERT INTO [dbo].[dataType] ([id_generic_data_type], [quantity_name], [data_unit], [decimal_places], [is_average_value], [bin_desc_0], [bin_desc_1])
    VALUES (@id_generic_data_type, @quantity_name, @data_unit, @decimal_places, @is_average_value, @bin_desc_0, @bin_desc_1)
    SET @id_data_type = SCOPE_IDENTITY()
  END
  SELECT @id_virtual_channel = [id_virtual_channel] FROM [dbo].[mulChannel]
  WHERE [serial_number] = @serial_number AND [phys_chan_number] = @phys_chan_number AND [id_data_type] = @id_data_type
  IF @id_virtual_channel = 0
  BEGIN
    INSERT INTO [dbo].[mulChannel] ([serial_number], [phys_chan_number], [id_data_type], [description], [id_data_origin], [id_source])
    VALUES (@serial_number, @phys_chan_number, @id_data_type, @description, @id_data_origin, @id_source)
    SET @id_virtual_channel = SCOPE_IDENTITY()
  END
  RETURN 0
END
go

-- One sample of a virtual channel: 1 for an unknown channel, 2 for a sample already stored.
CREATE PROCEDURE [dldb_writer].[procInsertMulDataAnalog]
  @id_virtual_channel int,
  @date_time datetime,
  @id_source int,
  @value float,
  @value_min float,
  @value_max float,
  @interrupt bit,
  @alarm_1 bit,
  @alarm_2 bit
AS
BEGIN
  SET NOCOUNT ON
  IF @date_time IS NULL OR NOT EXISTS (SELECT * FROM [dbo].[mulChannel] WHERE [id_virtual_channel] = @id_virtual_channel) RETURN 1
  IF EXISTS (SELECT * FROM [dbo].[mulDataAnalog] WHERE [id_virtual_channel] = @id_virtual_channel AND [date_time] = @date_time) RETURN 2
  INSERT INTO [dbo].[mulDataAnalog] ([id_virtual_channel], [date_time], [id_source], [value], [value_min], [value_max], [interrupt], [alarm_1], [alarm_2])
  VALUES (@id_virtual_channel, @date_time, @id_source, @value, @value_min, @value_max, @interrupt, @alarm_1, @alarm_2)
  RETURN 0
END
go

CREATE PROCEDURE [dldb_writer].[procInsertMulDataBinary]
  @id_virtual_channel int,
  @date_time datetime,
  @id_source int,
  @state bit,
  @interrupt bit,
  @alarm_1 bit,
  @alarm_2 bit
AS
BEGIN
  SET NOCOUNT ON
  IF @date_time IS NULL OR NOT EXISTS (SELECT * FROM [dbo].[mulChannel] WHERE [id_virtual_channel] = @id_virtual_channel) RETURN 1
  IF EXISTS (SELECT * FROM [dbo].[mulDataBinary] WHERE [id_virtual_channel] = @id_virtual_channel AND [date_time] = @date_time) RETURN 2
  INSERT INTO [dbo].[mulDataBinary] ([id_virtual_channel], [date_time], [id_source], [state], [interrupt], [alarm_1], [alarm_2])
  VALUES (@id_virtual_channel, @date_time, @id_source, @state, @interrupt, @alarm_1, @alarm_2)
  RETURN 0
END
go

CREATE PROCEDURE [dldb_writer].[procInsertMulAlarm]
  @id_virtual_channel int,
  @date_time datetime,
  @id_source int,
  @interrupt bit,
  @alarms_1 binary(4),
  @alarms_2 binary(4),
  @flags binary(4),
  @_action tinyint
AS
BEGIN
  SET NOCOUNT ON
  IF @date_time IS NULL OR NOT EXISTS (SELECT * FROM [dbo].[mulChannel] WHERE [id_virtual_channel] = @id_virtual_channel) RETURN 1
  IF EXISTS (SELECT * FROM [dbo].[mulAlarm] WHERE [id_virtual_channel] = @id_virtual_channel AND [date_time] = @date_time) RETURN 2
  INSERT INTO [dbo].[mulAlarm] ([id_virtual_channel], [date_time], [id_source], [interrupt], [alarms_1], [alarms_2], [flags], [action])
  VALUES (@id_virtual_channel, @date_time, @id_source, @interrupt, @alarms_1, @alarms_2, @flags, @_action)
  RETURN 0
END
go

-- A float from its 8-byte IEEE 754 form (SQL Server casts float to binary, but not back).
CREATE FUNCTION [dbo].[fnBinaryToFloat] (@b binary(8))
RETURNS float
AS
BEGIN
  DECLARE @bits bigint, @exponent int, @mantissa bigint
  SET @bits = CAST(@b AS bigint)
  SET @exponent = (@bits & CAST(9218868437227405312 AS bigint)) / CAST(4503599627370496 AS bigint)
  SET @mantissa = @bits & CAST(4503599627370495 AS bigint)
  IF @exponent = 0 AND @mantissa = 0 RETURN 0E0
  RETURN CASE WHEN @bits < 0 THEN -1E0 ELSE 1E0 END
    * (CASE WHEN @exponent = 0 THEN 0E0 ELSE 1E0 END + CAST(@mantissa AS float) / 4503599627370496E0)
    * POWER(2E0, CASE WHEN @exponent = 0 THEN -1022 ELSE @exponent - 1023 END)
END
go

-- The batch procedures: @enc_data holds @rows_cnt fixed-size records, each the arguments of the
-- single-row procedure without @id_source, in order, each in SQL Server's own binary form of its type
-- (what CAST(... AS binary(n)) gives: int 4 bytes, datetime 8, float 8, bit 1, tinyint 1, binary(4) 4).
-- Each returns one row (inserted, ignored), ignored being the records the single-row procedure refused.
CREATE PROCEDURE [dldb_writer].[procInsertMulDataAnalogBatch]
  @id_source int,
  @rows_cnt int,
  @enc_data varbinary(max)
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @i int, @rec varbinary(39), @rc int, @inserted int, @ignored int
  DECLARE @id_virtual_channel int, @date_time datetime, @value float, @value_min float, @value_max float,
    @interrupt bit, @alarm_1 bit, @alarm_2 bit
  IF @rows_cnt IS NULL OR ISNULL(DATALENGTH(@enc_data), 0) <> @rows_cnt * 39 RETURN 1
  SELECT @i = 0, @inserted = 0, @ignored = 0
  WHILE @i < @rows_cnt
  BEGIN
    SET @rec = SUBSTRING(@enc_data, @i * 39 + 1, 39)
    SELECT @id_virtual_channel = CAST(SUBSTRING(@rec, 1, 4) AS int),
      @date_time = CAST(SUBSTRING(@rec, 5, 8) AS datetime),
      @value = [dbo].[fnBinaryToFloat](SUBSTRING(@rec, 13, 8)),
      @value_min = [dbo].[fnBinaryToFloat](SUBSTRING(@rec, 21, 8)),
      @value_max = [dbo].[fnBinaryToFloat](SUBSTRING(@rec, 29, 8)),
      @interrupt = CAST(SUBSTRING(@rec, 37, 1) AS tinyint),
      @alarm_1 = CAST(SUBSTRING(@rec, 38, 1) AS tinyint),
      @alarm_2 = CAST(SUBSTRING(@rec, 39, 1) AS tinyint)
    EXECUTE @rc = [dldb_writer].[procInsertMulDataAnalog] @id_virtual_channel, @date_time, @id_source,
      @value, @value_min, @value_max, @interrupt, @alarm_1, @alarm_2
    IF @rc = 0 SET @inserted = @inserted + 1 ELSE SET @ignored = @ignored + 1
    SET @i = @i + 1
  END
  SELECT @inserted AS inserted, @ignored AS ignored
  RETURN 0
END
go

CREATE PROCEDURE [dldb_writer].[procInsertMulDataBinaryBatch]
  @id_source int,
  @rows_cnt int,
  @enc_data varbinary(max)
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @i int, @rec varbinary(16), @rc int, @inserted int, @ignored int
  DECLARE @id_virtual_channel int, @date_time datetime, @state bit, @interrupt bit, @alarm_1 bit, @alarm_2 bit
  IF @rows_cnt IS NULL OR ISNULL(DATALENGTH(@enc_data), 0) <> @rows_cnt * 16 RETURN 1
  SELECT @i = 0, @inserted = 0, @ignored = 0
  WHILE @i < @rows_cnt
  BEGIN
    SET @rec = SUBSTRING(@enc_data, @i * 16 + 1, 16)
    SELECT @id_virtual_channel = CAST(SUBSTRING(@rec, 1, 4) AS int),
      @date_time = CAST(SUBSTRING(@rec, 5, 8) AS datetime),
      @state = CAST(SUBSTRING(@rec, 13, 1) AS tinyint),
      @interrupt = CAST(SUBSTRING(@rec, 14, 1) AS tinyint),
      @alarm_1 = CAST(SUBSTRING(@rec, 15, 1) AS tinyint),
      @alarm_2 = CAST(SUBSTRING(@rec, 16, 1) AS tinyint)
    EXECUTE @rc = [dldb_writer].[procInsertMulDataBinary] @id_virtual_channel, @date_time, @id_source,
      @state, @interrupt, @alarm_1, @alarm_2
    IF @rc = 0 SET @inserted = @inserted + 1 ELSE SET @ignored = @ignored + 1
    SET @i = @i + 1
  END
  SELECT @inserted AS inserted, @ignored AS ignored
  RETURN 0
END
go

CREATE PROCEDURE [dldb_writer].[procInsertMulAlarmBatch]
  @id_source int,
  @rows_cnt int,
  @enc_data varbinary(max)
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @i int, @rec varbinary(26), @rc int, @inserted int, @ignored int
  DECLARE @id_virtual_channel int, @date_time datetime, @interrupt bit, @alarms_1 binary(4), @alarms_2 binary(4),
    @flags binary(4), @action tinyint
  IF @rows_cnt IS NULL OR ISNULL(DATALENGTH(@enc_data), 0) <> @rows_cnt * 26 RETURN 1
  SELECT @i = 0, @inserted = 0, @ignored = 0
  WHILE @i < @rows_cnt
  BEGIN
    SET @rec = SUBSTRING(@enc_data, @i * 26 + 1, 26)
    SELECT @id_virtual_channel = CAST(SUBSTRING(@rec, 1, 4) AS int),
      @date_time = CAST(SUBSTRING(@rec, 5, 8) AS datetime),
      @interrupt = CAST(SUBSTRING(@rec, 13, 1) AS tinyint),
      @alarms_1 = SUBSTRING(@rec, 14, 4),
      @alarms_2 = SUBSTRING(@rec, 18, 4),
      @flags = SUBSTRING(@rec, 22, 4),
      @action = CAST(SUBSTRING(@rec, 26, 1) AS tinyint)
    EXECUTE @rc = [dldb_writer].[procInsertMulAlarm] @id_virtual_channel, @date_time, @id_source,
      @interrupt, @alarms_1, @alarms_2, @flags, @action
    IF @rc = 0 SET @inserted = @inserted + 1 ELSE SET @ignored = @ignored + 1
    SET @i = @i + 1
  END
  SELECT @inserted AS inserted, @ignored AS ignored
  RETURN 0
END
go

-- Stages one channel's current value for this connection; @new_sample starts a new set.
CREATE PROCEDURE [dldb_writer].[procInsertOnlineMulDataToTmp]
  @new_sample bit,
  @phys_chan_number int,
  @id_generic_data_type tinyint,
  @description varchar(255),
  @quantity_name varchar(50),
  @data_unit varchar(20),
  @decimal_places tinyint,
  @bin_desc_0 varchar(50),
  @bin_desc_1 varchar(50),
  @value float,
  @value_min float,
  @value_max float,
  @state bit,
  @alarm_1 bit,
  @alarm_2 bit
AS
BEGIN
  SET NOCOUNT ON
  IF @new_sample = 1 DELETE FROM [dbo].[onlineMulDataTmp] WHERE [spid] = @@SPID
  INSERT INTO [dbo].[onlineMulDataTmp] ([spid], [phys_chan_number], [id_generic_data_type], [description], [quantity_name],
    [data_unit], [decimal_places], [bin_desc_0], [bin_desc_1], [value], [value_min], [value_max], [state], [alarm_1], [alarm_2])
  VALUES (@@SPID, @phys_chan_number, @id_generic_data_type, @description, @quantity_name,
    @data_unit, @decimal_places, @bin_desc_0, @bin_desc_1, @value, @value_min, @value_max, @state, @alarm_1, @alarm_2)
  RETURN 0
END
go

-- Stores this connection's staged set for the logger: its online source (found by name, else new), the
-- logger with its latest state, each channel and its sample at @sample_date; then clears the set.
CREATE PROCEDURE [dldb_writer].[procInsertDataLinkMul]
  @src_name varchar(100),
  @date_time_soap datetime,
  @sample_date datetime,
  @serial_number int,
  @name varchar(100),
  @code int,
  @alarms_1 binary(4),
  @alarms_2 binary(4),
  @flags binary(4),
  @interval int,
  @last_sample_from_ip varchar(50)
AS
BEGIN
  SET NOCOUNT ON
  DECLARE @rc int, @id_source int, @id_virtual_channel int, @id_data_type int
  DECLARE @phys_chan_number int, @id_generic_data_type tinyint, @description varchar(255), @quantity_name varchar(50),
    @data_unit varchar(20), @decimal_places tinyint, @bin_desc_0 varchar(50), @bin_desc_1 varchar(50),
    @value float, @value_min float, @value_max float, @state bit, @alarm_1 bit, @alarm_2 bit
  SELECT @id_source = [id_source] FROM [dbo].[source] WHERE [id_source_type] = 1 AND [name] = @src_name
  IF @id_source IS NULL
    EXECUTE @rc = [dldb_writer].[procInsertSource] 1, @src_name, NULL, @date_time_soap, NULL, @id_source OUTPUT
  EXECUTE @rc = [dldb_writer].[procInsertMul] @serial_number, @name, @code, @id_source, 1, @interval, @last_sample_from_ip
  IF @rc <> 0 RETURN @rc
  UPDATE [dbo].[mul] SET [last_sample_date] = @sample_date, [alarms_1] = @alarms_1, [alarms_2] = @alarms_2, [flags] = @flags
  WHERE [serial_number] = @serial_number
  DECLARE staged CURSOR LOCAL FAST_FORWARD FOR
    SELECT [phys_chan_number], [id_generic_data_type], [description], [quantity_name], [data_unit], [decimal_places],
      [bin_desc_0], [bin_desc_1], [value], [value_min], [value_max], [state], [alarm_1], [alarm_2]
    FROM [dbo].[onlineMulDataTmp] WHERE [spid] = @@SPID
  OPEN staged
  FETCH NEXT FROM staged INTO @phys_chan_number, @id_generic_data_type, @description, @quantity_name, @data_unit,
    @decimal_places, @bin_desc_0, @bin_desc_1, @value, @value_min, @value_max, @state, @alarm_1, @alarm_2
  WHILE @@FETCH_STATUS = 0
  BEGIN
    EXECUTE @rc = [dldb_writer].[procInsertMulChannel] @serial_number, @phys_chan_number, @id_generic_data_type, @description,
      @quantity_name, @data_unit, @decimal_places, NULL, @bin_desc_0, @bin_desc_1, 1, @id_source,
      @id_virtual_channel OUTPUT, @id_data_type OUTPUT
    IF @id_generic_data_type = 2
      EXECUTE @rc = [dldb_writer].[procInsertMulDataBinary] @id_virtual_channel, @sample_date, @id_source, @state, 0, @alarm_1, @alarm_2
    ELSE
      EXECUTE @rc = [dldb_writer].[procInsertMulDataAnalog] @id_virtual_channel, @sample_date, @id_source,
        @value, @value_min, @value_max, 0, @alarm_1, @alarm_2
    FETCH NEXT FROM staged INTO @phys_chan_number, @id_generic_data_type, @description, @quantity_name, @data_unit,
      @decimal_places, @bin_desc_0, @bin_desc_1, @value, @value_min, @value_max, @state, @alarm_1, @alarm_2
  END
  CLOSE staged
  DEALLOCATE staged
  DELETE FROM [dbo].[onlineMulDataTmp] WHERE [spid] = @@SPID
  RETURN 0
END
go

GRANT EXECUTE ON [dbo].[procVerifyAllObjects] TO [dldb_reader]
GRANT SELECT ON [dbo].[keyVersion] TO [dldb_reader]
GRANT EXECUTE ON SCHEMA::[dldb_writer] TO [dldb_writer]
go
