/*
 * Runs one setup wizard page that checks, in a fixed order, four conditions for the local SQL
 * Server instance: the expected instance is installed in a supported version, TCP/IP listens on a
 * static allowed port, its service is running, and the sa password works. The page offers a
 * command to fix each failing condition. OnEnter runs RecheckWorker, which resets every flag,
 * re-detects all four conditions, stops at the first failing one, copies its findings into
 * mainWindowVM.Parameters and rebuilds Steps. The fix commands hand InstallMssqlServerWorker,
 * ConfigureWorker or StartServiceWorker to the base class's asynchronous runner. RunAuto drives
 * the same chain directly for unattended runs and rechecks after every step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using WPFCustomMessageBox;
using Microsoft.Win32;
using System.Windows;
using Melvitia.Setup.Common;
using Melvitia.Setup.Views.Pages;
using Melvitia.GUICompoment.MVVMCommon;
using System.Text;
using Melvitia.ObtaZa;
using System.Windows.Threading;

namespace Melvitia.Setup.VM.Pages
{
	class InstallSqlSrvPageVM : WizardPageVM
	{
		/// <summary>
		/// Each of the four checks has a flag, a fixed task label and a result text; RecheckWorker
		/// sets all three, and its finally block turns each triple into one StepInfo.
		/// </summary>
		bool isCdbInstance;
		public string cdbInstanceTask = LocalStr.SQLServerinstanceCDBSQLSERVER;
		string cdbInstanceText;
		bool cdbInstanceFoundButNotSupported;
		bool isTcpConfigured;
		public string tcpConfiguredTask = LocalStr.CDBSQLSERVERSQLServerTCPIPconfiguration;
		string tcpConfiguredText;
		bool isServiceRunning;
		public string serviceStateTask = LocalStr.SQLServerservicestate;
		string serviceStateText;
		bool isSaPwdKnown;
		public string saPwdKnownTask = LocalStr.Systemadministratoraccountsapassword;
		string saPwdKnownText;
		/// <summary>
		/// saPwd is the password entered by the user or taken from InitPars, and saPwdWasSet only
		/// says one has been supplied; whether it actually logs in is tracked separately by
		/// isSaPwdKnown.
		/// </summary>
		string saPwd;
		bool saPwdWasSet;

		public InstallSqlSrvPageVM(MainWindowVM mainWindowVM)
			: base(mainWindowVM)
		{
			View = new InstallSqlSrvPageView();
			View.DataContext = this;
			InitCmds();
		}

		public override string PageTitle { get { return LocalStr.InstallMicrosoftSQLServer; /* Instalace Microsoft SQL Serveru */ } }

		/// <summary>
		/// All four checks must pass before the wizard can continue.
		/// </summary>
		public override bool CanMoveNext { get { return IsCdbInstance && isTcpConfigured && IsServiceRunning && IsSaPwdKnown; } }

		public override void OnEnter()
		{
			DoAsynchBaseWorkerCompleted(new RecheckWorker());
		}


		/// <summary>
		/// The Can* properties are computed from the flags and have no setters, so every flag
		/// setter calls this to refresh their bindings and the command states.
		/// </summary>
		public void UpdateDependedProperties()
		{
			OnPropertyChanged("CanInstallSqlSrv");
			OnPropertyChanged("CanConfigureTcp");
			OnPropertyChanged("CanSetSaPwd");
			OnPropertyChanged("CanStartService");
			OnPropertyChanged("CanMoveNext");
		}

		public bool IsCdbInstance
		{
			get { return isCdbInstance; }
			set { isCdbInstance = value; OnPropertyChanged("IsCdbInstance"); UpdateDependedProperties(); }
		}

		public string CdbInstanceTask { get { return cdbInstanceTask; } }

		public string CdbInstanceText
		{
			get { return cdbInstanceText; }
			set { cdbInstanceText = value; OnPropertyChanged("CdbInstanceText"); }
		}

		/// <summary>
		/// Installing is offered only when no instance with the expected name was found; an
		/// instance found in an unsupported version blocks this command as well.
		/// </summary>
		public bool CanInstallSqlSrv { get { return !IsCdbInstance && !CdbInstanceFoundButNotSupported; } }

		public bool CdbInstanceFoundButNotSupported
		{
			get { return cdbInstanceFoundButNotSupported; }
			set { cdbInstanceFoundButNotSupported = value; OnPropertyChanged("IsVerSupported"); UpdateDependedProperties(); }
		}

		public MssqlInstanceInfo InstanceInfo { get; set; }

		public List<MssqlInstanceInfo> InstanceInfos { get; set; }

		public bool IsTcpConfigured
		{
			get { return isTcpConfigured; }
			set { isTcpConfigured = value; OnPropertyChanged("IsTcpConfigured"); UpdateDependedProperties(); }
		}

		public string TcpConfiguredTask { get { return tcpConfiguredTask; } }

		public string TcpConfiguredText
		{
			get { return tcpConfiguredText; }
			set { tcpConfiguredText = value; OnPropertyChanged("TcpConfiguredText"); }
		}

		/// <summary>
		/// The Can* conditions chain, so each fix becomes available only after every earlier check
		/// has passed and only while its own check fails.
		/// </summary>
		public bool CanConfigureTcp { get { return IsCdbInstance && !IsTcpConfigured; } }

		public bool IsServiceRunning
		{
			get { return isServiceRunning; }
			set { isServiceRunning = value; OnPropertyChanged("IsServiceRunning"); UpdateDependedProperties(); }
		}

		public string ServiceStateTask { get { return serviceStateTask; } }

		public string ServiceStateText
		{
			get { return serviceStateText; }
			set { serviceStateText = value; OnPropertyChanged("ServiceStateText"); }
		}

		public bool CanStartService { get { return IsCdbInstance && IsTcpConfigured && !isServiceRunning; } }

		public bool IsSaPwdKnown
		{
			get { return isSaPwdKnown; }
			set { isSaPwdKnown = value; OnPropertyChanged("IsSaPwdKnown"); UpdateDependedProperties(); }
		}

		public string SaPwdKnownTask { get { return saPwdKnownTask; } }

		public string SaPwdKnownText
		{
			get { return saPwdKnownText; }
			set { saPwdKnownText = value; OnPropertyChanged("SaPwdKnownText"); }
		}

		public bool CanSetSaPwd { get { return IsCdbInstance && IsTcpConfigured && IsServiceRunning && !isSaPwdKnown; } }

		public string SaPwd
		{
			get { return saPwd; }
			set { saPwd = value; }
		}

		public bool SaPwdWasSet
		{
			get { return saPwdWasSet; }
			set { saPwdWasSet = value; }
		}

		public RelayCommand RefreshCmd { get; private set; }

		public RelayCommand InstallSqlSrvCmd { get; private set; }

		public RelayCommand ConfigureTcpCmd { get; private set; }

		public RelayCommand StartServiceCmd { get; private set; }

		public RelayCommand SetSaPwdCmd { get; private set; }

		/// <summary>
		/// Every CanExecute also requires that the main window is not busy, which keeps the page to
		/// one action at a time.
		/// </summary>
		void InitCmds()
		{
			RefreshCmd = new RelayCommand(
				o =>
				{
					OnEnter();
				}, o => !mainWindowVM.IsBusy);

			InstallSqlSrvCmd = new RelayCommand(
				o =>
				{
					// The installer receives the sa password on its command line, so it is asked
					// for first, and the install is skipped when the prompt does not yield one.
					if (!SaPwdWasSet)
						SetSaPwd();
					if (!SaPwdWasSet)
						return;
					DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new InstallMssqlServerWorker());
				},
				o => !mainWindowVM.IsBusy && CanInstallSqlSrv);

			ConfigureTcpCmd = new RelayCommand(
				o =>
				{
					DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new ConfigureWorker());
				},
				o => !mainWindowVM.IsBusy && CanConfigureTcp);

			StartServiceCmd = new RelayCommand(
				o =>
				{
					DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new StartServiceWorker());
				},
				o => !mainWindowVM.IsBusy && CanStartService);

			SetSaPwdCmd = new RelayCommand(
				o =>
				{
					// SetSaPwd runs synchronously on the UI thread, so the busy counter is raised
					// by hand. The finally block rechecks, which verifies the new password by
					// connecting, and always lowers the counter, even if the prompt throws.
					mainWindowVM.IncBusyCounter();
					try
					{
						SetSaPwd();
					}
					finally
					{
						OnEnter();
						mainWindowVM.DecBusyCounter();
					}
				},
				o => !mainWindowVM.IsBusy && CanSetSaPwd);
		}

		/// <summary>
		/// SetPwd is given the current SaPwd. A cancelled or failed prompt leaves the old text in
		/// SaPwd but marks it as not set, so RecheckWorker then reports "not set yet" instead of
		/// trying it, unless InitPars supplies one.
		/// </summary>
		void SetSaPwd()
		{
			string pwd;
			if (SetPwd(SaPwd, Consts.SA_USER,/* systémového administrátora */ LocalStr.databaseadministrator, out pwd))
			{
				SaPwd = pwd;
				SaPwdWasSet = true;
			}
			else
			{
				SaPwdWasSet = false;
			}
		}

		/// <summary>
		/// Calls the workers' DoWorker directly on the calling thread and marshals every dialog
		/// through Dispatcher.Invoke. Each fix is followed by a recheck so that the flags reflect
		/// the outcome, and the method returns at the first check that still fails.
		/// </summary>
		public override void RunAuto()
		{
			new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));
			if (CanInstallSqlSrv)
			{
				if (!SaPwdWasSet)
				{
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						SetSaPwd();
					}));
				}
				if (!SaPwdWasSet)
					return;
				new InstallMssqlServerWorker().DoWorker(null, new DoWorkEventArgs(this));
				new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));  // sam pro sebe kvuli zalozce 'Log'
			}

			// After an install attempt only the recheck's result counts; if the instance is still
			// missing or unsupported, automatic setup stops here.
			if (!IsCdbInstance)
				return;

			if (CanConfigureTcp)
			{
				new ConfigureWorker().DoWorker(null, new DoWorkEventArgs(this));
				new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));  // sam pro sebe kvuli zalozce 'Log'
			}

			if (!isTcpConfigured)
				return;

			if (CanStartService)
			{
				new StartServiceWorker().DoWorker(null, new DoWorkEventArgs(this));
				new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));  // sam pro sebe kvuli zalozce 'Log'
			}

			if (!IsServiceRunning)
				return;

			if (CanSetSaPwd)
			{
				bool yes = true;
				// Repeats until the password logs in or the user answers No. Each Yes prompts
				// again and then rechecks, which refreshes SaPwdKnownText, the detection result
				// shown in the next question.
				while (!IsSaPwdKnown && yes)
				{
					yes = (bool)Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<bool>(() =>
					{
						return CustomMessageBox.ShowYesNo(
							string.Format(new StringBuilder(
								LocalStr.SQLServerisinstalledbutitisunabletoconnectusingsa /* SQL Server je nainstalován, ale nelze se na n·j přihlásit pod uživatelským jménem */).AppendLine().AppendLine(
								LocalStr.FMT_DetectionresultX1 /* Výsledek detekce: "{0}" */).AppendLine().AppendLine(
								LocalStr.Doyouwanttoreenterthepasswordforsa /* Chcete znovu zadat heslo pro sa? */).AppendLine().AppendLine(
								LocalStr.ChoosingNowillinterruptinstallationInstallercannotcontinuewithoutcorrectsapassword /* Zvolíte-li Ne, instalace bude přerušena, Installer nemůže pokračovat bez správného sa hesla. */).ToString(),
							SaPwdKnownText),
							"",//           Ano    Ne
							LocalStr.DLG_Yes, LocalStr.DLG_No,
							MessageBoxImage.Question) == MessageBoxResult.Yes;
					}));
					if (yes)
					{
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							SetSaPwd();
						}));
						new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));  // sam pro sebe kvuli zalozce 'Log'
					}
				}
			}
		}

		/// <summary>
		/// Re-derives the page state from the machine each time it runs; it never relies on flags
		/// left by an earlier run.
		/// </summary>
		public class RecheckWorker : BaseWorker
		{
			/* Ceska verze "Ceka na instalaci SQL Serveru" nejde, musi byt "A" misto "a" */
			static readonly string WAITING_FOR_SQLSRV_INSTALL = LocalStr.WaitingforSQLServerinstallation;
			static readonly string FAIL_DETECT = LocalStr.Failedtodetect;

			public override void DoWorker(object sender, DoWorkEventArgs e)
			{
				InstallSqlSrvPageVM vm = (InstallSqlSrvPageVM)e.Argument;
				try
				{
					// A password from the initial parameters is used only while none has been
					// entered, so a typed password takes precedence.
					if (vm.mainWindowVM.InitPars.IsSet && !vm.SaPwdWasSet)
					{
						vm.SaPwd = vm.mainWindowVM.InitPars.SaPwd;
						vm.SaPwdWasSet = true;
					}
					vm.mainWindowVM.Parameters.ClearParsAboutDb();
					// All flags are cleared first, so a check that returns early or throws leaves
					// every later flag false, and the finally block reports exactly the state
					// reached.
					vm.IsCdbInstance = vm.IsTcpConfigured = vm.IsServiceRunning = vm.IsSaPwdKnown = false;
					vm.CdbInstanceFoundButNotSupported = false;
					try
					{
						vm.InstanceInfos = MssqlHelper.GetInfoAboutAllLocalMssqlInstances();
					}
					catch (Exception exc)
					{
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
						{
							CustomMessageBox.ShowOK(string.Format(LocalStr.FailedtodetectinstalledSqlServerX1
								/* Nepodařilo se detekovat přítomnost nainstalovaného SQL Serveru: {0}
Nepokoušejte se ho instalovat znovu, napřed by se musel odinstalovat, aby instalace uspěla. */, exc.Message),
								LocalStr.Error,// Chyba,
								LocalStr.DLG_Ok,
								MessageBoxImage.Error);
						}));
						// If detection itself fails, none of the four results is known, so all
						// four show the failure text.
						vm.CdbInstanceText = vm.TcpConfiguredText = vm.ServiceStateText = vm.SaPwdKnownText = FAIL_DETECT;
						return;
					}
					// The instance name is upper-cased before comparing, so a match needs
					// CDBSQLSRV_INSTANCE_NAME to be in upper case.
					vm.InstanceInfo = vm.InstanceInfos.FirstOrDefault(item => item.Name.ToUpper() == Consts.CDBSQLSRV_INSTANCE_NAME);
					/* Instance */
					if (vm.InstanceInfo == null)
					{
						vm.CdbInstanceText = LocalStr.NotInstalled;
						vm.TcpConfiguredText = vm.ServiceStateText = vm.SaPwdKnownText = WAITING_FOR_SQLSRV_INSTALL;
						return;
					}
					// An instance whose version information is missing is treated like an
					// unsupported version.
					if (vm.InstanceInfo.VerInfo == null || !vm.InstanceInfo.VerInfo.SupportedByCDB)
					{
						vm.CdbInstanceFoundButNotSupported = true;
						vm.CdbInstanceText = LocalStr.Installedbutoldnotsupportedversion;
						vm.TcpConfiguredText = vm.ServiceStateText = vm.SaPwdKnownText = WAITING_FOR_SQLSRV_INSTALL;
						return;
					}
					vm.IsCdbInstance = true;
					vm.CdbInstanceText = LocalStr.Installed;
					vm.mainWindowVM.Parameters.CorrectCdbSqlServerInstanceFound = true;

					vm.mainWindowVM.Parameters.InstanceInfo = vm.InstanceInfo;
					if (vm.SaPwdWasSet)
					{
						// The password is placed in Parameters as unverified before the connection
						// test, so it is kept even when a later check stops early.
						vm.mainWindowVM.Parameters.SaPwdSetNotVerified = true;
						vm.mainWindowVM.Parameters.SaPwd = vm.SaPwd;
					}

					/* Tcp */
					if (!(vm.InstanceInfo.TcpEnabled && vm.InstanceInfo.ListenOnAllIPs && vm.InstanceInfo.PortType == MssqlInstanceInfo.PortTypeEnum.Static &&
						Consts.SQLSERVER_POSSIBLE_PORTS.Any(x => x == vm.InstanceInfo.Port)))
					{
						// Reached when TCP is off, when it is not listening on all IPs, when the
						// port is dynamic, or when a static port lies outside
						// SQLSERVER_POSSIBLE_PORTS; any one of these makes ConfigureWorker
						// available.
						vm.TcpConfiguredText = LocalStr.Notconfigured;
						vm.ServiceStateText = vm.SaPwdKnownText = LocalStr.WaitingforSQLServerTCPIPconfiguration;
						return;
					}
					vm.IsTcpConfigured = true;
					vm.TcpConfiguredText = LocalStr.Configured;

					/* Service */
					if (ServiceHelper.GetServiceState(vm.InstanceInfo.ServiceProgName) != ServiceBaseState.Running)
					{
						// Any service state other than Running is reported as stopped.
						vm.ServiceStateText = LocalStr.Stopped;
						vm.SaPwdKnownText = LocalStr.WaitingforSqlServerservicerunning;
						return;
					}
					vm.IsServiceRunning = true;
					vm.ServiceStateText = LocalStr.Running;

					/* SaPwdKnown */
					if (!vm.SaPwdWasSet)
					{
						vm.IsSaPwdKnown = false;
						vm.SaPwdKnownText = LocalStr.Notsetyet;
						return;
					}

					// Server joins Consts.LOCALHOST and the port with a comma; port 1433, for
					// example, gives "LOCALHOST-value,1433". The test therefore goes through the
					// TCP port confirmed above.
					var cp = new ConnPars
					{
						ServerType = Consts.SERVERTYPE,
						OSAuth = Consts.OSAUTH,
						Server = string.Format("{0},{1}", Consts.LOCALHOST, vm.InstanceInfo.Port),
						User = Consts.SA_USER,
						Password = vm.SaPwd,
					};
					var cdb = new Cdb(cp);
					CheckConnectionToSqlServerResultEnum res = cdb.CheckConnectionToSqlServer();
					if (res == CheckConnectionToSqlServerResultEnum.Ok)
					{
						vm.IsSaPwdKnown = true;
						vm.mainWindowVM.Parameters.SaPwdSetAndVerified = true;
						// Two connection sets are stored: one with no database and a clone with
						// Database set. Cloning keeps the Database assignment from changing the
						// no-database set.
						vm.mainWindowVM.Parameters.ConnParsSaNoDb = cp;
						vm.mainWindowVM.Parameters.ConnParsSa = cp.Clone();
						vm.mainWindowVM.Parameters.ConnParsSa.Database = Consts.DATABASE;
					}
					switch (res)
					{
						case CheckConnectionToSqlServerResultEnum.Ok:
							vm.SaPwdKnownText = LocalStr.OKcanconnecttoserver;
							break;
						case CheckConnectionToSqlServerResultEnum.OldNotSupportedVersionOfSQLServer:
							vm.SaPwdKnownText = LocalStr.OldnotsupportedSqlServer;
							break;
						case CheckConnectionToSqlServerResultEnum.UnableToLogIn:
							vm.SaPwdKnownText = LocalStr.Unabletologin;
							break;
						case CheckConnectionToSqlServerResultEnum.DBServerUnreachable:
							vm.SaPwdKnownText = LocalStr.Sqlserverisunreachable;
							break;
						default:
							// A result outside the four known values throws, and the finally block
							// still rebuilds Steps from the flags reached so far.
							throw new Exception("Error: Check connection to sql server: unexpected result.");
					}
				}
				finally
				{
					// Steps is rebuilt in finally so the displayed list always matches the flags,
					// even after an early return or an exception. The order follows the order of
					// the checks.
					vm.Steps.Clear();
					StepInfo st = new StepInfo
					{
						Task = vm.CdbInstanceTask,
						Result = vm.CdbInstanceText,
						SuccDone = vm.IsCdbInstance,
					};
					vm.Steps.Add(st);
					st = new StepInfo
					{
						Task = vm.TcpConfiguredTask,
						Result = vm.TcpConfiguredText,
						SuccDone = vm.IsTcpConfigured,
					};
					vm.Steps.Add(st);
					st = new StepInfo
					{
						Task = vm.ServiceStateTask,
						Result = vm.ServiceStateText,
						SuccDone = vm.IsServiceRunning,
					};
					vm.Steps.Add(st);
					st = new StepInfo
					{
						Task = vm.SaPwdKnownTask,
						Result = vm.SaPwdKnownText,
						SuccDone = vm.IsSaPwdKnown,
					};
					vm.Steps.Add(st);
				}
			}
		}

		/// <summary>
		/// Runs the SQL Server setup program with the configuration file and the sa password, and
		/// collects its output and exit code.
		/// </summary>
		public class InstallMssqlServerWorker : BaseWorker
		{
			public string Output { get; protected set; }
			public string Error { get; protected set; }

			public int ExitCode { get; protected set; }

			/// <summary>
			/// Resets the results so that a reused worker does not carry over output from an
			/// earlier run.
			/// </summary>
			protected override void ClearResults()
			{
				base.ClearResults();
				Output = "";
				Error = "";
				ExitCode = 0;
			}

			/// <summary>
			/// Escapes a value for placement inside double quotes, using the backslash rules of the
			/// Windows command line. Backslashes before a quote are doubled and the quote is
			/// escaped: a\"b becomes a\\\"b. Trailing backslashes are doubled so that they do not
			/// escape the closing quote: c:\x\ becomes c:\x\\. Null or empty input gives "".
			/// </summary>
			static string EscapeQuotedArg(string value)
			{
				if (string.IsNullOrEmpty(value))
					return "";
				StringBuilder sb = new StringBuilder();
				int backslashes = 0;
				foreach (char c in value)
				{
					if (c == '\\')
					{
						backslashes++;
						continue;
					}
					if (c == '"')
						sb.Append('\\', backslashes * 2 + 1);
					else
						sb.Append('\\', backslashes);
					backslashes = 0;
					sb.Append(c);
				}
				sb.Append('\\', backslashes * 2);
				return sb.ToString();
			}

			public override void DoWorker(object sender, DoWorkEventArgs e)
			{
				InstallSqlSrvPageVM vm = (InstallSqlSrvPageVM)e.Argument;

				ProcessStartInfo si = new ProcessStartInfo
				{
					CreateNoWindow = true,
					UseShellExecute = false,
					FileName = Path.Combine(Consts.ROOT_PATH, Consts.FILE_SQLSRV_SETUP),
					WindowStyle = ProcessWindowStyle.Hidden,
					Arguments = string.Format("/ConfigurationFile=\"{0}\" /SAPWD=\"{1}\"",
						Path.Combine(Consts.ROOT_PATH, Consts.FILE_SQLSRV_CONF_INI),	EscapeQuotedArg(vm.SaPwd)),
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				};
				using (Process proc = Process.Start(si))
				{
					// Both streams are read while the installer runs, so it never blocks on a full
					// pipe buffer.
					var errorTask = proc.StandardError.ReadToEndAsync();
					Output = proc.StandardOutput.ReadToEnd();
					proc.WaitForExit();
					Error = errorTask.Result;
					ExitCode = proc.ExitCode;
				}

				// A non-zero exit code becomes an exception carrying extra text: standard output
				// if there is any, otherwise standard error, never both.
				if (ExitCode == 0)
					return;
				StringBuilder sb = new StringBuilder();
				if (Output != "")
					sb.AppendLine().Append(Output);
				else if (Error != "")
					sb.AppendLine().Append(Error);
				throw new Exception(string.Format(LocalStr.FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2 /* Instalace průvodcem SQL Serveru nebyla dokončena, Exit Code: {0}, další informace: {1} */, ExitCode, sb.ToString()));
			}
		}

		/// <summary>
		/// Stops the service, writes the TCP settings into the instance's registry key in the view
		/// matching its bitness, then starts the service again so that the settings take effect.
		/// </summary>
		public class ConfigureWorker : BaseWorker
		{
			public override void DoWorker(object sender, DoWorkEventArgs e)
			{
				InstallSqlSrvPageVM vm = (InstallSqlSrvPageVM)e.Argument;
				ServiceHelper.StartStopService(vm.InstanceInfo.ServiceProgName, "SQL Server", ServiceControlEnum.Stop);

				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
					vm.InstanceInfo.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
				{
					using (RegistryKey rk = baseKey.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\SuperSocketNetLib\Tcp", vm.InstanceInfo.RegKeyName), true))
					{
						rk.SetValue("Enabled", 1);
						rk.SetValue("ListenOnAllIPs", 1);
					}

					using (RegistryKey rk = baseKey.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\SuperSocketNetLib\Tcp\IPAll", vm.InstanceInfo.RegKeyName), true))
					{
						// An empty TcpDynamicPorts turns off dynamic port assignment, leaving
						// TcpPort as the only port.
						rk.SetValue("TcpDynamicPorts", "");
						int tmpPort = vm.InstanceInfo.Port;
						// The current port is kept only if it is in the allowed list, no other
						// local instance uses it, and nothing is listening on it. Because the
						// service was stopped first, the instance's own listener does not count as
						// a collision.
						bool collide = !Consts.SQLSERVER_POSSIBLE_PORTS.Any(x => x == tmpPort);

						if (!collide)
							collide = vm.InstanceInfos.Any(item => item.Port == tmpPort && item != vm.InstanceInfo);

						if (!collide)
							collide = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(item => item.Port == tmpPort);

						if (collide)
						{
							// Candidates are the allowed ports minus those of the other local
							// instances; GetAvailPort then picks one of them.
							int[] otherSqlSrvsPorts = vm.InstanceInfos.Where(x => x != vm.InstanceInfo).Select(x => x.Port).ToArray();
							int[] candidates = Consts.SQLSERVER_POSSIBLE_PORTS.Where(x => !otherSqlSrvsPorts.Any(y => y == x)).ToArray();

							tmpPort = CommonHelper.GetAvailPort(candidates);
						}
						// TcpPort is written as a string value.
						rk.SetValue("TcpPort", tmpPort.ToString(), RegistryValueKind.String);
					}
				}

				ServiceHelper.StartStopService(vm.InstanceInfo.ServiceProgName, "SQL Server", ServiceControlEnum.Start);
			}
		}

		/// <summary>
		/// Only starts the instance's service; the next recheck decides whether it is running.
		/// </summary>
		public class StartServiceWorker : BaseWorker
		{
			public override void DoWorker(object sender, DoWorkEventArgs e)
			{
				InstallSqlSrvPageVM vm = (InstallSqlSrvPageVM)e.Argument;
				ServiceHelper.StartStopService(vm.InstanceInfo.ServiceProgName, "SQL Server", ServiceControlEnum.Start);
			}
		}
	}
}
