using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Melvitia.ObtaZa;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Installer constants.
     *  </summary>
     */
    public static class Consts
    {
        #region "General" group of constants.
        // Path to ReportDbViewer.exe executable.
        public const string FILE_DBVIEWER_SETUP = @"SYSTEM\DBViewer.exe";

        // Path to ObtaZa.exe executable.
        public const string FILE_CDB_SETUP = @"SYSTEM\ObtaZa.exe";

        // Path to SQL server setup.exe file.
        public const string FILE_SQLSRV_SETUP = @"SQLEXPR_x86_ENU\SETUP.exe";

        // Path to SQL server configuration ini file.
        public const string FILE_SQLSRV_CONF_INI = @"SQLEXPR_x86_ENU\ConfigurationFile.ini";

        // Path to .Net Framework 4.0 OS independent setup.exe.
        public const string FILE_NETFW40_SETUP = @"DotNetFramework40\Setup.exe";

        // Name of installer report template file */
        public const string REPORT_TEMPLATE_FILE = @"CdbOneClickInstallerReport.frx";

        // File with CDB creation script.
        public const string FILE_CREATE_DB_SCRIPT = @"SYSTEM\dldb_mssql_script.sql";

        // Root path.
        public const string ROOT_PATH = @"";

        // MSSQL Browser, UDP port.
        public const int MSSQL_BROWSER_UDP_PORT = 1434;

        // Name of local MSSQL CDB instance.
        public const string CDBSQLSRV_INSTANCE_NAME = @"CDBSQLSERVER";

        // Localhost.
        public const string LOCALHOST = @"127.0.0.1";

        // Constants from ObtaZa.ConstsDb.
        // CDB server type.
        public const ServerTypeEnum SERVERTYPE = ServerTypeEnum.MsSql;

        // Use Windows OS authentication.
        public const bool OSAUTH = false;

        // Name of CDB database to be reated.
        public static readonly string DATABASE = Rebranding.Rebranding.Instance.Source.DatabaseName;

        // Allowed ports for SQL server.
        public static readonly int[] SQLSERVER_POSSIBLE_PORTS = new int[]
        {
            1433,
            1435,
            1436,
            1437,
            1438,
            1439,
            1440,
            1441,
            1442,
            1443
        };

        /** <summary>
         *  Database API version string, read from the SYSTEM\dbapiverstr.xml file.
         *  </summary>
         *  <exception cref="System.Exception">If the file cannot be read.</exception>
         */
        public static string DbApiVerStr
        {
            get
            {
                string fileName = "dbapiverstr.xml";

                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DbApi));

                    using (XmlReader reader = XmlReader.Create(Path.Combine("SYSTEM", fileName)))
                    {
                        DbApi dbApi = (DbApi)serializer.Deserialize(reader);
                        return dbApi.VerStr;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Failed to read {0} file. Error Message: {1}", fileName, ex.Message));
                }
            }
        }
        #endregion "General" group of constants.

        #region Database users and connection parameters
        // SQL server administrator user.
        public const string SA_USER = @"sa";

        // Database user - reader.
        public const string READER = @"reader";

        // Database user - reader with extra rights.
        public const string READER_EXTRA = @"reader_extra";

        // Database user - writer.
        public const string WRITER = @"writer";

        // Registry key - DriverID.
        public const string REGKEY_DRIVERID = @"DriverID";

        // Registry key - Server.
        public const string REGKEY_SERVER = @"Server";

        // Registry key - OSAuthent.
        public const string REGKEY_OSAUTH = @"OSAuthent";

        // Registry key - User_Name.
        public const string REGKEY_USER = @"User_Name";

        // Registry key - Password.
        public const string REGKEY_PWD = @"Password";

        // Registry key - Database.
        public const string REGKEY_DB = @"Database";

        // Registry value - DriverID for MSSQL.
        public const string REGVAL_DRIVERID_MSSQL = @"MSSQL";

        // Registry value - OS authentication not used.
        public const string REGVAL_OSAUTH_NO = @"No";

        // Key used to encrypt/decrypt connection parameters stored in registry.
        public const byte CONNPARS_REGISTRY_KEY = 186;
        #endregion Database users and connection parameters

        #region Soap service constants
        // Allowed ports.
        public static readonly int[] SOAPSVC_POSSIBLE_PORTS = new int[]
        {
            80,
            8080,
            8081,
            8082,
            8083,
            8084,
            8085,
            8086,
            8087,
            8088
        };

        // Service program name.
        public const string SOAP_SVC_PROGNAME = @"dldbsoapsrv";

        // Service friendly name.
        public const string SOAP_SVC_FRIENDLY_NAME = @"Datalogger database SOAP server service";

        // Trial crypt key.
        public static readonly byte[] SOAP_SVC_TRIAL_CRYPT_KEY = new byte[]
        {
            0,
            0,
            0,
            0,
            0,
            0,
            0,
            0
        };
       #endregion Soap service constants

       #region Alarm notification service constants
        // Allowed ports.
        public static readonly int[] ALARMNTFRSVC_POSSIBLE_PORTS = new int[]
        {
            50010,
            50011,
            50012,
            50013,
            50014,
            50015
        };

        // Service program name.
        public const string ALARM_NTFR_SVC_PROGNAME = @"DldbAlarmNotifierService";

        // Service friendly name.
        public const string ALARM_NTFR_SVC_FRIENDLY_NAME = @"Datalogger Database Alarm Notifier service";
       #endregion Alarm notification service constants

       #region Watch dog service constants
        // Service program name.
        public const string WATCH_DOG_SVC_PROGNAME = @"DldbWatchDogService";

        // Service friendly name.
        public const string WATCH_DOG_SVC_FRIENDLY_NAME = @"Datalogger Database Watch Dog";
       #endregion Watch dog service constants

       #region DataLink service constants
        // Allowed ports for device server.
        public static readonly int[] DATALINKSVC_DEVSRV_POSSIBLE_PORTS = new int[]
        {
            50101,
            50103,
            50104,
            50105,
            50106,
            50501,
            50502,
            50503,
            50504
        };

        // Allowed ports for diagnostics web server.
        public static readonly int[] DATALINKSVC_DIAG_POSSIBLE_PORTS = new int[]
        {
           50102,
            50107,
            50108,
            50109,
            50511,
            50512,
            50513,
            50501
        };

        // Service program name.
        public const string DATALINK_SVC_PROGNAME = @"DataLinkSvc";

        // Service friendly name.
        public const string DATALINK_SVC_FRIENDLY_NAME = @"DataLink Service";
       #endregion DataLink service constants

       #region Common constants
        // Maximum amount of time to wait for service start/stop operation.
        public const int MAX_WAIT_FOR_SVC_STARTSTOP = 30;

        // Registry key /value - Port.
        public const string REGKEY_PORT = @"Port";
       #endregion Common constants

       #region DataLink service registry paths and keys
        // Registry path - DataLink, DataLinkCommConf.
        public const string REGPATH_DATALINKSVC_COMMCONF = @"software\MelvitiaLoggers\DataLinkSvc\DataLinkCommConf";

        // Registry path - DataLink, HttpServer.
        public const string REGPATH_DATALINKSVC_HTTPSERVER = @"software\MelvitiaLoggers\DataLinkSvc\HttpServer";

        // Registry path - DataLink, DbConnPars.
        public const string REGPATH_DATALINKSVC_DBCONNPARS = @"software\MelvitiaLoggers\DatalinkSvc\DbConnPars";

        // Registry key/value - DeviceServerPort.
        public const string REGKEY_DATALINKSVC_DEVICESERVERPORT = @"DeviceServerPort";

        // Registry key/value - ProgramServerMaxStartAttempts.
        public const string REGKEY_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS = @"ProgramServerMaxStartAttempts";
        public const string REGVAL_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS = "3";

        // Registry key/value - ProgramServerPortRangeFrom.
        public const string REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM = @"ProgramServerPortRangeFrom";
        public const string REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM = "50110";

        // Registry key/values - ProgramServerPortRangeTo.
        public const string REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGETO = @"ProgramServerPortRangeTo";
        public const string REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGETO = "50199";

        // Registry key/value - ClientConnectionHealthCheckDelayInMs.
        public const string REGKEY_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS = @"ClientConnectionHealthCheckDelayInMs";
        public const string REGVAL_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS = "1000";

        // Registry key/value - DataFilesRootDir
        public const string REGKEY_DATALINKSVC_DATAFILESROOTDIR = @"DataFilesRootDir";
        public const string REGVAL_DATALINKSVC_DATAFILESROOTDIR_SUBDIR = @"Cometloggers\Datalink\";
        #endregion DataLink service registry paths and keys

       #region Soap service registry paths and keys
        // Registry path - Server, HttpServer.
        public const string REGPATH_SOAPSVC_HTTPSERVER = @"software\MelvitiaLoggers\DldbSoapServer\HttpServer";

        // Registry path - Server, DbConnPars.
        public const string REGPATH_SOAPSVC_DBCONNPARS = @"software\MelvitiaLoggers\DldbSoapServer\DbConnPars";

        // Registry path - Server, Processor.
        public const string REGPATH_SOAPSVC_PROCESSOR = @"software\MelvitiaLoggers\DldbSoapServer\Processor";

        // Registry path - Server, Licence.
        public const string REGPATH_SOAPSVC_LICENCE = @"software\MelvitiaLoggers\DldbSoapServer\Licence";

        // Registry key/value - MaxStoreDBAttempts.
        public const string REGKEY_SOAPSVC_MAXSTOREDBATTEMPTS = @"MaxStoreDbAttempts";
        public const string REGVAL_SOAPSVC_MAXSTOREDBATTEMPTS = "5";

        // Registry key/value - MaxWaitingMsgs.
        public const string REGKEY_SOAPSVC_MAXWAITINGMSGS = @"MaxWaitingMsgs";
        public const string REGVAL_SOAPSVC_MAXWAITINGMSGS = "1000";

        // Registry key/value - ThreadCnt.
        public const string REGKEY_SOAPSVC_THREADCNT = @"ThreadCnt";
        public const string REGVAL_SOAPSVC_THREADCNT = "8";

        // Registry key/value -Exp
        public const string REGKEY_SOAPSVC_LICENCE_EXP = @"tzpzfnxs";
        #endregion Soap service paths and keys

        #region Alarm Notification service paths and keys
        // Registry path - AlarmNotificationService, HttpServer.
        public const string REGPATH_ALARMNTFRSVC_HTTPSERVER = @"software\MelvitiaLoggers\DldbAlarmNotifier\HttpServer";

        // Registry path - AlarmNotificationService, DbConnPars.
        public const string REGPATH_ALARMNTFRSVC_DBCONNPARS = @"software\MelvitiaLoggers\DldbAlarmNotifier\DbConnPars";

        // Registry path - AlarmNotificationService, SendersConf.
        public const string REGPATH_ALARMNTFRSVC_SENDERSCONF = @"software\MelvitiaLoggers\DldbAlarmNotifier\SendersConfs";

        // Registry key/value - SmsSenderPort.
        public const string REGKEY_ALARMNTFRSVC_SMSSENDERPORT = @"SmsSenderPort";
        public const string REGVAL_ALARMNTFRSVC_SMSSENDERPORT = "50001";

        // Registry key/value - SmsSender.LogEnabled.
        public const string REGKEY_ALARMNTFRSVC_SMSLOGENABLED = @"SmsLogEnabled";
        public const string REGVAL_ALARMNTFRSVC_SMSLOGENABLED = "1";

        // Registry key/value - SmsSender.LogFolder.
        public const string REGKEY_ALARMNTFRSVC_SMSLOGFOLDER = @"SmsLogFolder";
        public const string REGVAL_ALARMNTFRSVC_SMSLOGFOLDER = @"";

        // Registry key/value - EmailSenderPort.
        public const string REGKEY_ALARMNTFRSVC_EMAILSENDERPORT = @"EmailSenderPort";
        public const string REGVAL_ALARMNTFRSVC_EMAILSENDERPORT = "50002";

        // Registry key/value - EmailSender.LogEnabled
        public const string REGKEY_ALARMNTFRSVC_EMAILLOGENABLED = @"EmailLogEnabled";
        public const string REGVAL_ALARMNTFRSVC_EMAILLOGENABLED = "1";

        // Registry key/value - EmailSender.LogFolder
        public const string REGKEY_ALARMNTFRSVC_EMAILLOGFOLDER = @"EmailLogFolder";
        public const string REGVAL_ALARMNTFRSVC_EMAILLOGFOLDER = @"";

        // Service program name.
        public const string SMS_SVC_PROGNAME = @"SmsSenderService";

        // Service friendly name.
        public const string SMS_SVC_FRIENDLY_NAME = @"SMS Sender service";

        // Service program name.
        public const string EMAIL_SVC_PROGNAME = @"EmailSenderService";

        // Service friendly name.
        public const string EMAIL_SVC_FRIENDLY_NAME = @"Email Sender service";
        #endregion Alarm notification service paths and keys
    }
}
