/*
 * Wraps SQL Server stored procedures and one version query behind typed methods on an Entity
 * Framework DbContext. Each method turns its arguments into SqlParameters, mostly sending null
 * arguments as DBNull, runs a single command and reads back a return code, output parameters or a
 * one-row result set. The batch helper and GetVersion open the context's connection themselves,
 * read through a DbDataReader and close the connection in a finally block. The other methods use
 * ObjectContext.ExecuteStoreCommand with TransactionalBehavior.DoNotEnsureTransaction, so EF adds
 * no transaction of its own. Apart from procVerifyAllObjects, failures are rethrown as
 * CdbModelException whose message starts with the procedure or method name.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Data.Common;

using Melvitia.Types;
using Melvitia.ObtaZa;

namespace Melvitia.ObtaZa
{
    /// <summary>
    /// Every public method maps to one stored procedure or to the version query, and no entity sets
    /// are declared. The context serves as the source of the database connection and the
    /// ObjectContext that runs raw commands.
    /// </summary>
    internal class CdbContext : DbContext
    {
        /// <summary>
        /// connString goes straight to the DbContext base constructor, which accepts either a full
        /// connection string or a name=... reference to a configured one. No connection is opened
        /// here; that happens only when a command runs.
        /// </summary>
        public CdbContext(string connString)
            : base(connString)
        { }

        //*****************************************************************************************
        //*****************************************************************************************
        public virtual void procVerifyAllObjects(int version_major, int version_minor, out bool allObjectsExists, out bool keys_ok, out VersionCheckResultEnum versionCheckResult)
        {
            // RC receives the procedure's return code through the EXECUTE @RC = form of the
            // command text, not through a ReturnValue direction. The two version numbers are the
            // only inputs; every other parameter is an output.
            SqlParameter RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
            SqlParameter VERSION_MAJOR = new SqlParameter("@version_major",SqlDbType.Int); VERSION_MAJOR.Value = version_major;
            SqlParameter VERSION_MINOR = new SqlParameter("@version_minor", SqlDbType.Int); VERSION_MINOR.Value = version_minor;
            SqlParameter ALL_EXISTS = new SqlParameter("@all_exists", SqlDbType.Bit); ALL_EXISTS.Direction = ParameterDirection.Output;

            // @all_exists and @keys_ok are bit outputs that come back as bool.
            // @version_check_result is an int that the switch below maps to an enum.
            SqlParameter KEYS_OK = new SqlParameter("@keys_ok", SqlDbType.Bit); KEYS_OK.Direction = ParameterDirection.Output;
            SqlParameter VERSION_CHECK_RESULT = new SqlParameter("@version_check_result", SqlDbType.Int); VERSION_CHECK_RESULT.Direction = ParameterDirection.Output;

            ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand (TransactionalBehavior.DoNotEnsureTransaction, "EXECUTE @RC = [dbo].[procVerifyAllObjects] @version_major, @version_minor, @all_exists OUTPUT, @keys_ok OUTPUT, @version_check_result OUTPUT", RC, VERSION_MAJOR, VERSION_MINOR, ALL_EXISTS, KEYS_OK, VERSION_CHECK_RESULT);

            // This method has no try/catch, so a failed command surfaces as the provider's own
            // exception rather than as CdbModelException. If the procedure leaves an output NULL,
            // Value holds DBNull and the bool cast throws InvalidCastException.
            allObjectsExists = (bool)ALL_EXISTS.Value;
            keys_ok = (bool)KEYS_OK.Value;
            
            // Only -1, 0 and 1 are accepted. For example, a result of -1 yields
            // AppVerOlderThenDbVer and a result of 1 yields AppVerNewerThenDbVer. A NULL output
            // fails earlier, at the int cast in the switch expression, before any case is tested.
            switch((int)VERSION_CHECK_RESULT.Value)
            {
                case -1:
                    versionCheckResult = VersionCheckResultEnum.AppVerOlderThenDbVer;
                    break;
                case 0:
                    versionCheckResult = VersionCheckResultEnum.Equals;
                    break;
                case 1:
                    versionCheckResult = VersionCheckResultEnum.AppVerNewerThenDbVer;
                    break;
                default:
                    // Any other integer, such as 2, throws a plain Exception naming the procedure
                    // and the parameter. The out argument versionCheckResult is then never seen by
                    // the caller.
                    throw new Exception(string.Format("{0}: {1}", "procVerifyAllObjects", "Unexpected result value of out parameter @version_check_result"));
            }
            
        }
        
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** Source
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertSource(SourceTypeEnum id_source_type,string name, string description, DateTime? start_time, DateTime? end_time, out int id_source)
        {
            // The parameters are declared before the try but built inside it, so a failure while
            // building one is wrapped in the same way as a failed execution.
            SqlParameter RC, ID_SOURCE_TYPE;
            SqlParameter NAME, DESCRIPTION;
            SqlParameter START_TIME,END_TIME;
            SqlParameter ID_SOURCE;
            try
            {
                // As in procVerifyAllObjects, the return code comes back through the output
                // parameter bound to EXECUTE @RC =. Only zero counts as success below.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                // The enum is sent as its underlying int value, so the database sees the numeric
                // member value, not its name.
                ID_SOURCE_TYPE = new SqlParameter("@id_source_type",SqlDbType.Int); ID_SOURCE_TYPE.Value = (int)id_source_type;
                // A null string is sent as DBNull. A parameter whose Value is left null is sent
                // without a value, and sp_executesql then fails for a missing argument (8178).
                NAME = new SqlParameter("@name",SqlDbType.VarChar); NAME.Value = name==null?DBNull.Value:(object)name;
                DESCRIPTION = new SqlParameter("@description", SqlDbType.VarChar); DESCRIPTION.Value = description == null ? DBNull.Value : (object)description;
                // Casting a DateTime? to object gives a null reference when it has no value, so ??
                // substitutes DBNull; a set value travels as a boxed DateTime. For example,
                // start_time = null sends SQL NULL, while a set end_time sends that moment
                // unchanged.
                START_TIME = new SqlParameter("@start_time", SqlDbType.DateTime); START_TIME.Value = (object)start_time ?? DBNull.Value;
                END_TIME = new SqlParameter("@end_time", SqlDbType.DateTime); END_TIME.Value = (object)end_time ?? DBNull.Value;

                // The new source's key comes back in this output. The procedure has to set it
                // whenever it returns, or the int cast further down throws and the call fails with
                // CdbModelException.
                ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Direction = ParameterDirection.Output;


                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertSource] @id_source_type " +
                    ",@name " +
                    ",@description " +
                    ",@start_time " +
                    ",@end_time " +
                    ",@id_source OUTPUT",
                    RC, ID_SOURCE_TYPE, NAME, DESCRIPTION, START_TIME, END_TIME, ID_SOURCE);


                // id_source is read before the return code is tested, so it is assigned even when
                // the method goes on to return false. A NULL output makes this cast throw, and the
                // catch wraps that exception.
                id_source = (int)ID_SOURCE.Value;
                // A nonzero return code is reported as false, not as an exception. For instance, a
                // return of 1 yields false while id_source still holds whatever the procedure put
                // there.
                return ( (int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                // The message reads "procInsertSource failed: " followed by the inner message. The
                // original exception is kept as InnerException, so its type and stack remain
                // available to the caller.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertSource", ex.Message), ex);
            }

        }

        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertMul(int? serial_number, string name, int? code, int? id_source, bool? online, int? sample_rate_in_sec, string last_sample_from_ip)
        {
            SqlParameter RC;
            SqlParameter SERIAL_NUMBER, NAME, CODE,ID_SOURCE;
            SqlParameter ONLINE, SAMPLE_RATE_IN_SEC, LAST_SAMPLE_FROM_IP;
            try
            {
                // This follows the same pattern as procInsertSource: the return code is captured
                // through @RC and every nullable argument is mapped to DBNull. No output value
                // besides the return code is read.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                // A nullable int or bool with no value boxes to null, and ?? then sends SQL NULL.
                // For example, serial_number = 42 sends 42, while serial_number = null sends NULL.
                SERIAL_NUMBER = new SqlParameter("@serial_number", SqlDbType.Int); SERIAL_NUMBER.Value = (object)serial_number ?? DBNull.Value;
                NAME = new SqlParameter("@name", SqlDbType.VarChar); NAME.Value = name == null ? DBNull.Value : (object)name;
                CODE = new SqlParameter("@code", SqlDbType.Int); CODE.Value = (object)code ?? DBNull.Value;
                ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Value = (object)id_source ?? DBNull.Value;

                ONLINE = new SqlParameter("@online", SqlDbType.Bit); ONLINE.Value = (object)online ?? DBNull.Value;
                SAMPLE_RATE_IN_SEC = new SqlParameter("@sample_rate_in_sec", SqlDbType.Int); SAMPLE_RATE_IN_SEC.Value = (object)sample_rate_in_sec ?? DBNull.Value;
                // An empty string is not treated as null here; it is sent as an empty varchar.
                LAST_SAMPLE_FROM_IP = new SqlParameter("@last_sample_from_ip", SqlDbType.VarChar); LAST_SAMPLE_FROM_IP.Value = last_sample_from_ip == null ? DBNull.Value : (object)last_sample_from_ip;

                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertMul] @serial_number, @name, @code, @id_source, @online, @sample_rate_in_sec, @last_sample_from_ip",
                    RC, SERIAL_NUMBER, NAME, CODE, ID_SOURCE, ONLINE, SAMPLE_RATE_IN_SEC, LAST_SAMPLE_FROM_IP);

                // The result is true only for a zero return code. Callers have to check it,
                // because nonzero codes raise nothing here.
                return ((int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                // Any exception, including a cast failure on RC, is rewrapped with the
                // "procInsertMul failed: " prefix.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertMul", ex.Message), ex);
            }
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_CHANNEL
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertMulChannel(int? serial_number, int? phys_chan_number, GenericDataTypeEnum id_generic_data_type, string description, string quantity_name, string data_unit, byte? decimal_places, bool? is_average_value, string bin_desc_0, string bin_desc_1, DataOriginEnum id_data_origin, int? id_source, out int id_virtual_channel, out int id_data_type)
        {
            SqlParameter RC;
            SqlParameter SERIAL_NUMBER, PHYS_CHAN_NUMBER, ID_GENERIC_DATA_TYPE, DESCRIPTION, QUANTITY_NAME, DATA_UNIT, DECIMAL_PLACES, IS_AVERAGE_VALUE, BIN_DESC_0, BIN_DESC_1, ID_DATA_ORIGIN, ID_SOURCE, ID_VIRTUAL_CHANNEL, ID_DATA_TYPE;

            try
            {
                // Two keys come back as outputs in addition to the return code. Inputs are mapped
                // the same way as in procInsertMul.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                SERIAL_NUMBER = new SqlParameter("@serial_number", SqlDbType.Int); SERIAL_NUMBER.Value = (object)serial_number ?? DBNull.Value;
                PHYS_CHAN_NUMBER = new SqlParameter("@phys_chan_number", SqlDbType.Int); PHYS_CHAN_NUMBER.Value = (object)phys_chan_number ?? DBNull.Value;
                // The enum is sent as an int into a TinyInt parameter, so its numeric value has to
                // lie in the range 0 to 255 for the conversion to succeed.
                ID_GENERIC_DATA_TYPE = new SqlParameter("@id_generic_data_type", SqlDbType.TinyInt); ID_GENERIC_DATA_TYPE.Value = (int)id_generic_data_type;
                DESCRIPTION = new SqlParameter("@description", SqlDbType.VarChar); DESCRIPTION.Value = description == null ? DBNull.Value : (object)description;
                QUANTITY_NAME = new SqlParameter("@quantity_name", SqlDbType.VarChar); QUANTITY_NAME.Value = quantity_name == null ? DBNull.Value : (object)quantity_name;
                // description, quantity_name, data_unit and the two binary descriptions all use
                // the same null-to-DBNull mapping as the string arguments of the other inserts.
                DATA_UNIT = new SqlParameter("@data_unit", SqlDbType.VarChar); DATA_UNIT.Value = data_unit == null ? DBNull.Value : (object)data_unit;
                // decimal_places is a byte?, which already fits the TinyInt range, so only null
                // needs mapping.
                DECIMAL_PLACES = new SqlParameter("@decimal_places", SqlDbType.TinyInt); DECIMAL_PLACES.Value = (object)decimal_places ?? DBNull.Value;
                IS_AVERAGE_VALUE = new SqlParameter("@is_average_value", SqlDbType.Bit); IS_AVERAGE_VALUE.Value = (object)is_average_value ?? DBNull.Value;
                BIN_DESC_0 = new SqlParameter("@bin_desc_0", SqlDbType.VarChar); BIN_DESC_0.Value = bin_desc_0 == null ? DBNull.Value : (object)bin_desc_0;
                BIN_DESC_1 = new SqlParameter("@bin_desc_1", SqlDbType.VarChar); BIN_DESC_1.Value = bin_desc_1 == null ? DBNull.Value : (object)bin_desc_1;
                // Like the generic data type, the data origin enum is sent as an int into a
                // TinyInt parameter and has to fit in 0 to 255.
                ID_DATA_ORIGIN = new SqlParameter("@id_data_origin", SqlDbType.TinyInt); ID_DATA_ORIGIN.Value = (int)id_data_origin;
                ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Value = (object)id_source ?? DBNull.Value;

                // These are output-only parameters whose Value is set by the procedure. Both have
                // to be non-NULL for the int casts after the call.
                ID_VIRTUAL_CHANNEL = new SqlParameter("@id_virtual_channel", SqlDbType.Int); ID_VIRTUAL_CHANNEL.Direction = ParameterDirection.Output;
                ID_DATA_TYPE = new SqlParameter("@id_data_type", SqlDbType.Int); ID_DATA_TYPE.Direction = ParameterDirection.Output;

                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertMulChannel] @serial_number, @phys_chan_number, @id_generic_data_type, @description, @quantity_name, @data_unit, @decimal_places, @is_average_value, " +
                    "@bin_desc_0 " +
                    ",@bin_desc_1" +
                    ", @id_data_origin" +
                    ", @id_source" +
                    ", @id_virtual_channel OUTPUT" +
                    ", @id_data_type OUTPUT",
                    RC, SERIAL_NUMBER, PHYS_CHAN_NUMBER, ID_GENERIC_DATA_TYPE, DESCRIPTION, QUANTITY_NAME, DATA_UNIT, DECIMAL_PLACES, IS_AVERAGE_VALUE,
                    BIN_DESC_0, BIN_DESC_1, ID_DATA_ORIGIN, ID_SOURCE, ID_VIRTUAL_CHANNEL, ID_DATA_TYPE);


                // Both outputs are read before the return code is checked, in the same order as
                // procInsertSource, so they are assigned even when false is returned.
                id_virtual_channel = (int)ID_VIRTUAL_CHANNEL.Value; id_data_type = (int)ID_DATA_TYPE.Value;
                return ((int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                // Failures, including an InvalidCastException from a NULL output, are wrapped with
                // the "procInsertMulChannel failed: " prefix.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertMulChannel", ex.Message), ex);
            }
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_DATA_ANALOG
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertMulDataAnalog (int? id_virtual_channel, DateTime? date_time, int? id_source, FloatAndState value, FloatAndState value_min, FloatAndState value_max, bool? interrupt, bool? alarm_1, bool? alarm_2)
        {
            SqlParameter RC;
            SqlParameter ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, VALUE, VALUE_MIN, VALUE_MAX, INTERRUPT, ALARM_1,ALARM_2;

            try
            {
                // Only the three FloatAndState arguments need conversion. The others are nullable
                // scalars mapped to DBNull in the same way as in procInsertMul.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                ID_VIRTUAL_CHANNEL = new SqlParameter("@id_virtual_channel",SqlDbType.Int); ID_VIRTUAL_CHANNEL.Value = (object)id_virtual_channel??DBNull.Value;
                DATE_TIME = new SqlParameter("@date_time",SqlDbType.DateTime); DATE_TIME.Value = (object)date_time??DBNull.Value;
                ID_SOURCE = new SqlParameter("@id_source",SqlDbType.Int); ID_SOURCE.Value = (object)id_source??DBNull.Value;
                // Cdb.FloatAndStateToDBDouble decides what double, if any, goes into @value. When
                // it yields null, ?? substitutes DBNull, so the value is sent as SQL NULL.
                VALUE = new SqlParameter("@value",SqlDbType.Float); VALUE.Value = (object)Cdb.FloatAndStateToDBDouble(value)??DBNull.Value;
                VALUE_MIN = new SqlParameter("@value_min",SqlDbType.Float); VALUE_MIN.Value=(object)Cdb.FloatAndStateToDBDouble(value_min)??DBNull.Value;
                // value_min and value_max are converted independently, so any of the three float
                // parameters can be NULL while the others carry numbers.
                VALUE_MAX = new SqlParameter("@value_max",SqlDbType.Float); VALUE_MAX.Value=(object)Cdb.FloatAndStateToDBDouble(value_max)??DBNull.Value;
                INTERRUPT = new SqlParameter("@interrupt", SqlDbType.Bit); INTERRUPT.Value = (object)interrupt ?? DBNull.Value;
                ALARM_1 = new SqlParameter("@alarm_1", SqlDbType.Bit); ALARM_1.Value = (object)alarm_1 ?? DBNull.Value;
                ALARM_2 = new SqlParameter("@alarm_2", SqlDbType.Bit); ALARM_2.Value = (object)alarm_2 ?? DBNull.Value;

                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertMulDataAnalog] @id_virtual_channel, @date_time, @id_source, @value, @value_min, @value_max, @interrupt, @alarm_1, @alarm_2",
                    RC, ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, VALUE, VALUE_MIN, VALUE_MAX, INTERRUPT, ALARM_1, ALARM_2);

                // The result is true only for a zero return code, as in the other single-row
                // inserts.
                return ((int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                // Exceptions from the conversion helper are inside the try too, so they also
                // arrive as CdbModelException.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertMulDataAnalog", ex.Message), ex);
            }
        }



        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_DATA_BINARY
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertMulDataBinary(int? id_virtual_channel, DateTime? date_time, int? id_source, bool? state, bool? interrupt, bool? alarm_1, bool? alarm_2)
        {
            SqlParameter RC;
            SqlParameter ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, STATE,INTERRUPT,ALARM_1,ALARM_2;

            try
            {
                // This is the binary counterpart of procInsertMulDataAnalog: a single bit @state
                // replaces the three float values. The DBNull mapping and the return-code rule are
                // the same.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                ID_VIRTUAL_CHANNEL = new SqlParameter("@id_virtual_channel", SqlDbType.Int); ID_VIRTUAL_CHANNEL.Value = (object)id_virtual_channel ?? DBNull.Value;
                DATE_TIME = new SqlParameter("@date_time", SqlDbType.DateTime); DATE_TIME.Value = (object)date_time ?? DBNull.Value;
                ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Value = (object)id_source ?? DBNull.Value;
                STATE = new SqlParameter("@state", SqlDbType.Bit); STATE.Value = (object)state ?? DBNull.Value;
                INTERRUPT = new SqlParameter("@interrupt", SqlDbType.Bit); INTERRUPT.Value = (object)interrupt ?? DBNull.Value;
                ALARM_1 = new SqlParameter("@alarm_1", SqlDbType.Bit); ALARM_1.Value = (object)alarm_1 ?? DBNull.Value;
                // interrupt, alarm_1 and alarm_2 are nullable, so an unknown flag is sent as NULL
                // rather than as false.
                ALARM_2 = new SqlParameter("@alarm_2", SqlDbType.Bit); ALARM_2.Value = (object)alarm_2 ?? DBNull.Value;

                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertMulDataBinary] @id_virtual_channel, @date_time, @id_source, @state, @interrupt, @alarm_1, @alarm_2",
                    RC, ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, STATE,INTERRUPT,ALARM_1,ALARM_2);

                return ((int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertMulDataBinary", ex.Message), ex);
            }
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_ALARM
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual Boolean procInsertMulAlarm(int? id_virtual_channel, DateTime? date_time, int? id_source, bool? interrupt, byte[] alarms_1, byte[] alarms_2, byte[] flags, byte? action)
        {
            SqlParameter RC;
            SqlParameter ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, INTERRUPT, ALARMS_1, ALARMS_2, FLAGS,ACTION;

            try
            {
                // Alarm rows carry three byte arrays and a TinyInt action alongside the channel,
                // time and source arguments.
                RC = new SqlParameter("@rc", SqlDbType.Int); RC.Direction = ParameterDirection.Output;
                ID_VIRTUAL_CHANNEL = new SqlParameter("@id_virtual_channel", SqlDbType.Int); ID_VIRTUAL_CHANNEL.Value = (object)id_virtual_channel ?? DBNull.Value;
                DATE_TIME = new SqlParameter("@date_time", SqlDbType.DateTime); DATE_TIME.Value = (object)date_time ?? DBNull.Value;
                ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Value = (object)id_source ?? DBNull.Value;
                INTERRUPT = new SqlParameter("@interrupt", SqlDbType.Bit); INTERRUPT.Value = (object)interrupt ?? DBNull.Value;

                // The arrays are sent as SqlDbType.Binary exactly as passed. A null array becomes
                // DBNull, while an empty array is sent as an empty binary value.
                ALARMS_1 = new SqlParameter("@alarms_1", SqlDbType.Binary); ALARMS_1.Value = alarms_1 == null ? DBNull.Value : (object)alarms_1;
                ALARMS_2 = new SqlParameter("@alarms_2", SqlDbType.Binary); ALARMS_2.Value = alarms_2 == null ? DBNull.Value : (object)alarms_2;
                FLAGS = new SqlParameter("@flags", SqlDbType.Binary); FLAGS.Value = flags == null ? DBNull.Value : (object)flags;
                // The SQL-side name is @_action, not @action. The SqlParameter name and the name
                // in the command text have to match each other.
                ACTION = new SqlParameter("@_action", SqlDbType.TinyInt); ACTION.Value = (object)action ?? DBNull.Value;
                
                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE @RC = [dldb_writer].[procInsertMulAlarm] @id_virtual_channel, @date_time, @id_source, @interrupt, @alarms_1, @alarms_2, @flags, @_action",
                    RC, ID_VIRTUAL_CHANNEL, DATE_TIME, ID_SOURCE, INTERRUPT, ALARMS_1, ALARMS_2, FLAGS,ACTION);

                // The result is true only for a zero return code.
                return ((int)RC.Value == 0);
            }
            catch (Exception ex)
            {
                // Wrapped with the "procInsertMulAlarm failed: " prefix, like the other inserts.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertMulAlarm", ex.Message), ex);
            }
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_DATA_ANALOG_BATCH
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual void procInsertMulDataAnalogBatch(int? id_source, int? rows_cnt, Byte[] enc_data, out int inserted, out int ignored)
        {
            // This wrapper differs from the other two batch methods only in the procedure name it
            // passes. That name has to match the stored procedure in the dldb_writer schema
            // exactly.
            procInsertXBatch(id_source, rows_cnt, enc_data, out inserted, out ignored, "procInsertMulDataAnalogBatch");
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_DATA_BINARY_BATCH
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual void procInsertMulDataBinaryBatch(int? id_source, int? rows_cnt, Byte[] enc_data, out int inserted, out int ignored)
        {
            // Same as the analog batch wrapper, but targeting procInsertMulDataBinaryBatch.
            // inserted and ignored come from the procedure's single result row.
            procInsertXBatch(id_source, rows_cnt, enc_data, out inserted, out ignored, "procInsertMulDataBinaryBatch");
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //***** MUL_ALARM_BATCH
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public void procInsertMulAlarmBatch(int? id_source, int? rows_cnt, Byte[] enc_data, out int inserted, out int ignored)
        {
            // Unlike the other two batch wrappers, this method is not virtual, so a subclass or
            // proxy cannot override it.
            procInsertXBatch(id_source, rows_cnt, enc_data, out inserted, out ignored, "procInsertMulAlarmBatch");
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        private void procInsertXBatch(int? id_source, int? rows_cnt, Byte[] enc_data, out int inserted, out int ignored, string plainProcName)
        {

            try
            {
                // A DbCommand is built here so that one execution can supply both a result row and
                // the ReturnValue parameter. Every failure, whether from the provider or from the
                // shape checks below, is wrapped at the end with plainProcName.
                SqlParameter ID_SOURCE = new SqlParameter("@id_source", SqlDbType.Int); ID_SOURCE.Value = (object)id_source ?? DBNull.Value;
                SqlParameter ROWS_CNT = new SqlParameter("@rows_cnt", SqlDbType.Int); ROWS_CNT.Value = (object)rows_cnt ?? DBNull.Value;
                // enc_data is sent as SqlDbType.Image, and a null array becomes DBNull. Its
                // content is passed through untouched; this method never inspects it or checks it
                // against rows_cnt.
                SqlParameter ENC_DATA = new SqlParameter("@enc_data", SqlDbType.Image); ENC_DATA.Value = (object)enc_data ?? DBNull.Value;

                // The command is created on the context's own connection. That is why the state
                // checks and the Close below refer to this.Database.Connection.
                DbCommand cmd = this.Database.Connection.CreateCommand();
                // The schema is fixed to dldb_writer, and the name is bracketed by concatenation.
                // Because the method is private, only the three literal names from the wrappers
                // reach it.
                cmd.CommandText = "[dldb_writer].[" + plainProcName + "]";
                cmd.CommandType = CommandType.StoredProcedure;

                // With ParameterDirection.ReturnValue, the provider fills this parameter from the
                // procedure's RETURN value rather than matching its name to a procedure parameter.
                SqlParameter RETVALUE = new SqlParameter("@rc", SqlDbType.Int); RETVALUE.Direction = ParameterDirection.ReturnValue;
                cmd.Parameters.Add(RETVALUE);
                cmd.Parameters.Add(ID_SOURCE);
                cmd.Parameters.Add(ROWS_CNT);
                cmd.Parameters.Add(ENC_DATA);

                // The connection is opened only when it is found Closed or Broken. If it is
                // already open, this method reuses it.
                if (this.Database.Connection.State == ConnectionState.Closed || this.Database.Connection.State == ConnectionState.Broken)
                    this.Database.Connection.Open();
                try
                {
                    // ExecuteReader is used because the procedure returns its counts as a result
                    // set rather than through output parameters.
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        // The result has to have exactly two columns, inserted then ignored. Any
                        // other shape is rejected before anything is read.
                        if (reader.FieldCount != 2) throw new Exception(string.Format("{0}: {1}", plainProcName, "unexpected result set fields count"));
                        // An empty result set is rejected too, so the out values are only ever
                        // assigned from a real row.
                        if (!reader.HasRows) throw new Exception(string.Format("{0}: {1}", plainProcName, "unexpected result set row count"));

                        // Only the first row is read. HasRows was checked above, so Read returns
                        // true here, and any further rows are ignored.
                        reader.Read();
                        // GetInt32 needs int columns with non-NULL values; a NULL in either column
                        // throws. For example, a row of (120, 3) gives inserted = 120 and ignored
                        // = 3.
                        inserted = reader.GetInt32(0);
                        ignored = reader.GetInt32(1);
                    }
                    // The ReturnValue parameter is filled only after the reader is closed, so this
                    // check has to stay after the using block. A nonzero code throws even though
                    // the counts were already read, and the caller never receives them.
                    if ((int)RETVALUE.Value != 0) throw new Exception(string.Format("{0}: {1}", plainProcName, "unexpected return value"));
                }
                finally
                {
                    // The finally closes the connection whether this method opened it or found it
                    // open, and whether or not the read succeeded.
                    this.Database.Connection.Close();
                }


            }
            catch (Exception ex)
            {
                // The inner message already carries the name, so it appears twice. For example, a
                // nonzero return from the alarm batch surfaces as "procInsertMulAlarmBatch failed:
                // procInsertMulAlarmBatch: unexpected return value".
                throw new CdbModelException(string.Format("{0} failed: {1}", plainProcName, ex.Message), ex);
            }
        }


        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public void GetVersion(out int major, out int minor)
        {
            // The query picks the keyVersion row with the largest version_order. On an empty
            // table, MAX returns NULL, the comparison matches nothing and the reader has no rows,
            // which the check below turns into an exception.
            const string SQL = "SELECT major, minor FROM keyVersion where version_order = (select MAX(version_order) FROM keyVersion)";

            try
            {
                // This is a plain text command on the context's connection, opened and closed the
                // same way as in procInsertXBatch.
                DbCommand cmd = this.Database.Connection.CreateCommand();
                cmd.CommandText = SQL;

                if (this.Database.Connection.State == ConnectionState.Closed || this.Database.Connection.State == ConnectionState.Broken)
                    this.Database.Connection.Open();
                try
                {
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        // Here the row check comes before the column check, the reverse of
                        // procInsertXBatch. Either failure is wrapped as "GetVersion failed: ..."
                        // by the outer catch.
                        if (!reader.HasRows) throw new Exception("unexpected result set row count");
                        if (reader.FieldCount != 2) throw new Exception("unexpected result set fields count");

                        // If several rows share the maximum version_order, the query has no ORDER
                        // BY, so which one comes first is not fixed, and only that one is read.
                        reader.Read();
                        // major and minor have to be non-NULL int columns, or GetInt32 throws and
                        // the call fails.
                        major = reader.GetInt32(0);
                        minor = reader.GetInt32(1);
                    }

                }
                finally
                {
                    // The connection is closed unconditionally, as in procInsertXBatch, even if it
                    // was already open on entry.
                    this.Database.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Both the shape checks and provider errors end up here with the "GetVersion
                // failed: " prefix.
                throw new CdbModelException(string.Format("{0} failed: {1}", "GetVersion", ex.Message), ex);
            }
        }

        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual void procInsertOnlineMulDataToTmp(
            bool new_sample,
            int phys_chan_number,
            byte id_generic_data_type,
            string description,
            string quantity_name,
            string data_unit,
            byte decimal_places,
            string bin_desc_0,
            string bin_desc_1,
            FloatAndState value,
            FloatAndState value_min,
            FloatAndState value_max,
            bool state,
            bool alarm_1,
            bool alarm_2)
        {
            // The values here are plain, non-nullable types and are sent as they are. Only
            // description, quantity_name, data_unit, the two binary descriptions and the three values
            // are mapped to DBNull. No return code is captured; failure shows only as an exception.
            try
            {
                // All fifteen parameters are created first and given values in a second block
                // below. Their order in the ExecuteStoreCommand argument list matches the
                // placeholders in the command text.
                SqlParameter NEW_SAMPLE = new SqlParameter("@new_sample", SqlDbType.Bit);
                SqlParameter PHYS_CHAN_NUMBER = new SqlParameter("@phys_chan_number", SqlDbType.Int);
                SqlParameter ID_GENERIC_DATA_TYPE = new SqlParameter("@id_generic_data_type", SqlDbType.TinyInt);
                SqlParameter DESCRIPTION = new SqlParameter("@description", SqlDbType.VarChar);
                SqlParameter QUANTITY_NAME = new SqlParameter("@quantity_name", SqlDbType.VarChar);
                SqlParameter DATA_UNIT = new SqlParameter("@data_unit", SqlDbType.VarChar);
                SqlParameter DECIMAL_PLACES = new SqlParameter("@decimal_places", SqlDbType.TinyInt);
                SqlParameter BIN_DESC_0 = new SqlParameter("@bin_desc_0", SqlDbType.VarChar);
                SqlParameter BIN_DESC_1 = new SqlParameter("@bin_desc_1", SqlDbType.VarChar);
                SqlParameter VALUE = new SqlParameter("@value", SqlDbType.Float);
                SqlParameter VALUE_MIN = new SqlParameter("@value_min", SqlDbType.Float);
                SqlParameter VALUE_MAX = new SqlParameter("@value_max", SqlDbType.Float);
                SqlParameter STATE = new SqlParameter("@state", SqlDbType.Bit);
                SqlParameter ALARM_1 = new SqlParameter("@alarm_1", SqlDbType.Bit);
                SqlParameter ALARM_2 = new SqlParameter("@alarm_2", SqlDbType.Bit);


                NEW_SAMPLE.Value = new_sample;
                PHYS_CHAN_NUMBER.Value = phys_chan_number;
                // Here the generic data type arrives as a raw byte, already within TinyInt range,
                // instead of the enum that procInsertMulChannel takes.
                ID_GENERIC_DATA_TYPE.Value = id_generic_data_type;
                DESCRIPTION.Value = description == null ? DBNull.Value : (object)description;
                QUANTITY_NAME.Value = quantity_name == null ? DBNull.Value : (object)quantity_name;
                DATA_UNIT.Value = data_unit == null ? DBNull.Value : (object)data_unit;
                DECIMAL_PLACES.Value = decimal_places;
                BIN_DESC_0.Value = bin_desc_0 == null ? DBNull.Value : (object)bin_desc_0;
                BIN_DESC_1.Value = bin_desc_1 == null ? DBNull.Value : (object)bin_desc_1;
                // As in procInsertMulDataAnalog, a null value (no FloatAndState) is sent as DBNull.
                VALUE.Value = (object)Cdb.FloatAndStateToDBDouble(value) ?? DBNull.Value;
                VALUE_MIN.Value = (object)Cdb.FloatAndStateToDBDouble(value_min) ?? DBNull.Value;
                VALUE_MAX.Value = (object)Cdb.FloatAndStateToDBDouble(value_max) ?? DBNull.Value;
                // state, alarm_1 and alarm_2 are plain bools, so a bit of 0 or 1 is always sent
                // and never NULL.
                STATE.Value = state;
                ALARM_1.Value = alarm_1;
                ALARM_2.Value = alarm_2;


                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE [dldb_writer].[procInsertOnlineMulDataToTmp] @new_sample, @phys_chan_number, @id_generic_data_type, @description, @quantity_name, @data_unit, @decimal_places, @bin_desc_0, @bin_desc_1, @value, @value_min, @value_max, @state, @alarm_1, @alarm_2",
                    NEW_SAMPLE, PHYS_CHAN_NUMBER, ID_GENERIC_DATA_TYPE, DESCRIPTION, QUANTITY_NAME, DATA_UNIT, DECIMAL_PLACES, BIN_DESC_0, BIN_DESC_1,
                    VALUE, VALUE_MIN, VALUE_MAX, STATE, ALARM_1, ALARM_2);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the float conversion helper, is wrapped with the
                // "procInsertOnlineMulDataToTmp failed: " prefix.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertOnlineMulDataToTmp", ex.Message), ex);
            }
        }

        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        //*****************************************************************************************
        public virtual void procInsertDataLinkMul(string src_name,DateTime date_time_soap, DateTime sample_date, int serial_number, string name, int code, byte[] alarms_1, byte[] alarms_2, byte[] flags, int interval, string last_sample_from_ip)
        {
            try
            {
                // Unlike the methods above, no argument is mapped to DBNull here, so every string
                // and byte array has to be non-null. As the note in procInsertSource says, a null
                // Value leaves the argument unsent, and the resulting error is wrapped as
                // CdbModelException.
                SqlParameter SRC_NAME = new SqlParameter("@src_name", SqlDbType.VarChar);
                SqlParameter DATE_TIME_SOAP = new SqlParameter("@date_time_soap", SqlDbType.DateTime);
                SqlParameter SAMPLE_DATE = new SqlParameter("@sample_date", SqlDbType.DateTime);
                SqlParameter SERIAL_NUMBER = new SqlParameter("@serial_number", SqlDbType.Int);
                SqlParameter NAME = new SqlParameter("@name", SqlDbType.VarChar);
                SqlParameter CODE = new SqlParameter("@code", SqlDbType.Int);
                SqlParameter ALARMS_1 = new SqlParameter("@alarms_1", SqlDbType.Binary);
                SqlParameter ALARMS_2 = new SqlParameter("@alarms_2", SqlDbType.Binary);
                SqlParameter FLAGS = new SqlParameter("@flags", SqlDbType.Binary);
                SqlParameter INTERVAL = new SqlParameter("@interval", SqlDbType.Int);
                SqlParameter LAST_SAMPLE_FROM_IP = new SqlParameter("@last_sample_from_ip", SqlDbType.VarChar);

                SRC_NAME.Value = src_name;
                DATE_TIME_SOAP.Value = date_time_soap;
                SAMPLE_DATE.Value = sample_date;
                SERIAL_NUMBER.Value = serial_number;
                NAME.Value = name;
                CODE.Value = code;
                ALARMS_1.Value = alarms_1;
                ALARMS_2.Value = alarms_2;
                FLAGS.Value = flags;
                // interval and the other ints are sent as they are. The method returns nothing and
                // reports failure only by throwing.
                INTERVAL.Value = interval;
                LAST_SAMPLE_FROM_IP.Value = last_sample_from_ip;

                ((IObjectContextAdapter)this).ObjectContext.ExecuteStoreCommand(
                    TransactionalBehavior.DoNotEnsureTransaction,
                    "EXECUTE [dldb_writer].[procInsertDataLinkMul] @src_name, @date_time_soap, @sample_date, @serial_number, @name, @code, @alarms_1, @alarms_2, @flags, @interval, @last_sample_from_ip",
                    SRC_NAME, DATE_TIME_SOAP, SAMPLE_DATE, SERIAL_NUMBER, NAME, CODE, ALARMS_1, ALARMS_2, FLAGS, INTERVAL, LAST_SAMPLE_FROM_IP);
            }
            catch (Exception ex)
            {
                // Wrapped with the "procInsertDataLinkMul failed: " prefix; the original exception
                // is kept as InnerException.
                throw new CdbModelException(string.Format("{0} failed: {1}", "procInsertDataLinkMul", ex.Message), ex);
            }
        }


    }
}
