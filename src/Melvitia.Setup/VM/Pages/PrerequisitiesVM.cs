/*
 * Decides whether the full .NET Framework 4 is present by reading one registry value and, when it
 * is not, runs the framework's silent installer from the setup root. Both nested workers get this
 * view model as the DoWorkEventArgs argument and write the result into IsNetFwInstalled, NetFwText
 * and the inherited Steps list. The setter of IsNetFwInstalled re-raises CanMoveNext and
 * CanInstallNetFw, so the Next button and the install command follow each check. The interactive
 * path hands the workers to base-class helpers, while RunAuto calls DoWorker directly on the
 * calling thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// Wizard page that checks the .NET Framework 4 the installed programs need and, if it is missing,
    /// runs its setup from the setup folder.
    /// </summary>
    class PrerequisitiesVM : WizardPageVM
    {
        bool isNetFwInstalled;
        string netFwTask = "Microsoft .NET Framework 4";
        string netFwText;

        public PrerequisitiesVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new PrerequisitiesPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override string PageTitle { get { return LocalStr.Prerequisities; } }

        /// <summary>
        /// Next stays disabled until a check has found the framework, including while the check
        /// started by OnEnter is still running.
        /// </summary>
        public override bool CanMoveNext { get { return IsNetFwInstalled; } }

        public override void OnEnter()
        {
            DoAsynchBaseWorkerCompleted(new RecheckWorker());
        }

        public void UpdateDependedProperties()
        {
            OnPropertyChanged("CanInstallNetFw");
            OnPropertyChanged("CanMoveNext");
        }

        public bool IsNetFwInstalled
        {
            get { return isNetFwInstalled; }
            set { isNetFwInstalled = value; OnPropertyChanged("IsNetFwInstalled"); UpdateDependedProperties(); }
        }

        public string NetFwTask { get { return netFwTask; } }

        public string NetFwText
        {
            get { return netFwText; }
            set { netFwText = value; OnPropertyChanged("NetFwText"); }
        }

        public bool CanInstallNetFw { get { return !IsNetFwInstalled; } }

        public RelayCommand RefreshCmd { get; private set; }

        public RelayCommand InstallNetFwCmd { get; private set; }

        void InitCmds()
        {
            // Both commands are disabled while the main window is busy, so neither can be started
            // from this page while another worker runs.
            RefreshCmd = new RelayCommand(o => OnEnter(), o => !mainWindowVM.IsBusy);
            InstallNetFwCmd = new RelayCommand(
                o => DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new InstallNetFwWorker()),
                o => !mainWindowVM.IsBusy && CanInstallNetFw);
        }

        /// <summary>
        /// Unattended path: check, install only if missing, check again.
        /// </summary>
        public override void RunAuto()
        {
            // Each step runs synchronously. The second check is what turns Next on after a
            // successful install, because the install worker sets no state itself. A failing exit
            // code throws out of RunAuto before that check runs.
            new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));
            if (CanInstallNetFw)
            {
                new InstallNetFwWorker().DoWorker(null, new DoWorkEventArgs(this));
                new RecheckWorker().DoWorker(null, new DoWorkEventArgs(this));
            }
        }

        public class RecheckWorker : BaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                PrerequisitiesVM vm = (PrerequisitiesVM)e.Argument;
                try
                {
                    // Resetting first means a missing key, a value other than 1, or a registry
                    // exception all leave the page saying not installed.
                    vm.IsNetFwInstalled = false;
                    vm.NetFwText = LocalStr.NotInstalled;
                    // The full .NET Framework 4 (and every later 4.x) marks itself with Install = 1.
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    {
                        // Equals succeeds only for a boxed int 1, which is how a DWORD value is
                        // read. A string "1" or a QWORD 1 counts as not installed.
                        if (rk == null || !1.Equals(rk.GetValue("Install")))
                            return;
                    }
                    vm.IsNetFwInstalled = true;
                    vm.NetFwText = LocalStr.Installed;
                }
                finally
                {
                    // This runs even on the early return or an exception, so Steps always holds
                    // exactly one row with the latest result.
                    vm.Steps.Clear();
                    vm.Steps.Add(new StepInfo { Task = vm.NetFwTask, Result = vm.NetFwText, SuccDone = vm.IsNetFwInstalled });
                }
            }
        }

        public class InstallNetFwWorker : BaseWorker
        {
            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // CreateNoWindow only takes effect when UseShellExecute is false. With /norestart
                // the installer does not reboot and reports a pending restart as 3010, which the
                // check below accepts.
                ProcessStartInfo si = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = Path.Combine(Consts.ROOT_PATH, Consts.FILE_NETFW40_SETUP),
                    Arguments = "/q /norestart",
                };
                int exitCode;
                using (Process proc = Process.Start(si))
                {
                    proc.WaitForExit();
                    exitCode = proc.ExitCode;
                }
                // 3010: installed, a restart is needed to finish.
                if (exitCode != 0 && exitCode != 3010)
                    throw new Exception(string.Format(LocalStr.FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2, exitCode, si.FileName));
            }
        }
    }
}
