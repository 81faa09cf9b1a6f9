/*
 * Drives a setup-wizard page that writes registry settings for three Windows services, restarts
 * them, and reports whether each one is ready. The page gates the services in a fixed order: SOAP
 * server first, then Datalink, then Alarm Notifier. Each stage can only be prepared once the
 * stages before it pass. CheckerWorker re-reads the registry and service states, sets the page's
 * Is*Prepared flags and status texts, mirrors the results into the shared mainWindowVM.Parameters,
 * and rebuilds the Steps list. The three Configure*Worker classes stop a service, write its keys
 * through the shared base helpers, and start it again. The same workers run from the page's
 * commands, or all in a row, without a background worker, from RunAuto.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.ServiceProcess;
using System.IO;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Microsoft.Win32;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// Holds the per-service state that the view binds to. The page's Is*Prepared flags are reset
    /// and set only by CheckerWorker; the commands and RunAuto decide what to do next by reading
    /// those flags.
    /// </summary>
    class ConfigureServicesPageVM : WizardPageVM
    {

        #region FIELDS ----------------------------------------------------------

        /// <summary>
        /// Backing flag for IsSoapSrvPrepared; the finally block of CheckerWorker reads this field
        /// directly, so it must stay in step with the property.
        /// </summary>
        bool isSoapSrvPrepared = false;
        /// <summary>
        /// Status text shown next to the SOAP task; it starts null and is filled by CheckerWorker
        /// on each check.
        /// </summary>
        string soapSrvText = null;
        /// <summary>
        /// Localized task caption; it is read-only and used as StepInfo.Task when the Steps list is
        /// rebuilt.
        /// </summary>
        string soapSrvTask = LocalStr.ConfigureAndStartSOAPService;

        /// <summary>
        /// Backing flag for IsDatalinkSvcPrepared, written through the property so that change
        /// notifications fire.
        /// </summary>
        bool isDatalinkSvcPrepared = false;
        /// <summary>
        /// Status text for the Datalink stage; it stays at a "waiting" message until the SOAP stage
        /// passes the check.
        /// </summary>
        string datalinkSvcText = null;
        /// <summary>
        /// Localized task caption for the Datalink step.
        /// </summary>
        string datalinkSvcTask = LocalStr.ConfigureandstartDatalinkService; 

        /// <summary>
        /// Backing flag for IsAlrmNtfrSvcPrepared, the last of the three gates checked by
        /// CanMoveNext.
        /// </summary>
        bool isAlrmNtfrSvcPrepared = false;
        /// <summary>
        /// Status text for the Alarm Notifier stage; it waits on both earlier stages before it can
        /// show a real result.
        /// </summary>
        string alrmNtfrSvcText = null;
        /// <summary>
        /// Localized task caption for the Alarm Notifier step.
        /// </summary>
        string alrmNtfrTask = LocalStr.ConfigureandstartAlarmNotifierService; 
        #endregion

        #region CONSTRUCTORS ---------------------------------------------------
        public ConfigureServicesPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            // The view is created and its DataContext is set to this page, so the view's bindings
            // resolve against the properties below.
            View = new Views.Pages.ConfigureServicesPageView();
            View.DataContext = this;
            // Commands are assigned only here; until this call the command properties are null.
            InitCmds();
        }

        #endregion

        #region PROPERTIES -----------------------------------------------------

        #region NEEDED FOR TEH BASE CLASS
        public override string PageTitle
        {
            // Localized page title; it is a fixed string, not tied to progress.
            get { return LocalStr.ConfigureSOAPServiceAlarmNotifierServiceAndDatalinkService; }
        }
        public override bool CanMoveNext
        {
            // The wizard can advance only once all three stages have passed the checker; any one
            // false flag blocks Next.
            get { return IsSoapSrvPrepared && IsDatalinkSvcPrepared && IsAlrmNtfrSvcPrepared; }
        } 
        #endregion

        #region InSOAP service
        public bool IsSoapSrvPrepared 
        {
            get { return isSoapSrvPrepared; }
            // Every flag setter also calls UpdateDependedProperties, because the CanPrepare*
            // properties and CanMoveNext are computed from these flags and raise no notifications
            // of their own.
            set { isSoapSrvPrepared = value; OnPropertyChanged("IsSoapSrvPrepared"); UpdateDependedProperties(); }
        }
        public string SoapSrvTask { get { return soapSrvTask; } }
        public string SoapSrvText
        {
            get { return soapSrvText; }
            // Setting the text raises a change notification so the bound status label updates; the
            // Steps list is not refreshed here, only in CheckerWorker.
            set { soapSrvText = value; OnPropertyChanged("SoapSrvText"); }
        }
        public bool CanPrepareSoapSrv
        {
            // The SOAP stage has no prerequisite, so it can be prepared whenever it is not yet
            // prepared.
            get { return !IsSoapSrvPrepared;  }
        }
        /// <summary>
        /// Filled from the registry by CheckerWorker and copied into Parameters.SoapSvcPort only
        /// after the service is confirmed running; it raises no change notification.
        /// </summary>
        public int SoapSrvPort { get; set; } 
        #endregion

        #region Datalink service
        public bool IsDatalinkSvcPrepared
        {
            get { return isDatalinkSvcPrepared; }
            // Like the SOAP flag, this setter refreshes all derived Can* properties so the command
            // buttons re-evaluate.
            set { isDatalinkSvcPrepared = value; OnPropertyChanged("IsDatalinkSvcPrepared"); UpdateDependedProperties(); }

        }
        public string DatalinkSvcTask { get { return datalinkSvcTask; } }
        public string DatalinkSvcText
        {
            get { return datalinkSvcText; }
            // Status text for the Datalink stage, bound by the view.
            set { datalinkSvcText = value; OnPropertyChanged("DatalinkSvcText"); }
        }
        public bool CanPrepareDatalinkSvc
        {
            // Datalink needs the SOAP stage done first. For example, SOAP=true and Datalink=false
            // gives true; SOAP=false gives false whatever Datalink is.
            get { return IsSoapSrvPrepared && !IsDatalinkSvcPrepared; }
        }
        /// <summary>
        /// Diagnostic HTTP port read by CheckerWorker from the DataLinkSvc HttpServer key.
        /// </summary>
        public int DatalinkSvcDiagPort { get; set; }
        /// <summary>
        /// Device-server port read by CheckerWorker from the DataLinkCommConf key.
        /// </summary>
        public int DatalinkSvcDevSrvPort { get; set; }
        
        #endregion

        #region AlarmNotifier service
        public bool IsAlrmNtfrSvcPrepared 
        {
            get { return isAlrmNtfrSvcPrepared; }
            // The last flag; setting it also raises the CanMoveNext change through
            // UpdateDependedProperties.
            set { isAlrmNtfrSvcPrepared = value; OnPropertyChanged("IsAlrmNtfrSvcPrepared"); UpdateDependedProperties(); }
        }
        public string AlrmNtfrTask { get { return alrmNtfrTask; } }
        public string AlrmNtfrSvcText
        {
            get { return alrmNtfrSvcText; }
            // Status text for the Alarm Notifier stage, bound by the view.
            set { alrmNtfrSvcText = value; OnPropertyChanged("AlrmNtfrSvcText"); }
        }
        public bool CanPrepareAlrmNtfrSvc
        {
            // The Alarm Notifier stage needs both earlier flags true and its own flag false, which
            // gives the strict SOAP, then Datalink, then Alarm Notifier order.
            get { return IsSoapSrvPrepared && IsDatalinkSvcPrepared && !IsAlrmNtfrSvcPrepared; }
        }
        /// <summary>
        /// Filled by CheckerWorker and copied into Parameters.AlarmNtfrSvcPort once the service is
        /// confirmed running.
        /// </summary>
        public int AlrmNtfrSvcDiagPort { get; set; }       
        #endregion

        #endregion

        #region COMMANDS -------------------------------------------------------
        public RelayCommand RefreshCmd { get; private set; }
        public RelayCommand PrepareSoapSrvCmd { get; private set; }
        public RelayCommand PrepareDatalinkSvcCmd { get; private set; }
        public RelayCommand PrepareAlrmNtfrSvcCmd { get; private set; } 
        #endregion

        #region METHODS --------------------------------------------------------

        /// <summary>
        /// Init all commands
        /// </summary>
        public void InitCmds()
        {
            // Refresh just re-runs OnEnter, which is the checker; it is disabled while the main
            // window reports busy.
            RefreshCmd = new RelayCommand(
                    o => { OnEnter(); },
                    o => { return !mainWindowVM.IsBusy; });

            // Each Prepare command is enabled only when the window is idle and its stage's
            // CanPrepare* gate is open, so the user cannot skip ahead in the service order.
            PrepareSoapSrvCmd = new RelayCommand(
                    o => { DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new ConfigureSoapSvcWorker()); }, 
                    o => { return !mainWindowVM.IsBusy && CanPrepareSoapSrv; });

            // Datalink preparation is unavailable until the checker has marked the SOAP stage as
            // prepared.
            PrepareDatalinkSvcCmd = new RelayCommand(
                    o => { DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new ConfigureDatalinkSvcWorker()); },
                    o => { return !mainWindowVM.IsBusy && CanPrepareDatalinkSvc; });

            // Alarm Notifier preparation is unavailable until both earlier stages are marked
            // prepared.
            PrepareAlrmNtfrSvcCmd = new RelayCommand(
                    o => { DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new ConfigureAlarmNtfrSvcWorker()); },
                    o => { return !mainWindowVM.IsBusy && CanPrepareAlrmNtfrSvc; });
        }

        public override void OnEnter()
        {
            // Entering the page does no configuring; it only runs CheckerWorker, which resets and
            // then re-derives every flag and status text from the registry and the service states.
            DoAsynchBaseWorkerCompleted(new CheckerWorker());
        }

        /// <summary>
        /// This method is called after the each worker that prepares the relevant Service is completed.
        /// </summary>
        public void UpdateDependedProperties()
        {
            // All four derived properties are raised at once, because any one flag change can open
            // or close several gates.
            OnPropertyChanged("CanPrepareSoapSrv");
            OnPropertyChanged("CanPrepareAlrmNtfrSvc");
            OnPropertyChanged("CanPrepareDatalinkSvc");
            OnPropertyChanged("CanMoveNext");
        }

        /// <summary>
        /// Runs the whole page synchronously on the calling thread by calling DoWorker directly,
        /// with the page as the argument; an exception thrown by a configure worker propagates out
        /// of RunAuto.
        /// </summary>
        public override void RunAuto()
        {
            // A single checker instance is reused for the first check and for every re-check after
            // each configure step.
            var checker = new CheckerWorker();
            // The first check sets the flags, which then decide which configure steps are still
            // needed.
            checker.DoWorker(null, new DoWorkEventArgs(this));

            // The SOAP service is configured only when it is not already prepared.
            if (CanPrepareSoapSrv)
            {
                (new ConfigureSoapSvcWorker()).DoWorker(null, new DoWorkEventArgs(this));
                // The check is re-run after configuring so that the flags reflect the real
                // registry and service state, not just the fact that the worker returned.
                checker.DoWorker(null, new DoWorkEventArgs(this));
            }

            // Stops here if SOAP still fails the check; the later stages' CanPrepare gates would
            // be false anyway.
            if (!IsSoapSrvPrepared)
                return;

            // Datalink is configured only if the re-check left SOAP prepared and Datalink not.
            if (CanPrepareDatalinkSvc)
            {                
                (new ConfigureDatalinkSvcWorker()).DoWorker(null, new DoWorkEventArgs(this));
                // Re-checks so that IsDatalinkSvcPrepared reflects the outcome before the last
                // stage is considered.
                checker.DoWorker(null, new DoWorkEventArgs(this));
            }

            // Leaves the Alarm Notifier untouched when Datalink did not pass.
            if (!IsDatalinkSvcPrepared)
                return;

            // Last stage; configured only when both earlier flags are true.
            if (CanPrepareAlrmNtfrSvc)
            {
                (new ConfigureAlarmNtfrSvcWorker()).DoWorker(null, new DoWorkEventArgs(this));
                // A final check refreshes the flags, texts and Steps so that CanMoveNext reflects
                // the finished run.
                checker.DoWorker(null, new DoWorkEventArgs(this));
            }
        }
        #endregion

        #region WORKERS --------------------------------------------------------
        /// <summary>
        /// Base class for workers that update the microservices
        /// </summary>
        public abstract class ConfigureServicesBaseWorker : BaseWorker
        {
            /// <summary>
            /// Reads Database installation date from registry
            /// </summary>
            /// <param name="rk">Registry</param>
            /// <returns>Database installation date</returns>
            protected static DateTime ReadDbManagerInstallDateFromRegitry(RegistryKey rk)
            {
                // Every failure, including a missing subkey (OpenSubKey returns null, so GetValue
                // throws) or a non-hex string, is caught below and rethrown as one localized
                // message holding the inner message.
                try
                {
                    string instDateHexString;

                    using (var subKey = rk.OpenSubKey(@"software\PeldaZo\Database Administration Utility\MainForm"))
                    {
                        // A value that is not a string makes this cast throw, which also ends up
                        // in the wrapped exception.
                        instDateHexString = (string)subKey.GetValue("Environment");
                    }

                    // A missing value name gives null, which is turned into an exception here so
                    // it follows the same error path.
                    if (instDateHexString == null)
                        throw new Exception("NULL read from registry");

                    //Convert to int
                    var dateInt = int.Parse(instDateHexString, System.Globalization.NumberStyles.HexNumber);

                    //Convert to DateTime
                    return DateTime.FromOADate(dateInt);
                }
                catch (Exception ex)
                {
                    // Only ex.Message is kept; the original exception is not attached as the inner
                    // exception.
                    throw new Exception(String.Format(LocalStr.FMT_UnabletoreadtriallicensinginfoforDBManagerfromregistryX1, ex.Message));
                }
            }

            /// <summary>
            /// Encrypts the SOAP service trial expiration date
            /// </summary>
            /// <param name="SoapSrvExpDate">Expiration date to encrypt</param>
            /// <returns>Encrypted date, 8 bytes</returns>
            protected static byte[] EncSoapSvcTrialExpDate(DateTime SoapSrvExpDate)
            {
                // The date becomes an OLE Automation double; BitConverter turns the double into
                // exactly 8 bytes in the machine's byte order.
                byte[] tmpA = BitConverter.GetBytes(SoapSrvExpDate.ToOADate()); //It is always 8 bytes
                // Output buffer for the DES call; its size matches the single 8-byte block.
                byte[] decodedCryptDate = new byte[8];

                //The encrype and decrypt methods work on 8 byte blocks only.
                //Luckely the size of the double is 8 bytes.
                IcsDES.DES(tmpA, decodedCryptDate, Consts.SOAP_SVC_TRIAL_CRYPT_KEY, true);

                // The bytes are returned raw; callers must encode them if they need text.
                return decodedCryptDate;
            }
            /// <summary>
            /// Write Db parameters into the registry
            /// </summary>
            /// <param name="vm">Page view model holding the parameters to write</param>
            /// <param name="rk">Registry base key</param>
            /// <param name="subKey">Sub key to write into</param>
            /// <param name="svcFriendlyName">Service name used in error messages</param>
            protected static void WriteConnPars(ConfigureServicesPageVM vm, RegistryKey rk, string subKey, string svcFriendlyName)
            {
                // Any registry failure is rethrown with the service's friendly name so the user
                // can see which service failed.
                try
                {
                    // CreateSubKey opens the key or creates it if missing, so a fresh machine
                    // needs no existing key.
                    using (var subK = rk.CreateSubKey(subKey))
                    {
                        // Every value is written as a string; CheckWriterConnPars compares these
                        // same strings one by one, so both methods must change together.
                        subK.SetValue(Consts.REGKEY_DRIVERID, Consts.REGVAL_DRIVERID_MSSQL, RegistryValueKind.String);
                        // The server string is "localhost-constant,port". For example, instance
                        // port 1433 gives the LOCALHOST constant followed by ",1433".
                        subK.SetValue(Consts.REGKEY_SERVER, string.Format("{0},{1}", Consts.LOCALHOST, vm.mainWindowVM.Parameters.InstanceInfo.Port), RegistryValueKind.String);
                        // The OS-authentication switch is set off, so the services use the writer
                        // user and password below.
                        subK.SetValue(Consts.REGKEY_OSAUTH, Consts.REGVAL_OSAUTH_NO, RegistryValueKind.String);
                        subK.SetValue(Consts.REGKEY_USER, Consts.WRITER, RegistryValueKind.String);
                        // The stored password is the output of EncDecConnParsRegistryPwd on
                        // Parameters.WriterPwd; the checker recomputes the same value to compare.
                        subK.SetValue(Consts.REGKEY_PWD, CommonHelper.EncDecConnParsRegistryPwd(vm.mainWindowVM.Parameters.WriterPwd), RegistryValueKind.String);
                        subK.SetValue(Consts.REGKEY_DB, Consts.DATABASE, RegistryValueKind.String);
                    }
                }
                catch (Exception ex)
                {
                    // The format takes the friendly name and the inner message.
                    throw new Exception(String.Format(LocalStr.FMT_ConfiguringX1DBconnectionparametersfailedX2, svcFriendlyName, ex.Message));
                }
            }

            /// <summary>
            /// Write http port into the registry
            /// </summary>
            /// <param name="rk">Registry base key</param>
            /// <param name="subKey">Sub key to write into</param>
            /// <param name="key">Value name of the port</param>
            /// <param name="possiblePorts">Ports the service may use</param>
            /// <param name="svcFriendlyName">Service name used in error messages</param>
            protected static void WriteHttpPort(RegistryKey rk, string subKey, string key, int[] possiblePorts, string svcFriendlyName)
            {
                //Try the old port
                int newPort = -1;
                // Starts true so that any path that does not confirm the old port falls back to
                // choosing from possiblePorts.
                bool portReadingFailed = true;

                // The outer try only guards port selection; registry write errors are handled
                // separately below with a different message.
                try
                {
                    // Errors while reading the old port are swallowed, because a missing or
                    // unreadable value just means a new port is chosen.
                    try
                    {
                        using (var subK = rk.OpenSubKey(subKey))
                        {
                            // A missing subkey is not an error; the flag stays true and a port is
                            // picked from the list.
                            if (subK != null)
                            {
                                // A missing or non-numeric value fails TryParse. For example,
                                // "abc" leaves the flag true, so selection falls through to
                                // possiblePorts.
                                if (Int32.TryParse((string)subK.GetValue(key), out newPort))
                                {
                                    //Try the old port
                                    newPort = CommonHelper.GetAvailPort(new int[]{newPort});
                                    
                                    //See if the old port is among the prescribed ones
                                    if (possiblePorts.Any( x => x == newPort))
                                    {
                                        // The previous port is reused only if the result of
                                        // GetAvailPort for it is also one of the allowed ports.
                                        portReadingFailed = false;
                                    }
                                    else
                                    {
                                        // A stored port outside the allowed set is discarded, even
                                        // if it is otherwise usable.
                                        portReadingFailed = true;
                                    }

                                }
                            }
                        }
                    }
                    catch // in this case the portReadingFailed remainss true    
                    {}

                    //If port not found earlier
                    if (portReadingFailed)
                    {
                        // Runs whenever the old port could not be confirmed; an exception from
                        // GetAvailPort is replaced below by a "no available port" message.
                        newPort = CommonHelper.GetAvailPort(possiblePorts);
                    }            
                }
                catch
                {
                    // Only the friendly name goes into the message; the cause from GetAvailPort is
                    // dropped.
                    throw new Exception(String.Format(LocalStr.FMT_NoavailableportfoundforX1, svcFriendlyName));
                }

                //write key-value pair
                try
                {
                    // Reopens the key for writing with CreateSubKey, which also creates it when
                    // the read path found no subkey.
                    using (var subK = rk.CreateSubKey(subKey))
                    {
                        // The int port is written as a String value, so it is stored as its
                        // decimal text, which is what CheckHttpPort and the TryParse above expect.
                        subK.SetValue(key, newPort, RegistryValueKind.String);
                    }
                }
                catch (Exception ex)
                {
                    // A write failure reports the friendly name and the registry error message.
                    throw new Exception(String.Format(LocalStr.ConfiguringX1listeningportfailedX2, svcFriendlyName, ex.Message));
                }
            }

            /// <summary>
            /// Checks whether the writer connection parameters are stored OK in the registry
            /// </summary>
            /// <param name="rk">Registry base key</param>
            /// <param name="subKey">Sub key to check</param>
            /// <param name="parameters">parameters to check</param>
            /// <returns>True if stored OK. False otherwise</returns>
            protected static bool CheckWriterConnPars(RegistryKey rk, string subKey, Parameters parameters)
            {
                // Opened read-only; a missing subkey simply means not configured.
                using (var subK = rk.OpenSubKey(subKey, false))
                {
                    if (subK == null)
                        return false;

                    // Each GetValue uses "" as the default, so a missing value fails its
                    // comparison instead of throwing; a value of another registry type would make
                    // the string cast throw.
                    if ((string)subK.GetValue(Consts.REGKEY_DRIVERID, "") != Consts.REGVAL_DRIVERID_MSSQL)
                        return false;

                    // Must match the exact "host,port" string written by WriteConnPars; a change
                    // of the instance port makes this fail, and the service then needs preparing
                    // again.
                    if ((string)subK.GetValue(Consts.REGKEY_SERVER, "") != string.Format("{0},{1}", Consts.LOCALHOST, parameters.InstanceInfo.Port))
                        return false;

                    if ((string)subK.GetValue(Consts.REGKEY_OSAUTH, "") != Consts.REGVAL_OSAUTH_NO)
                        return false;

                    if ((string)subK.GetValue(Consts.REGKEY_USER, "") != Consts.WRITER)
                        return false;

                    // The expected password string is recomputed from Parameters.WriterPwd, so a
                    // changed writer password invalidates the stored settings.
                    if ((string)subK.GetValue(Consts.REGKEY_PWD, "") != CommonHelper.EncDecConnParsRegistryPwd(parameters.WriterPwd))
                        return false;

                    if ((string)subK.GetValue(Consts.REGKEY_DB, "") != Consts.DATABASE)
                        return false;
                }

                // Reached only when all six values match what WriteConnPars writes.
                return true;
            }

            /// <summary>
            /// Checks whether the port is stored OK in the registry
            /// </summary>
            /// <param name="rk">Registry base key</param>
            /// <param name="subKey">Sub key to check</param>
            /// <param name="key">Value name of the port</param>
            /// <param name="possiblePorts">Ports the service may use</param>
            /// <param name="port">The stored port</param>
            /// <returns>True if stored OK. False otherwise</returns>
            protected static bool CheckHttpPort(RegistryKey rk, string subKey, string key, int[] possiblePorts, out int port)
            {
                // -1 is the result on every false return; a real port is assigned only on success.
                port = -1;

                // If there is the key
                string portAsStr;
                // Opened read-only; the checker's catch turns any exception here into "not
                // prepared".
                using (var subK = rk.OpenSubKey(subKey, false))
                {
                    // The port must be stored as a string value, matching how WriteHttpPort writes
                    // it.
                    portAsStr = (string)subK.GetValue(key);
                    if (portAsStr == null)
                        return false;

                    // Check whetherit is a valid number
                    int tmpPort;
                    // For example, "8080" parses to 8080, while an empty or non-numeric string
                    // fails here.
                    if (!Int32.TryParse(portAsStr, out tmpPort))
                    {
                        return false;
                    }

                    //Check that it in the list of expected ports.
                    if (!possiblePorts.Any(x => x == tmpPort))
                    {
                        // A parsed port outside possiblePorts counts as not configured, which
                        // sends the service back through WriteHttpPort.
                        return false;
                    }

                    //Get the value
                    port = tmpPort;
                }

                // Success leaves port set to the stored value, which the checker copies into the
                // view model.
                return true;
            }

            /// <summary>
            /// Gets the service state as it is in the services list
            /// </summary>
            /// <param name="svcProgName">Service executable name, e.g. "dldbsoapsrv"</param>
            /// <returns>Service state in text format</returns>
            protected static bool CheckSvcRunning(string svcProgName, out string text)
            {
                // Empty on success; on failure it holds a user-facing reason that the checker
                // shows as the stage's status.
                text = "";

                try
                {
                    // Any state other than Running, such as stopping or paused, counts as not
                    // started.
                    if (ServiceHelper.GetServiceState(svcProgName) != ServiceBaseState.Running)
                    {
                        text = LocalStr.NotStarted;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // A failed state query, for example an unknown service name, is reported with
                    // its message rather than being thrown.
                    text = String.Format(LocalStr.FMT_CannotobtainservicestateX1, ex.Message);
                    return false;
                }

                return true;
            }
       }

        /// <summary>
        /// Worker that checks the state of the preparation of all three servers
        /// </summary>
        public class CheckerWorker : ConfigureServicesBaseWorker
        {
            /// <summary>
            /// Runs the three stage checks in order and returns at the first failure, so later
            /// stages keep their "waiting" or "not configured" text and false flags; the finally
            /// block still rebuilds Steps.
            /// </summary>
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                //--------------------------------------------------------------

                var vm = (ConfigureServicesPageVM)e.Argument;

                // The try/finally ensures the Steps list is rebuilt from the current texts and
                // flags on every exit, including the many early returns.
                try
                {
                    //----------------------------------------------------------
                    // INIT
                    //----------------------------------------------------------

                    // Clear all parameters we want to check now
                    vm.mainWindowVM.Parameters.ClearParsAboutServices();

                    // Clear the statuses
                    vm.IsSoapSrvPrepared = vm.IsDatalinkSvcPrepared = vm.IsAlrmNtfrSvcPrepared = false;

                    // Clear the results, and set them up to the first which is soap service
                    vm.SoapSrvText       = LocalStr.Notconfigured;
                    // Both later stages start as waiting on SOAP; their texts move forward only as
                    // earlier stages pass.
                    vm.DatalinkSvcText   = vm.AlrmNtfrSvcText    = LocalStr.WaitingforSOAPServerpreparation;

                    //----------------------------------------------------------
                    // Datalogger database soap server service
                    //----------------------------------------------------------
                    try
                    {
                        // Get registry base using system variant of opening
                        using (var rkSoap = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                        {
                            // Check writer connection parameters
                            if (!CheckWriterConnPars(rkSoap, @"software\PeldaZo\DldbSoapServer\DbConnPars", vm.mainWindowVM.Parameters))
                                return;

                            // Check listening port
                            int port;
                            // The SOAP port must be stored and allowed; failing this leaves
                            // SoapSrvText at "not configured".
                            if (!CheckHttpPort(rkSoap, @"software\PeldaZo\DldbSoapServer\HttpServer", Consts.REGKEY_PORT, Consts.SOAPSVC_POSSIBLE_PORTS, out port))
                                return;
                            // Kept on the page now but copied to Parameters only after the service
                            // is also found running.
                            vm.SoapSrvPort = port;

                            // Check processor section
                            using (var subK = rkSoap.OpenSubKey(@"software\PeldaZo\DldbSoapServer\Processor", false))
                            {
                                // The processor values must equal the constants that
                                // ConfigureSoapSvcWorker writes; a missing subkey makes subK null,
                                // the access throws, and the catch below treats it as not
                                // prepared.
                                if ((string)subK.GetValue(Consts.REGKEY_SOAPSVC_MAXSTOREDBATTEMPTS, "") != Consts.REGVAL_SOAPSVC_MAXSTOREDBATTEMPTS)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_SOAPSVC_MAXWAITINGMSGS, "") != Consts.REGVAL_SOAPSVC_MAXWAITINGMSGS)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_SOAPSVC_THREADCNT, "") != Consts.REGVAL_SOAPSVC_THREADCNT)
                                    return;
                            }
                        }
                    }
                    catch
                    {
                        // Any registry exception simply ends the check with the SOAP stage
                        // unprepared.
                        return;
                    }

                    // If the Port and connection parameters are well in the registry we can check the service state
                    string text;
                    // The service state is checked only after the registry settings pass; a
                    // stopped service shows its reason text instead of "not configured".
                    if (!CheckSvcRunning(Consts.SOAP_SVC_PROGNAME, out text))
                    {
                        vm.SoapSrvText = text;
                        return;
                    }

                    //after passing all these the service is OK
                    vm.IsSoapSrvPrepared = true;
                    // Results are mirrored into the shared Parameters, which was cleared at the
                    // start of this check.
                    vm.SoapSrvText = LocalStr.Prepared;
                    vm.mainWindowVM.Parameters.IsSoapSvcPrepared = true;
                    // The SOAP port reaches Parameters only on full success.
                    vm.mainWindowVM.Parameters.SoapSvcPort = vm.SoapSrvPort;

                    //----------------------------------------------------------
                    // Datalink service
                    //----------------------------------------------------------
                    vm.DatalinkSvcText = LocalStr.Notconfigured;
                    // SOAP has passed, so Datalink becomes the current stage and the Alarm
                    // Notifier now waits on Datalink.
                    vm.AlrmNtfrSvcText = LocalStr.WaitingforDatalinkServiceconfiguration;

                    // The Datalink stage uses the same pattern: registry first, then service
                    // state, with any exception meaning not prepared.
                    try
                    {
                        // Get registry base using system variant of opening
                        using (var rkDatalink = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                        {
                            // Check writer connection parameters
                            if (!CheckWriterConnPars(rkDatalink, @"software\PeldaZo\DatalinkSvc\DbConnPars", vm.mainWindowVM.Parameters))
                                return;

                            // Check diag http port
                            int port;
                            // The diagnostic port is read from the HttpServer subkey with the
                            // standard port value name.
                            if (!CheckHttpPort(rkDatalink, @"software\PeldaZo\DataLinkSvc\HttpServer", Consts.REGKEY_PORT, Consts.DATALINKSVC_DIAG_POSSIBLE_PORTS, out port))
                                return;
                            // The diagnostic port is stored on the page; it reaches Parameters
                            // only once the service is running.
                            vm.DatalinkSvcDiagPort = port;

                            // Check devserver http port
                            if (!CheckHttpPort(rkDatalink, @"software\PeldaZo\DataLinkSvc\DataLinkCommConf", Consts.REGKEY_DATALINKSVC_DEVICESERVERPORT, Consts.DATALINKSVC_DEVSRV_POSSIBLE_PORTS, out port))
                                return;
                            // The same out variable is reused, now holding the device-server port
                            // from DataLinkCommConf.
                            vm.DatalinkSvcDevSrvPort = port;

                            // Check other parameters
                            using (var subK = rkDatalink.CreateSubKey(@"software\PeldaZo\DataLinkSvc\DataLinkCommConf"))
                            {
                                // CreateSubKey opens the key, creating it if absent; a newly
                                // created key has no values, so the "" defaults fail these
                                // comparisons.
                                if ((string)subK.GetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS, "") != Consts.REGVAL_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM, "") != Consts.REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGETO, "") != Consts.REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGETO)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS, "") != Consts.REGVAL_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS)
                                    return;
                                // The expected data folder is rebuilt from the machine's
                                // common-documents folder, with a trailing separator, and must
                                // match the string ConfigureDatalinkSvcWorker writes.
                                if ((string)subK.GetValue(Consts.REGKEY_DATALINKSVC_DATAFILESROOTDIR, "") != Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"PeldaZo\Datalink\"))
                                    return;
                            }
                        }
                    }
                    catch
                    {
                        // Registry problems leave the Datalink stage "not configured" and the
                        // Alarm Notifier waiting.
                        return;
                    }

                    // If the Port and connection parameters are well in the registry we can check the service state
                    if (!CheckSvcRunning(Consts.DATALINK_SVC_PROGNAME, out text))
                    {
                        // A stopped or unreadable service shows its reason as the Datalink status.
                        vm.DatalinkSvcText = text;
                        return;
                    }

                    //after passing all these the service is OK
                    vm.IsDatalinkSvcPrepared = true;
                    vm.DatalinkSvcText = LocalStr.Prepared;
                    vm.mainWindowVM.Parameters.IsDatalinkSvcPrepared = true;
                    // Both Datalink ports are published to Parameters only after the service is
                    // confirmed running.
                    vm.mainWindowVM.Parameters.DatalinkSvcDevSrvPort = vm.DatalinkSvcDevSrvPort;
                    vm.mainWindowVM.Parameters.DatalinkSvcDiagPort   = vm.DatalinkSvcDiagPort;

                    //----------------------------------------------------------
                    // Datalogger database alarm notifier service
                    //----------------------------------------------------------
                    vm.AlrmNtfrSvcText = LocalStr.Notconfigured;

                    // The final stage follows the same checks against the DldbAlarmNotifier keys.
                    try
                    {
                        // Get registry base using system variant of opening
                        using (var rkAlrmNtfr = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                        {

                            // Check writer connection parameters
                            if (!CheckWriterConnPars(rkAlrmNtfr, @"software\PeldaZo\DldbAlarmNotifier\DbConnPars", vm.mainWindowVM.Parameters))
                                return;

                            // Check diag http port
                            int port;
                            // Only one port is checked for this service; it is published as
                            // AlarmNtfrSvcPort.
                            if (!CheckHttpPort(rkAlrmNtfr, @"software\PeldaZo\DldbAlarmNotifier\HttpServer", Consts.REGKEY_PORT, Consts.ALARMNTFRSVC_POSSIBLE_PORTS, out port))
                                return;
                            // Stored on the page until the service state check passes.
                            vm.AlrmNtfrSvcDiagPort = port;


                            // Check other parameters
                            using (var subK = rkAlrmNtfr.CreateSubKey(@"software\PeldaZo\DldbAlarmNotifier\SendersConfs"))
                            {
                                // Each sender setting must equal the constant
                                // ConfigureAlarmNtfrSvcWorker writes; CreateSubKey here also
                                // creates the key if it is missing.
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_SMSSENDERPORT, "") != Consts.REGVAL_ALARMNTFRSVC_SMSSENDERPORT)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_SMSLOGENABLED, "") != Consts.REGVAL_ALARMNTFRSVC_SMSLOGENABLED)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_SMSLOGFOLDER, "") != Consts.REGVAL_ALARMNTFRSVC_SMSLOGFOLDER)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILSENDERPORT, "") != Consts.REGVAL_ALARMNTFRSVC_EMAILSENDERPORT)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILLOGENABLED, "") != Consts.REGVAL_ALARMNTFRSVC_EMAILLOGENABLED)
                                    return;
                                if ((string)subK.GetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILLOGFOLDER, "") != Consts.REGVAL_ALARMNTFRSVC_EMAILLOGFOLDER)
                                    return;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception reading these keys leaves the Alarm Notifier unprepared.
                        return;
                    }

                    // If the Port and connection parameters are well in the registry we can check the service state
                    if (!CheckSvcRunning(Consts.ALARM_NTFR_SVC_PROGNAME, out text))
                    {
                        // The reason for a service that is not running becomes the Alarm Notifier
                        // status.
                        vm.AlrmNtfrSvcText = text;
                        return;
                    }

                    //after passing all these the service is OK
                    vm.IsAlrmNtfrSvcPrepared = true;
                    vm.AlrmNtfrSvcText = LocalStr.Prepared;
                    vm.mainWindowVM.Parameters.IsAlrmNtfrSvcPrepared = true;
                    // All three stages are now prepared, so CanMoveNext becomes true through the
                    // flag setters.
                    vm.mainWindowVM.Parameters.AlarmNtfrSvcPort = vm.AlrmNtfrSvcDiagPort;
                }
                finally
                {
                    // Steps is cleared and rebuilt in the fixed order SOAP, Datalink, Alarm
                    // Notifier, so it always shows three entries after a check.
                    vm.Steps.Clear();

                    // Reads the backing field directly; it holds the same value as
                    // IsSoapSrvPrepared.
                    var si = new StepInfo() { Task = vm.SoapSrvTask, Result = vm.SoapSrvText, SuccDone = vm.isSoapSrvPrepared };
                    vm.Steps.Add(si);

                    // Datalink's result text may still be the "waiting" message if the SOAP stage
                    // returned early.
                    si = new StepInfo() { Task = vm.DatalinkSvcTask, Result = vm.DatalinkSvcText, SuccDone = vm.IsDatalinkSvcPrepared }; 
                    vm.Steps.Add(si);

                    // The last entry shows the Alarm Notifier outcome, or the message saying which
                    // earlier stage it waits on.
                    si = new StepInfo() { Task = vm.AlrmNtfrTask, Result = vm.AlrmNtfrSvcText, SuccDone = vm.IsAlrmNtfrSvcPrepared };
                    vm.Steps.Add(si);
                }
            }
        }

        /// <summary>
        /// Worker that configures the Datalogger database SOAP server service
        /// </summary>
        public class ConfigureSoapSvcWorker : ConfigureServicesBaseWorker
        {
            /// <summary>
            /// Order matters: stop, write DB connection settings, pick and write the port, write
            /// processor settings, then start. An exception at any write skips the final start, so
            /// the service is left stopped.
            /// </summary>
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // The page passed as the argument supplies mainWindowVM.Parameters for the
                // connection settings.
                var vm = (ConfigureServicesPageVM)e.Argument;

                // Stop the service to give it time to write parameters to datalog
                ServiceHelper.StartStopService(Consts.SOAP_SVC_PROGNAME, Consts.SOAP_SVC_FRIENDLY_NAME, ServiceControlEnum.Stop);


                // Get registry base using system variant of opening
                using (var rkSoap = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                  
                    // Run writer connect        
                    WriteConnPars(vm, rkSoap, @"software\PeldaZo\DldbSoapServer\DbConnPars", Consts.SOAP_SVC_FRIENDLY_NAME);

                    // Run Listening http server port checking, updating and registry writing
                    WriteHttpPort(rkSoap, @"software\PeldaZo\DldbSoapServer\HttpServer", Consts.REGKEY_PORT, Consts.SOAPSVC_POSSIBLE_PORTS, Consts.SOAP_SVC_FRIENDLY_NAME);                

                    // Run processor keys update
                    try
                    {
                        // CreateSubKey opens or creates the Processor key; the three values
                        // written here are exactly those CheckerWorker compares.
                        using (var subK = rkSoap.CreateSubKey(@"software\PeldaZo\DldbSoapServer\Processor"))
                        {
                            subK.SetValue(Consts.REGKEY_SOAPSVC_MAXSTOREDBATTEMPTS, Consts.REGVAL_SOAPSVC_MAXSTOREDBATTEMPTS, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_SOAPSVC_MAXWAITINGMSGS, Consts.REGVAL_SOAPSVC_MAXWAITINGMSGS, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_SOAPSVC_THREADCNT, Consts.REGVAL_SOAPSVC_THREADCNT, RegistryValueKind.String);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Processor write errors are rethrown with a SOAP-specific message.
                        throw new Exception(String.Format(LocalStr.FMT_ConfiguringSOAPserverprocessorfailedX1, ex.Message));
                    }

                    // Start the service
                    ServiceHelper.StartStopService(Consts.SOAP_SVC_PROGNAME, Consts.SOAP_SVC_FRIENDLY_NAME, ServiceControlEnum.Start);            
                }
            }
        }
       
        /// <summary>
        /// Worker that configures the alarm notifier service
        /// </summary>
        public class ConfigureAlarmNtfrSvcWorker : ConfigureServicesBaseWorker
        {
            /// <summary>
            /// Writes the DB connection settings, then the sender settings, then the HTTP port, and
            /// starts the service after the registry key is released; any exception before the
            /// start leaves the service stopped.
            /// </summary>
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // The page argument supplies Parameters for WriteConnPars.
                var vm = (ConfigureServicesPageVM)e.Argument;

                // Stop the service to give it time to write parameters to datalog
                ServiceHelper.StartStopService(Consts.ALARM_NTFR_SVC_PROGNAME, "DldbAlarmNotifierService", ServiceControlEnum.Stop);


                // Get registry base using system variant of opening
                using (var rkAlrmNtfr = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // Run writer connect dl          
                    WriteConnPars(vm, rkAlrmNtfr, @"software\PeldaZo\DldbAlarmNotifier\DbConnPars", Consts.ALARM_NTFR_SVC_FRIENDLY_NAME);

                    // Run processor keys update              
                    try
                    {
                        // Creates or opens SendersConfs and writes the six sender values that
                        // CheckerWorker later compares.
                        using (var subK = rkAlrmNtfr.CreateSubKey(@"software\PeldaZo\DldbAlarmNotifier\SendersConfs"))
                        {
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_SMSSENDERPORT, Consts.REGVAL_ALARMNTFRSVC_SMSSENDERPORT, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_SMSLOGENABLED, Consts.REGVAL_ALARMNTFRSVC_SMSLOGENABLED, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_SMSLOGFOLDER, Consts.REGVAL_ALARMNTFRSVC_SMSLOGFOLDER, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILSENDERPORT, Consts.REGVAL_ALARMNTFRSVC_EMAILSENDERPORT, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILLOGENABLED, Consts.REGVAL_ALARMNTFRSVC_EMAILLOGENABLED, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_ALARMNTFRSVC_EMAILLOGFOLDER, Consts.REGVAL_ALARMNTFRSVC_EMAILLOGFOLDER, RegistryValueKind.String);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Sender write errors are rethrown with an Alarm Notifier-specific
                        // message.
                        throw new Exception(String.Format(LocalStr.FMT_ConfiguringAlarmNotifierserviceprocessorfailedX1, ex.Message));
                    }

                    // Run Listening http port checking, updating and registry writing
                    WriteHttpPort(rkAlrmNtfr, @"software\PeldaZo\DldbAlarmNotifier\HttpServer", Consts.REGKEY_PORT, Consts.ALARMNTFRSVC_POSSIBLE_PORTS, Consts.ALARM_NTFR_SVC_FRIENDLY_NAME);
                }

                // Start the service
                ServiceHelper.StartStopService(Consts.ALARM_NTFR_SVC_PROGNAME, "DldbAlarmNotifierService", ServiceControlEnum.Start);
                        
            }
        }

        /// <summary>
        /// Worker that configures the Datalink service
        /// </summary>
        public class ConfigureDatalinkSvcWorker : ConfigureServicesBaseWorker
        {
            /// <summary>
            /// Writes the DB connection settings, both ports, then the communication settings, and
            /// restarts the service; the checker later validates each of these values.
            /// </summary>
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // The page argument supplies Parameters for WriteConnPars.
                var vm = (ConfigureServicesPageVM)e.Argument;

                // Stop the service to give it time to write parameters to datalog
                ServiceHelper.StartStopService(Consts.DATALINK_SVC_PROGNAME, Consts.DATALINK_SVC_FRIENDLY_NAME, ServiceControlEnum.Stop);

                // Get registry base using system variant of opening
                using (var rkDatalink = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // Run writer connect dl          
                    WriteConnPars(vm, rkDatalink, @"software\PeldaZo\DatalinkSvc\DbConnPars", Consts.DATALINK_SVC_FRIENDLY_NAME);

                    // Write devsrv port number
                    WriteHttpPort(rkDatalink, @"software\PeldaZo\DataLinkSvc\DataLinkCommConf", Consts.REGKEY_DATALINKSVC_DEVICESERVERPORT, Consts.DATALINKSVC_DEVSRV_POSSIBLE_PORTS, Consts.DATALINK_SVC_FRIENDLY_NAME);

                    // Run Listening http port checking, updating and registry writing
                    WriteHttpPort(rkDatalink, @"software\PeldaZo\DataLinkSvc\HttpServer", Consts.REGKEY_PORT, Consts.DATALINKSVC_DIAG_POSSIBLE_PORTS, Consts.DATALINK_SVC_FRIENDLY_NAME);

                    // Run processor keys update              
                    try
                    {
                        // This is the same DataLinkCommConf key that already holds the
                        // device-server port; CreateSubKey reopens it, so the port written above
                        // is kept.
                        using (var subK = rkDatalink.CreateSubKey(@"software\PeldaZo\DataLinkSvc\DataLinkCommConf"))
                        {
                            // Each value is written as a string constant, matching what
                            // CheckerWorker compares.
                            subK.SetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS, Consts.REGVAL_DATALINKSVC_PROGRAMSERVERMAXSTARTATTEMPTS, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM, Consts.REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGEFROM, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_DATALINKSVC_PROGRAMSERVERPORTRANGETO, Consts.REGVAL_DATALINKSVC_PROGRAMSERVERPORTRANGETO, RegistryValueKind.String);
                            subK.SetValue(Consts.REGKEY_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS, Consts.REGVAL_DATALINKSVC_CLIENTCONNECTIONHEALTHCHECKDELAYINMS, RegistryValueKind.String);
                            // The data folder is derived from the machine's common documents
                            // folder, e.g. CommonDocuments\PeldaZo\Datalink\, with a trailing
                            // separator that the checker also expects.
                            subK.SetValue(Consts.REGKEY_DATALINKSVC_DATAFILESROOTDIR, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"PeldaZo\Datalink\"), RegistryValueKind.String);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any write error here is rethrown with a Datalink-specific message, and
                        // the service is not started.
                        throw new Exception(String.Format(LocalStr.FMT_ConfiguringDatalinkserviceprocessorfailedX1, ex.Message));
                    }
                    
                }
                
                // start the service
                ServiceHelper.StartStopService(Consts.DATALINK_SVC_PROGNAME, Consts.DATALINK_SVC_FRIENDLY_NAME, ServiceControlEnum.Start);
            }
        }
        #endregion
    }
}
