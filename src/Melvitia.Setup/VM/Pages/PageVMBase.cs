using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using WPFCustomMessageBox;

using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM.Helps;
using Melvitia.Setup.Views;


namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// Abstact class for all ViewModels of pages
    /// </summary>
    public abstract class PageVMBase : ViewModelBase
    {
        protected MainWindowVM mainWindowVM;

        /// <summary>
        /// Title of the page, used in notices
        /// </summary>
        public abstract string PageTitle { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindowVM"></param>
        public PageVMBase(MainWindowVM mainWindowVM)
        {
            this.mainWindowVM = mainWindowVM;
            Steps = new List<StepInfo>();
        }

        /// <summary>
        /// Visibility og btnMoveBack
        /// </summary>
        public virtual bool MoveBackBtnVisible { get { return false; } }
        
        /// <summary>
        /// Visibility of btnMoveNext
        /// </summary>
        public virtual bool MoveNextBtnVisible { get { return false; } }
        
        /// <summary>
        /// Visibility of btnStart
        /// </summary>
        public virtual bool StartBtnVisible { get { return false; } }
        
        /// <summary>
        /// Visibility of btnInterrupt
        /// </summary>
        public virtual bool InterruptBtnVisible { get { return false; } }

        /// <summary>
        /// Visibility of btnQuit
        /// </summary>
        public virtual bool QuitBtnVisible { get { return false; } }
        
        /// <summary>
        /// Is Allowed MoveNext in current page
        /// </summary>
        public virtual bool CanMoveNext { get { return false; } }

        /// <summary>
        /// Action on clicking on btnMoveNext
        /// </summary>
        /// <param name="success"></param>
        /// <returns>false if action is forbiden, else true</returns>
        public virtual bool OnMoveNext(bool success) { return true; }

        /// <summary>
        /// Action after entering the page
        /// </summary>
        public virtual void OnEnter() {}

        /// <summary>
        /// Action proccessed in a Worker thread
        /// </summary>
        public virtual void RunAuto()
        {
            //nothing
        }

        /// <summary>
        /// Result of pages stored in Steps are saved in mainWindowVM.Parameters.PageResults
        /// in PageVMBase.OnMoveNext()
        /// 
        /// </summary>
        public List<StepInfo> Steps { get; private set; }

        /// <summary>
        /// View of this Page
        /// </summary>
        public UserControl View { get; protected set; }   //Must be set in child constructor

        /// <summary>
        /// Notify user (see DoAsynchBaseWorkerCompleted()) if some step failed
        /// </summary>
        /// <param name="e"></param>
        protected void BaseWorkerCompletedShowIfError(RunWorkerCompletedEventArgs e)
        {
            // Requires the worker to put itself into e.Result; otherwise worker is null and this
            // line throws.
            BaseWorker worker = e.Result as BaseWorker;
            if (worker.ExceptionOccured)
                CustomMessageBox.ShowOK(string.Format(LocalStr.FMT_FailedX1, worker.ExceptionMsg), "", LocalStr.DLG_Ok);
        }

        #region Async work for pages with BaseWorker
            protected void DoAsynchBaseWorkerCompleted(BaseWorker worker)
            {
                DoAsynchBaseWorkerCompleted(worker, BaseWorkerCompleted);
            }

            /// <summary>
            /// Do work async in separate worker thread and wait for its completion by BaseWorkerCompletedFinallyCallsOnEnter
            /// </summary>
            /// <param name="worker"></param>
            protected void DoAsynchBaseWorkerCompletedFinallyCallsOnEnter(BaseWorker worker)
            {
                DoAsynchBaseWorkerCompleted(worker, BaseWorkerCompletedFinallyCallsOnEnter);
            }
            
            /// <summary>
            /// Do work async in separate worker thread
            /// </summary>
            /// <param name="worker"></param>
            /// <param name="workerCompleted">RunWorkerCompletedEventHandler</param>
            protected void DoAsynchBaseWorkerCompleted(BaseWorker worker, RunWorkerCompletedEventHandler workerCompleted)
            {
                // Each call increments the busy counter; the completed handlers decrement it in
                // finally, so they must stay paired.
                mainWindowVM.IncBusyCounter();
                mainWindowVM.StepProgress = 0;

                BackgroundWorker b_worker = new BackgroundWorker();
                b_worker.DoWork += new DoWorkEventHandler(worker.Worker);
                b_worker.RunWorkerCompleted += workerCompleted;
                // The page itself is passed as the argument, so the worker can reach the page and
                // mainWindowVM.
                b_worker.RunWorkerAsync(this);
            }

            private void BaseWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    BaseWorkerCompletedShowIfError(e);
                }
                finally
                {
                    mainWindowVM.DecBusyCounter();
                }
            }

            /// <summary>
            /// OnEnter runs after the error notice, so the page refreshes its state from what the
            /// worker did.
            /// </summary>
            private void BaseWorkerCompletedFinallyCallsOnEnter(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    BaseWorkerCompletedShowIfError(e);
                    OnEnter();
                }
                finally
                {
                    mainWindowVM.DecBusyCounter();
                }
            }
        #endregion

        /// <summary>
        /// Edits password for some user
        /// </summary>
        /// <param name="oldPwd">Can be null => user has no password yet</param>
        /// <param name="user"></param>
        /// <param name="userDetail">More information about user, users role</param>
        /// <param name="newPwd">is set to inputted (new) password </param>
        /// <returns>true if new password set, otherwise false</returns>
        protected bool SetPwd(string oldPwd, string user, string userDetail, out string newPwd)
        {
            newPwd = string.Empty;
            bool succ = false;
            bool again = false;
            do
            {
                SetPwdWindowVM setPwdVM = new SetPwdWindowVM();
                SetPwdWindow dlg = new SetPwdWindow();
                dlg.DataContext = setPwdVM;
                dlg.Owner = mainWindowVM.Window;

                setPwdVM.User = user;
                setPwdVM.UserDetail = userDetail;

                dlg.ShowDialog();

                newPwd = setPwdVM.Password;                
                // Passwords shorter than 4 characters are rejected; closing the dialog without
                // input gives an empty password and the same prompt.
                if (newPwd.Length >= 4)
                    succ = true;
                else
                {
                    again = CustomMessageBox.ShowYesNo(
                        (new StringBuilder(LocalStr.Passwordmustcontainsminimally4characters))
                        .AppendLine().AppendLine().AppendLine(LocalStr.Doyouwanttoreenterthepassword).ToString(),
                        "", LocalStr.DLG_Yes, LocalStr.DLG_No, MessageBoxImage.Question) == MessageBoxResult.Yes;
                }
            } while (!succ && again);
            // False means the user declined to re-enter; newPwd then holds the short value last
            // entered.
            return succ;
        }

       

        /// <summary>
        /// CDB database name
        /// </summary>
        public string CdbName { get { return Rebranding.Rebranding.Instance.Source.CdbName; } }


    }
}
