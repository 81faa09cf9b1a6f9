/*
 * Makes sure Windows Firewall has six named rules that open the ports the installed services need:
 * five TCP ports taken from the shared Parameters and the fixed UDP port of SQL Server Browser.
 * CheckerWorker tests every rule by name, protocol and port, then sets IsFirewallConfigured, which
 * gates moving on, and leaves a single status entry in Steps. AddRulesWorker removes all six rule
 * names and adds them again with the current ports. In the GUI both workers run through base-class
 * helpers, while RunAuto calls them directly on the current thread in the order check, add if
 * needed, check again.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.Views.Pages;
using Microsoft.Win32;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// A plain holder for one address string.
    /// </summary>
    public class IPAddressEntity
    {
        public string Address { get; set; }
    }

    class FirewallRulesPageVM : WizardPageVM
    {
        bool isFirewallConfigured;
        string firewallConfiguredText;
        /// <summary>
        /// Set once from the localized resources; it has no setter and serves as the Task label of
        /// the status step.
        /// </summary>
        string firewallConfiguredTask = LocalStr.AddrulestoWindowsFirewall;
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindowVM">Reference to mainWindowVM for accessing required properties and methods</param>
        public FirewallRulesPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new FirewallRulesPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override string PageTitle
        {
            get
            {
                return LocalStr.AddrulestoallowrequiredportsonWindowsFirewall;
            }
        }

        /// <summary>
        /// The wizard can advance only after CheckerWorker has found all six rules.
        /// </summary>
        public override bool CanMoveNext
        {
            get
            {
                return IsFirewallConfigured;
            }
        }

        /// <summary>
        /// Write your initialization here.
        /// </summary>        
        public override void OnEnter()
        {
            // The check runs through the base class's asynchronous worker helper; RefreshCmd calls
            // OnEnter, so Refresh repeats the same check.
            DoAsynchBaseWorkerCompleted(new CheckerWorker());
        }

        public void UpdateDependedProperties()
        {
            OnPropertyChanged("CanConfigureFirewall");
        }

        /// <summary>
        /// Value indicating whether Windows firewall rules are add/conf or not
        /// </summary>
        public bool IsFirewallConfigured
        {
            get
            {
                return isFirewallConfigured;
            }
            set
            {
                isFirewallConfigured = value;
                OnPropertyChanged("IsFirewallConfigured");
                // CanConfigureFirewall is derived from this flag and has no setter, so its change
                // must be raised here for bindings and command states to update.
                UpdateDependedProperties();
            }
        }
        
        public string FirewallConfiguredTask
        {
            get
            {
                return firewallConfiguredTask;
            }
        }

        public string FirewallConfiguredText
        {
            get
            {
                return firewallConfiguredText;
            }
            set
            {
                firewallConfiguredText = value;
                OnPropertyChanged("FirewallConfiguredText");
            }
        }

        public bool CanConfigureFirewall
        {
            get
            {
                return !IsFirewallConfigured;
            }
        }

        /// <summary>
        /// Command for communication with UI
        /// </summary>
        public RelayCommand ConfigureFirewallCmd { get; private set; }
        public RelayCommand RefreshCmd { get; private set; }

        /// <summary>
        /// Method inits commands for communication with UI using RelayCommand
        /// </summary>
        public void InitCmds()
        {
            // Both commands are disabled while the main window is busy, which stops a refresh and
            // a rule change from overlapping.
            RefreshCmd = new RelayCommand(o => OnEnter(), o => !mainWindowVM.IsBusy);
            // This uses the helper variant named for calling OnEnter afterwards, so after the
            // rules are added the check can run again and refresh the status.
            ConfigureFirewallCmd = new RelayCommand(o => DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new AddRulesWorker()), o => !mainWindowVM.IsBusy && CanConfigureFirewall);
        }


        /// <summary>
        /// Used for unattended runs. The workers run synchronously with this VM as the
        /// DoWorkEventArgs argument, which both of them cast back, and the second check updates
        /// IsFirewallConfigured and Steps after the rules are added.
        /// </summary>
        public override void RunAuto()
        {
            new CheckerWorker().DoWorker(null, new DoWorkEventArgs(this));
            if (CanConfigureFirewall)
            {
                new AddRulesWorker().DoWorker(null, new DoWorkEventArgs(this));
                new CheckerWorker().DoWorker(null, new DoWorkEventArgs(this));
            }
        }

        #region "included GUI-less auxiliary classes"        
        public abstract class FirewallRulesBaseWorker : BaseWorker
        {
            /// <summary>
            /// Static initializers run in text order, so the mask must come before the names built
            /// from it. A name reads, for example, "&lt;CdbName&gt; - SOAP Service port", and
            /// Rebranding is read the first time a worker type is used.
            /// </summary>
            protected static readonly string RULE_NAME_MASK = Rebranding.Rebranding.Instance.Source.CdbName + " - {0}";
            protected static readonly string SOAPSVC_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "SOAP Service port");
            protected static readonly string DATALINKSVC_DEVSERVERPORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Datalink Service device server port");
            protected static readonly string DATALINKSVC_DIAGPORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Datalink Service diagnostic port");
            protected static readonly string ALRMNTFRSVC_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "Alarm Notifier Service port");
            protected static readonly string SQLSRV_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "MS SQL Server instance (" + Consts.CDBSQLSRV_INSTANCE_NAME + ") port");
            protected static readonly string SQLSRVBROWSER_PORT_RULE_NAME = string.Format(RULE_NAME_MASK, "MS SQL Server Browser port");            
        }

        public class CheckerWorker : FirewallRulesBaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // The argument must be the page VM; anything else throws InvalidCastException
                // before the try block starts.
                FirewallRulesPageVM thisVM = (FirewallRulesPageVM)e.Argument;

                try
                {
                    // The flag is reset first, so any early return below, or an exception, leaves
                    // the page marked not configured.
                    thisVM.IsFirewallConfigured = false;
                    thisVM.FirewallConfiguredText = LocalStr.Notconfigured;

                    //check

                    //soap svc
                    if (!Firewall.IsRuleSet(SOAPSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.SoapSvcPort))
                    {
                        // Each rule must match name, protocol and port; the first mismatch
                        // returns, and the finally block still records the result.
                        return;
                    }
                    //dl svc device server
                    if (!Firewall.IsRuleSet(DATALINKSVC_DEVSERVERPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.DatalinkSvcDevSrvPort))
                    {
                        return;
                    }
                    //dl svc diagnostic
                    if (!Firewall.IsRuleSet(DATALINKSVC_DIAGPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.DatalinkSvcDiagPort))
                    {
                        return;
                    }
                    //alarm notifier svc
                    if (!Firewall.IsRuleSet(ALRMNTFRSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.AlarmNtfrSvcPort))
                    {
                        return;
                    }
                    //sql svc
                    if (!Firewall.IsRuleSet(SQLSRV_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.InstanceInfo.Port))
                    {
                        return;
                    }
                    //sql svc browser
                    if (!Firewall.IsRuleSet(SQLSRVBROWSER_PORT_RULE_NAME, Firewall.ProtocolEnum.Udp, Consts.MSSQL_BROWSER_UDP_PORT))
                    {
                        return;
                    }

                    thisVM.IsFirewallConfigured = true;
                    thisVM.FirewallConfiguredText = LocalStr.Configured;

                    //work is completed if user can move forward
                    if (thisVM.CanMoveNext)
                    {
                        // CanMoveNext just reads IsFirewallConfigured, which was set on the line
                        // above, so here the page's success is recorded in the shared Parameters.
                        thisVM.mainWindowVM.Parameters.SuccCompleted = true;
                    }
                }
                finally
                {
                    // Runs on every exit, including early returns and exceptions, and replaces
                    // Steps with exactly one entry showing the current status.
                    thisVM.Steps.Clear();
                    StepInfo si = new StepInfo();

                    si.Task = thisVM.FirewallConfiguredTask;
                    si.Result = thisVM.FirewallConfiguredText;
                    si.SuccDone = thisVM.IsFirewallConfigured;
                    thisVM.Steps.Add(si);
                }
            }
        }

        public class AddRulesWorker : FirewallRulesBaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // This worker only changes the rules; it does not update IsFirewallConfigured, so
                // a CheckerWorker run must follow to reflect the result.
                FirewallRulesPageVM thisVM = (FirewallRulesPageVM)e.Argument;

                //clear       
                Firewall.RemoveRule(SOAPSVC_PORT_RULE_NAME);
                // All six names are removed before any rule is added, so the added rules carry the
                // ports now in Parameters.
                Firewall.RemoveRule(DATALINKSVC_DEVSERVERPORT_RULE_NAME);
                Firewall.RemoveRule(DATALINKSVC_DIAGPORT_RULE_NAME);
                Firewall.RemoveRule(ALRMNTFRSVC_PORT_RULE_NAME);
                Firewall.RemoveRule(SQLSRV_PORT_RULE_NAME);                
                Firewall.RemoveRule(SQLSRVBROWSER_PORT_RULE_NAME);

                //add
                Firewall.AddRule(SOAPSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.SoapSvcPort);                
                // Each rule uses the same name that CheckerWorker later looks up, together with
                // the port it compares against.
                Firewall.AddRule(DATALINKSVC_DEVSERVERPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.DatalinkSvcDevSrvPort);
                Firewall.AddRule(DATALINKSVC_DIAGPORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.DatalinkSvcDiagPort);
                Firewall.AddRule(ALRMNTFRSVC_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.AlarmNtfrSvcPort);
                Firewall.AddRule(SQLSRV_PORT_RULE_NAME, Firewall.ProtocolEnum.Tcp, thisVM.mainWindowVM.Parameters.InstanceInfo.Port);
                // The browser rule is added as UDP, matching the protocol CheckerWorker expects
                // for it.
                Firewall.AddRule(SQLSRVBROWSER_PORT_RULE_NAME, Firewall.ProtocolEnum.Udp, Consts.MSSQL_BROWSER_UDP_PORT);               
            }
        }
        #endregion
    }
}
