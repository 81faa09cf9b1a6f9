/*
 * Drives a wizard page with two installer steps. Each step runs an InstallWorker, either through a
 * command or through RunAuto. The worker hides the main window, starts the installer from
 * Consts.ROOT_PATH, waits for its exit code and shows the window again. It then writes the result
 * into the page's installed flag and text and rebuilds the Steps list; the flag setters refresh
 * the dependent properties. Next is allowed only once both flags are set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// Wizard page that runs the DB Manager and DB Viewer installers from the setup folder, one after
    /// the other, while the wizard is hidden (as the manual page does), and records how each ended.
    /// </summary>
    class InstallManagerViewerPageVM : WizardPageVM
    {
        /// <summary>
        /// The flags start false and are set by the worker from the installer's exit code.
        /// </summary>
        bool isManagerInstalled;
        string managerTask = "DB Manager";
        string managerText = LocalStr.NotInstalled;
        bool isViewerInstalled;
        string viewerTask = "DB Viewer";
        string viewerText = LocalStr.NotInstalled;

        public InstallManagerViewerPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new InstallManagerViewerPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override string PageTitle { get { return LocalStr.InstallDBManagerDBViewer; } }

        public override bool CanMoveNext { get { return IsManagerInstalled && IsViewerInstalled; } }

        /// <summary>
        /// Nothing tells from outside whether the programs are installed, so the page shows what its
        /// installers reported in this run.
        /// </summary>
        public override void OnEnter()
        {
            UpdateSteps();
        }

        /// <summary>
        /// Raised on every change of either flag, because CanInstallManager, CanInstallViewer and
        /// CanMoveNext are computed from the flags and have no setter.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged("CanInstallManager");
            OnPropertyChanged("CanInstallViewer");
            OnPropertyChanged("CanMoveNext");
        }

        public bool IsManagerInstalled
        {
            get { return isManagerInstalled; }
            set { isManagerInstalled = value; OnPropertyChanged("IsManagerInstalled"); UpdateDependedProperties(); }
        }

        public string ManagerTask { get { return managerTask; } }

        public string ManagerText
        {
            get { return managerText; }
            set { managerText = value; OnPropertyChanged("ManagerText"); }
        }

        public bool CanInstallManager { get { return !IsManagerInstalled; } }

        public bool IsViewerInstalled
        {
            get { return isViewerInstalled; }
            set { isViewerInstalled = value; OnPropertyChanged("IsViewerInstalled"); UpdateDependedProperties(); }
        }

        public string ViewerTask { get { return viewerTask; } }

        public string ViewerText
        {
            get { return viewerText; }
            set { viewerText = value; OnPropertyChanged("ViewerText"); }
        }

        public bool CanInstallViewer { get { return !IsViewerInstalled; } }

        public RelayCommand InstallManagerCmd { get; private set; }

        public RelayCommand InstallViewerCmd { get; private set; }

        void InitCmds()
        {
            // A step can be started only when the wizard is not busy and the step has not yet
            // succeeded, so a failed installer can be run again.
            InstallManagerCmd = new RelayCommand(
                o => DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new InstallWorker(false)),
                o => !mainWindowVM.IsBusy && CanInstallManager);
            InstallViewerCmd = new RelayCommand(
                o => DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(new InstallWorker(true)),
                o => !mainWindowVM.IsBusy && CanInstallViewer);
        }

        /// <summary>
        /// Unattended path: DB Manager first, DB Viewer only after it succeeded; a failed installer
        /// throws, which stops the run on this page.
        /// </summary>
        public override void RunAuto()
        {
            // DoWorker runs synchronously on the calling thread with this page as its argument;
            // when DB Manager fails it throws, so DB Viewer is never started, and a step already
            // installed is skipped.
            if (CanInstallManager)
                new InstallWorker(false).DoWorker(null, new DoWorkEventArgs(this));
            if (CanInstallViewer)
                new InstallWorker(true).DoWorker(null, new DoWorkEventArgs(this));
        }

        void UpdateSteps()
        {
            // Cleared and refilled so the list shows the current texts and flags in a fixed order,
            // manager first.
            Steps.Clear();
            Steps.Add(new StepInfo { Task = ManagerTask, Result = ManagerText, SuccDone = IsManagerInstalled });
            Steps.Add(new StepInfo { Task = ViewerTask, Result = ViewerText, SuccDone = IsViewerInstalled });
        }

        public class InstallWorker : BaseWorker
        {
            readonly bool viewer;

            /// <param name="viewer">true for DB Viewer, false for DB Manager</param>
            public InstallWorker(bool viewer)
            {
                this.viewer = viewer;
            }

            public override void DoWorker(object sender, DoWorkEventArgs e)
            {
                // Casts the argument to the page; RunAuto passes the page itself.
                InstallManagerViewerPageVM vm = (InstallManagerViewerPageVM)e.Argument;
                string fileName = Path.Combine(Consts.ROOT_PATH, viewer ? Consts.FILE_DBVIEWER_SETUP : Consts.FILE_CDB_SETUP);
                int exitCode;
                // The window belongs to the UI thread, and this runs on a worker.
                Application.Current.Dispatcher.Invoke(new Action(() => vm.mainWindowVM.Window.Hide()));
                // The finally shows the window again also when the installer cannot be started;
                // the exception then propagates and none of the state below is changed.
                try
                {
                    ProcessStartInfo si = new ProcessStartInfo();
                    si.CreateNoWindow = true;
                    // CreateNoWindow is honoured only when UseShellExecute is false.
                    si.UseShellExecute = false;
                    si.FileName = fileName;
                    using (Process proc = Process.Start(si))
                    {
                        // Blocks this thread until the installer exits; the wizard stays hidden
                        // meanwhile.
                        proc.WaitForExit();
                        exitCode = proc.ExitCode;
                    }
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => vm.mainWindowVM.Window.Show()));
                }

                // Exit code 0 counts as installed; any other code gives a message with the code
                // and the installer path.
                string text = exitCode == 0 ? LocalStr.Installed
                    : string.Format(LocalStr.FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2, exitCode, fileName);
                if (viewer)
                {
                    vm.IsViewerInstalled = exitCode == 0;
                    vm.ViewerText = text;
                }
                else
                {
                    vm.IsManagerInstalled = exitCode == 0;
                    vm.ManagerText = text;
                }
                vm.UpdateSteps();
                // Thrown only after the flag, text and steps are updated, so the page shows the
                // failure when the exception stops the caller.
                if (exitCode != 0)
                    throw new Exception(text);
            }
        }
    }
}
