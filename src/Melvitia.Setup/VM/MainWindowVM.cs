/*
 * Drives the setup window's page flow from a welcome page to either a standalone manual page or an
 * eight-page wizard that ends on a finish page. Commands bound to the view call MoveNext,
 * MoveBack, Start, Interrupt and quit. Each page view model is built by reflection from a type
 * held in PageInfos, with this object passed in, so every page reaches the shared InitPars and
 * Parameters through it. Start runs the remaining wizard pages on a BackgroundWorker: DoAuto calls
 * each page's RunAuto and sends each page change back to the UI dispatcher. A lock-guarded busy
 * counter disables the commands while background work runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using WPFCustomMessageBox;

using Melvitia.ObtaZa;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM.Helps;
using Melvitia.Setup.VM.Pages;


namespace Melvitia.Setup.VM
{
    /// <summary>
    /// ViewModel for MainWindow
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Window">MainWindow object</param>
        public MainWindowVM(Window Window)
        {
            this.Window = Window;
            InitPars = new InitialParameters();
            // Both parameter objects must exist before SetWelcomePage, which clears them.
            Parameters = new Parameters();

            SetWelcomePage();
            
            // Commands are created after the first page is set, because the MoveNext and Start
            // predicates read CurrentPageVM.
            InitCommands();

        }

        /// <summary>
        /// Window ... MainWindow
        /// </summary>
        public Window Window
        {
            get;
            private set;
        }

        #region Commands
        public RelayCommand MoveBackCmd
        {
            get;
            private set;
        }
        public RelayCommand MoveNextCmd
        {
            get;
            private set;
        }

        public RelayCommand StartCmd
        {
            get;
            private set;
        }

        public RelayCommand QuitCmd
        {
            get;
            private set;
        }

        public RelayCommand InterruptCmd
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialize Commands
        /// </summary>
        private void InitCommands()
        {
            // Back is enabled whenever nothing is running, but MoveBack ignores every page except
            // the wizard's password page and the manual page.
            MoveBackCmd = new RelayCommand(
                (o) => MoveBack(),
                (o) => !IsBusy);

            // Next needs the page's CanMoveNext as well as an idle counter.
            MoveNextCmd = new RelayCommand(
                (o) => MoveNext(),
                (o) => CurrentPageVM.CanMoveNext && !IsBusy);

            // Start shares Next's condition; the Start method itself throws unless the wizard's
            // first page is current.
            StartCmd = new RelayCommand(
                (o) => Start(),
                (o) => currentPageVM.CanMoveNext && !IsBusy);

            InterruptCmd = new RelayCommand(
                (o) => Interrupt(),
                (o) => !IsBusy);

            QuitCmd = new RelayCommand(
                (o) =>
                {
                    // On the finish page, quitting also opens the folder that holds the report.
                    if (CurrentPageVM is FinishPageVM)
                        (CurrentPageVM as FinishPageVM).OpenReportContainingFolder();
                    (Window as MainWindow).IsClosingAllowed = true;
                    Window.Close();
                },
                (o) => !IsBusy);
        }

        #endregion

        #region Logic of MoveNext, MoveBack, Start, Interrupt
        /// <summary>
        /// MoveNext
        /// </summary>
        private void MoveNext()
        {
            // The choice made on the welcome page decides the next page; on other pages only pages
            // listed in PageInfos advance.
            if(CurrentPageVM is WelcomePageVM)  //WelcomePage
            {
                WelcomePageVM vm = CurrentPageVM as WelcomePageVM;
                switch(vm.WhatToDo)       //input
                {
                    case WelcomePageVM.WhatToDoEnum.FullAuto:
                    case WelcomePageVM.WhatToDoEnum.AutoWithEnteringPwds:
                        // Only FullAuto asks for confirmation, because it goes straight into Start
                        // below; answering No leaves the welcome page showing.
                        if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.FullAuto &&
                            CustomMessageBox.ShowYesNo(LocalStr.FromThisMomentPreparationWizardStartsDoYouWantToContinue, "",
                                LocalStr.DLG_Yes, LocalStr.DLG_No, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            return;

                        // The welcome page is called with success=false; a false return keeps the
                        // user on it.
                        if (!vm.OnMoveNext(false)) //If welcome page fails
                            return;
                        
                        // List order is run order: index 0 is the password page, and the last
                        // entry is the finish page that Interrupt and DoAuto jump to on failure.
                        PageInfos = new List<PageInfo>
                        {
                            new PageInfo { Info = LocalStr.Passwords, VMType = typeof(InitWizardPageVM) },
                            new PageInfo { Info = LocalStr.Prerequisities, VMType = typeof(PrerequisitiesVM) },
                            new PageInfo { Info = LocalStr.InstallSQLServer, VMType = typeof(InstallSqlSrvPageVM) },
                            new PageInfo { Info = LocalStr.CreateDatabase, VMType = typeof(CreateDbPageVM) },
                            new PageInfo { Info = LocalStr.InstallDBManagerDBViewer, VMType = typeof(InstallManagerViewerPageVM) },
                            new PageInfo { Info = LocalStr.ConfigureServices, VMType = typeof(ConfigureServicesPageVM) },
                            new PageInfo { Info = LocalStr.FirewallRules, VMType = typeof(FirewallRulesPageVM) },
                            new PageInfo { Info = LocalStr.Final, VMType = typeof(FinishPageVM) },
                        };
                        CurrentPageInfo = PageInfos[0];
                        // Each listed type needs a constructor that takes MainWindowVM, since
                        // Activator passes this.
                        CurrentPageVM = (Activator.CreateInstance(
                            CurrentPageInfo.VMType, this) as PageVMBase);
                        // Results from an earlier attempt are cleared before the new wizard run
                        // starts adding PageResults.
                        InitPars.Clear();
                        Parameters.Clear();
                        // In FullAuto the password page is told to generate passwords and Start
                        // runs at once; otherwise the user enters the passwords and presses Start.
                        if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.FullAuto) //Initialization wizard is in FullAuto mode
                        {
                            (CurrentPageVM as InitWizardPageVM).InitWizType = InitWizardPageVM.InitWizTypeEnum.GenPwdsAutomatically;
                            Start();
                        }
                        else   //Initialization wizard is in AutoWithEnteringPwds mode
                            (CurrentPageVM as InitWizardPageVM).InitWizType = InitWizardPageVM.InitWizTypeEnum.EnterPasswords;
                        break;

                    case WelcomePageVM.WhatToDoEnum.Manual:        //manual setting
                        // ManualPageVM is not in PageInfos, so Next does nothing there and only
                        // Back leaves it.
                        CurrentPageVM = (Activator.CreateInstance(typeof(ManualPageVM), this) as PageVMBase);
                        break;

                    default:
                        throw new NotImplementedException("Unknown WhatToDoEnum");
                            
                }
            }
            else            //not WelcomePage
            {
                // PageInfos is null after SetWelcomePage, and the manual page is not listed, so
                // neither advances.
                if ((PageInfos != null) && PageInfos.Any(x => x.VMType == CurrentPageVM.GetType()))       //In wizard
                {
                    MoveNextFromWiz(true);
                    // The return value of MoveNextFromWiz is ignored, so if the move is refused,
                    // OnEnter runs again on the same page.
                    CurrentPageVM.OnEnter();
                }
            }

        }

        /// <summary>
        /// Lets the leaving page record its result through OnMoveNext, then replaces CurrentPageVM
        /// with a new instance of the next listed type. It returns false and stays put if the page
        /// refuses or its CanMoveNext is false. It runs on the UI thread, either directly or
        /// through Dispatcher.Invoke from DoAuto.
        /// </summary>
        private bool MoveNextFromWiz(bool success)
        {
            if (!CurrentPageVM.OnMoveNext(success))     //Not Allowed
                return false;
            if (!CurrentPageVM.CanMoveNext)             //Can not move next
                return false;

            // The position is found by matching the VM's type, so each type may appear only once
            // in the list. Example: on CreateDbPageVM the index is 3, and the next page is
            // InstallManagerViewerPageVM at index 4.
            var index = pageInfos.IndexOf(PageInfos.First(x => x.VMType == CurrentPageVM.GetType()));
            if (index >= PageInfos.Count - 1)
            {
                new IndexOutOfRangeException("Out of pages range.");    //should not occur here

            }
            CurrentPageInfo = PageInfos[index + 1];
            CurrentPageVM = (Activator.CreateInstance(
                    CurrentPageInfo.VMType, this) as PageVMBase);
            return true;

        }

        /// <summary>
        /// MoveBack
        /// 
        /// Input: wizard, manual setting
        /// Output: welcome page
        /// 
        /// </summary>
        private void MoveBack()
        {
            // Returning to the welcome page also resets all parameters and the page list.
            if ((CurrentPageVM is InitWizardPageVM) || (currentPageVM is ManualPageVM))
                SetWelcomePage();
        }

        /// <summary>
        /// Start automated proccess from wizard form
        /// 
        /// Inputs: Wizard, CurrentPageVmType == InitWizardPageVM
        /// Outputs: None
        /// 
        /// </summary>
        private void Start()
        {
            // Start is valid only while the password page at index 0 is current.
            if ((PageInfos == null) || PageInfos[0] != CurrentPageInfo || CurrentPageVM.GetType() != typeof(InitWizardPageVM))
                throw new InvalidOperationException("MainWindowVM.Start(): Bad states of PageInfos or CurrentPageInfo or CurrentPageVM");

            // Moving off the password page lets it record its result and refuse bad input; if it
            // refuses, no run starts.
            if (!MoveNextFromWiz(true))
                return;

            // The busy count stays raised until AutoCompleted runs, so every command stays
            // disabled during the run.
            IncBusyCounter();

            // Hides Next and Interrupt on wizard pages while the run is in progress.
            AutoInProgress = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoAuto);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoCompleted);
            // DoAuto does not read this argument; it works on this object's properties directly.
            worker.RunWorkerAsync(this);
        }
        
        private void Interrupt()
        {
            // Interrupt is valid only on wizard pages; it records the current page as failed and
            // jumps to the finish page.
            if(!(CurrentPageVM is WizardPageVM))
                throw new InvalidOperationException("MainWindowVM.Interrupt(): Not in wizard");

            (CurrentPageVM as WizardPageVM).OnMoveNext(false);

            Parameters.ExcMsg = LocalStr.InterruptedByUser;
            // The last PageInfos entry is the finish page.
            CurrentPageInfo = PageInfos[PageInfos.Count - 1];
            CurrentPageVM = (Activator.CreateInstance(
                    CurrentPageInfo.VMType, this) as PageVMBase);

            CurrentPageVM.OnEnter();

        }
        #endregion

        /// <summary>
        /// This delegate type lets Dispatcher.Invoke pass a bool to MoveNextFromWiz and hand its
        /// bool result back to the worker.
        /// </summary>
        public delegate bool MoveNextFromWizDelegate(bool success);

        #region Auto intallation Async Work
        /// <summary>
        /// DoAuto() executes on separate worker thread
        /// 
        /// Inputs: None
        /// Outputs: None
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DoAuto(object sender, DoWorkEventArgs e)
        {
            // Applies the selected language to this worker thread, so LocalStr strings formatted
            // here match the UI.
            Thread.CurrentThread.CurrentUICulture = LanguageGlob.SelectedCulture;
            // SuccCompleted is reset here and is not set to true anywhere in this method.
            Parameters.SuccCompleted = false;
            bool succeed = true;
            
            // The loop runs until the finish page is current or a step fails. The index is read
            // again on every pass because MoveNextFromWiz replaces CurrentPageVM.
            while (pageInfos.IndexOf(PageInfos.First(x => x.VMType == CurrentPageVM.GetType())) < pageInfos.Count - 1 && succeed)
            {
                string title = CurrentPageVM.PageTitle;
                AutoStepInfo = string.Format(LocalStr.FMT_StepX1InProgress, title);
                // Shows the page index out of Count-2. With eight pages the run covers indexes 1
                // to 6, shown as 1 of 6 through 6 of 6, so neither the password page nor the
                // finish page is counted.
                AutoStepInfoProgress = string.Format(LocalStr.FMT_StepX1FromX2, 
                    pageInfos.IndexOf(PageInfos.First(x => x.VMType == CurrentPageVM.GetType())),(pageInfos.Count-2));
                try
                {
                    CurrentPageVM.RunAuto();
                }
                catch (Exception exc)
                {
                    // The exception is caught so the page change below still runs with
                    // success=false, and the page records a failed result.
                    Parameters.ExcMsg = string.Format(LocalStr.FMT_PerformingActionsFailedOnPageX1FailedX2, title, exc.Message);
                    succeed = false;
                }
                
                // Invoke blocks until the page change finishes on the UI thread, so the next pass
                // sees the new CurrentPageVM.
                if (!(bool)Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new MoveNextFromWizDelegate(x => MoveNextFromWiz(x)), succeed))
                {
                    // A refusal after a successful RunAuto gets its own message, while a refusal
                    // after an exception keeps the exception message.
                    if (succeed)
                        Parameters.ExcMsg = string.Format(LocalStr.FMT_CanNotMoveToNextPageNotAllStepsDoneOnPageX1, title);
                    succeed = false;
                }
            }

            // After a failure, the remaining pages are skipped and the finish page is shown
            // directly.
            if (!succeed)
            {
                CurrentPageInfo = PageInfos[pageInfos.Count - 1];
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(
                   () => CurrentPageVM = (Activator.CreateInstance(
                    CurrentPageInfo.VMType, this) as PageVMBase)));
            }

            // Runs on the worker thread on the finish page, whether the run reached it normally or
            // jumped there after a failure.
            CurrentPageVM.OnEnter();
        }

        /// <summary>
        /// Executes on the main application thread after worker ends
        /// 
        /// To get results must use arguments e.
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AutoCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try{
                // e.Error is set only when something in DoAuto outside the per-page try throws,
                // for example a dispatcher call or OnEnter.
                if (e.Error != null)
                    CustomMessageBox.ShowOK(e.Error.Message, LocalStr.Error, LocalStr.DLG_Ok, MessageBoxImage.Error);
            }
            finally{
                // Runs inside finally, so the count drops and the commands come back even if
                // showing the message fails.
                DecBusyCounter();
                AutoInProgress = false;

                
            }
        }
        #endregion



        /// <summary>
        /// Go to welcome page
        /// </summary>
        private void SetWelcomePage()
        {
            InitPars.Clear();
            Parameters.Clear();

            PageInfos = null;
            CurrentPageInfo = null;

            // The welcome page VM is created once and reused, so its state is kept when the user
            // returns to it.
            if (welcomePageVM == null)
                welcomePageVM = (Activator.CreateInstance(typeof(WelcomePageVM), this) as WelcomePageVM);

            CurrentPageVM = welcomePageVM;

        }

        #region Properties of MainWindowVM
        #region Page indo

        /// <summary>
        /// CurrentPageVM
        /// </summary>
        private PageVMBase currentPageVM;
        public PageVMBase CurrentPageVM
        {
            get { return currentPageVM; }
            set
            {
                currentPageVM = value;            
                // Every page switch goes through this setter, so the bound view is notified on
                // each change.
                OnPropertyChanged("CurrentPageVM");     //Notify GUI
            }
        }

        private PageInfo currentPageInfo;           //Current page info
        public PageInfo CurrentPageInfo
        {
            get { return currentPageInfo; }
            set
            {
                currentPageInfo = value;
                OnPropertyChanged("CurrentPageInfo");
            }
        }

        /// <summary>
        /// Null on the welcome page and on the manual page.
        /// </summary>
        private List<PageInfo> pageInfos;          //List of all pages of wizard.First page is in [PageInfos[0].
        public List<PageInfo> PageInfos
        {
            get { return pageInfos; }
            set
            {
                pageInfos = value;
                OnPropertyChanged("PageInfos");
            }
        }

        private WelcomePageVM welcomePageVM;

       

        #endregion

        #region Parameters about instalation

        //Parameters entered in the Initialization wizard form
        public InitialParameters InitPars { get; private set; }

        //Parameters obtained in automatic process
        public Parameters Parameters { get; private set; }
        #endregion


        

        #region bussy counter
        /// <summary>
        /// Nested jobs, namely this class's auto run and page-level BaseWorker jobs started through
        /// PageVMBase, each hold one count, and IsBusy stays true until every one is released.
        /// </summary>
        private object busyCounterLocker = new object();
        private uint busyCounter;

        public void DecBusyCounter()
        {
            lock (busyCounterLocker)
            {
                // The count never drops below zero, so an extra release cannot wrap the uint
                // around to its maximum.
                if (busyCounter > 0)
                    busyCounter--;
            }
            OnPropertyChanged("IsBusy");
            // Raises CommandManager's requery, so commands tied to it check IsBusy again.
            CommandManager.InvalidateRequerySuggested();
        }

        public void IncBusyCounter()
        {
            lock (busyCounterLocker)
                busyCounter++;

            OnPropertyChanged("IsBusy");
            CommandManager.InvalidateRequerySuggested();
        }

        public bool IsBusy
        {
            get
            {
                lock (busyCounterLocker) 
                    return busyCounter != 0;
            }
        }
        #endregion

        #region Info about progress
        private bool autoInProgress = false;
        private string autoStepInfo = "";
        private string autoStepInfoProgress;

        public bool AutoInProgress
        {
            get { return autoInProgress; }
            set
            {
                autoInProgress = value;
                OnPropertyChanged("AutoInProgress");
            }
        }

        /// <summary>
        /// Set from the worker thread in DoAuto as each page starts.
        /// </summary>
        public string AutoStepInfo
        {
            get { return autoStepInfo; }
            set
            {
                autoStepInfo = value;
                OnPropertyChanged("AutoStepInfo");
            }
        }
        public string AutoStepInfoProgress
        {
            get { return autoStepInfoProgress; }
            set
            {
                autoStepInfoProgress = value;
                OnPropertyChanged("AutoStepInfoProgress");
            }
        }
        #endregion

        private bool progressVisible;
        public bool ProgressVisible
        {
            get { return progressVisible; }
            set
            {
                progressVisible = value;
                OnPropertyChanged("ProgressVisible");
            }
        }
        
        private int stepProgress;
        /// <summary>
        /// PageVMBase resets this to 0 each time a page starts a BaseWorker job.
        /// </summary>
        public int StepProgress
        {
            get { return stepProgress; }
            set
            {
                stepProgress = value;
                OnPropertyChanged("StepProgress");
            }
        }

        /// <summary>
        /// ObtaZa name
        /// </summary>
        public string CdbName { get { return Rebranding.Rebranding.Instance.Source.CdbName; } }

        #endregion

    }
}
