/*
 * Creates one of the three database logins, chosen by UserEnum, as a small state machine that may
 * prompt the user. The switch first binds delegates to the matching view-model password, flag,
 * prompt and SQL template, so the loop below is the same for every account. From Start the loop
 * asks for a password when none is set, and skips to End when the account exists and RecheckWorker
 * already verified it. When the account exists but is not verified it asks whether to re-enter the
 * password; otherwise it creates the account. Dialogs run on the UI dispatcher, and both EnterPwd
 * and Create run RecheckWorker so the flags are current before the next state.
 */
using System;
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;
using System.ComponentModel;
using System.Windows;
using Melvitia.Setup.Common;

using Melvitia.ObtaZa;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Controls;
using Melvitia.Setup.Properties;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.VM.Pages
{
    partial class CreateDbPageVM
    {
        public class CreateUserWorker:BaseWorker
        {
            public enum UserEnum
            {
                Reader,
                ReaderExtra,
                Writer
            }  
            
            public CreateUserWorker(UserEnum user)
            {
                this.user=user;
            }
            
            /// <summary>
            /// Fixed per instance; DoWorker reads it to pick the account and the kind of existence
            /// check.
            /// </summary>
            private UserEnum user;   
            
            public override void DoWorker(object sender,DoWorkEventArgs e)
            {
                CreateDbPageVM vm=(CreateDbPageVM)e.Argument;  

                #region User info                
                string userName=null;

                // These are delegates rather than copied values because the prompt and
                // RecheckWorker change the view model while the loop runs, and each state must see
                // the latest values.
                Func<bool> userPwdWasSet=null;
                Action<bool> setUserPwdWasSet=null;
                Action reqUserSetPwd=null;
                Func<bool> isUserCreated=null;
                string sqlCmdTemplate=null;
                Func<string> userPwd=null;
                
                switch(user)
                {
                    case UserEnum.Reader:
                        userName=Consts.READER;
                        userPwdWasSet=()=>{ return vm.ReaderPwdWasSet;};
                        setUserPwdWasSet=(x)=>{ vm.ReaderPwdWasSet=x;};
                        reqUserSetPwd=vm.SetReaderPwd;
                        isUserCreated=()=>{ return vm.IsReaderCreated;};
                        sqlCmdTemplate=Resources.SQL_CREATE_READER;
                        userPwd=()=>{ return vm.ReaderPwd;};                        
                        break;
                        
                    case UserEnum.ReaderExtra:
                        userName=Consts.READER_EXTRA;
                        userPwdWasSet=()=>{ return vm.ReaderExtraPwdWasSet;};
                        setUserPwdWasSet=(x)=>{ vm.ReaderExtraPwdWasSet=x;};
                        reqUserSetPwd=vm.SetReaderExtraPwd;
                        isUserCreated=()=>{ return vm.IsReaderExtraCreated;};
                        sqlCmdTemplate=Resources.SQL_CREATE_RESTRICTED_WRITER;
                        userPwd=()=>{ return vm.ReaderExtraPwd;};                        
                        break;
                        
                    case UserEnum.Writer:
                        userName=Consts.WRITER;
                        userPwdWasSet=()=>{ return vm.WriterPwdWasSet;};
                        setUserPwdWasSet=(x)=>{ vm.WriterPwdWasSet=x;};
                        reqUserSetPwd=vm.SetWriterPwd;
                        isUserCreated=()=>{ return vm.IsWriterCreated;};
                        sqlCmdTemplate=Resources.SQL_CREATE_WRITER;
                        userPwd=()=>{ return vm.WriterPwd;};                        
                        break;
                    
                    // None of the three defined values reaches this; it catches an out-of-range
                    // cast integer.
                    default:
                        throw new InvalidOperationException("CreateUserWorker.DoWorker(): Unknown UserEnum");
                }
                #endregion

                // Each case sets the next state and uses continue to restart the while loop; only
                // End returns. The loop can cycle through UserFnd, EnterPwd and Start any number
                // of times while the user keeps answering Yes.
                StateEnum state=StateEnum.Start;
                while(true)
                {
                    switch(state)
                    {
                    case StateEnum.Start:
                        #region Start
                        {
                            if(!userPwdWasSet())
                            {
                                state=StateEnum.EnterPwd;
                                continue;
                            }
                            
                            var cs=new Cdb(vm.mainWindowVM.Parameters.ConnParsSa);
                            
                            // Reader and ReaderExtra are both checked as readers; only Writer uses
                            // the writer check.
                            Func<string,bool> existsUserMethod=cs.ExistsUserAsReader;
                            if(user==UserEnum.Writer)
                            {
                                existsUserMethod=cs.ExistsUserAsWriter;
                            }                       
                            
                            if(existsUserMethod(userName))
                            {                                
                                // The account exists and RecheckWorker already logged in with the
                                // stored password, so there is nothing to do.
                                if(isUserCreated())
                                {
                                    state=StateEnum.End;
                                    continue;
                                }
                                state=StateEnum.UserFnd;
                                continue;
                            }
                            state=StateEnum.Create;
                            continue;
                        }                        
                        #endregion                        
                        
                    case StateEnum.UserFnd:
                        #region UserFnd
                        {
                            // Invoke blocks this worker thread until the user answers, so the
                            // answer is available to the comparison here.
                            if((MessageBoxResult)Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                new Func<MessageBoxResult>(() =>
                                {
                                    return WPFCustomMessageBox.CustomMessageBox.ShowYesNo(
                                        string.Format(LocalStr.FMT_AccountX1AlreadyExistsInTheDatabaseButEntered,
                                        userName),
                                        "",
                                        LocalStr.DLG_Yes,
                                        LocalStr.DLG_No,
                                        MessageBoxImage.Question);
                                })
                                )==MessageBoxResult.Yes)
                            {
                                // Clearing the flag makes EnterPwd prompt again; answering No
                                // instead goes to Create with the stored password.
                                setUserPwdWasSet(false);
                                state=StateEnum.EnterPwd;
                                continue;
                            }
                            state=StateEnum.Create;
                            continue;
                        }                        
                        #endregion                        
                        
                    case StateEnum.EnterPwd:
                        #region EnterPwd
                        {
                            // The prompt runs on the UI thread and Invoke waits for it;
                            // SetReaderPwd and its siblings set the flag true on confirmation and
                            // false on cancel.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    reqUserSetPwd();
                                })
                                );

                            // Cancelling the prompt aborts the worker with a localized message
                            // instead of looping back to Start.
                            if(!userPwdWasSet())
                            {
                                throw new Exception(string.Format(
                                        LocalStr.FMT_PasswordforaccountX1wasnotentered,
                                        userName
                                ));
                            }
                            
                            // Rechecks before returning to Start so isUserCreated reflects the new
                            // password: if that password already logs in, Start goes straight to
                            // End.
                            new RecheckWorker().DoWorker(null,new DoWorkEventArgs(vm));

                            state=StateEnum.Start;
                            continue;                            
                        }                        
                        #endregion
                        
                    case StateEnum.Create:
                        #region Create
                        {
                            var cs=new Cdb(vm.mainWindowVM.Parameters.ConnParsSaNoDb);                           
                            
                            string pwd=userPwd();
                            if(pwd!=null)
                            {
                                // Single quotes are doubled before formatting so the password
                                // stays inside its SQL string literal; for example a'b becomes
                                // a''b.
                                pwd=pwd.Replace("'","''");
                            }
                            // Template placeholders: {0} login name, {1} escaped password, {2}
                            // database name from the rebranding source.
                            cs.ExecuteStoreCommand(string.Format(sqlCmdTemplate,userName,pwd,
                                Rebranding.Rebranding.Instance.Source.DatabaseName),true);

                            // Refreshes the flags after creation; the state moves to End whether
                            // or not the new login verified.
                            new RecheckWorker().DoWorker(null,new DoWorkEventArgs(vm));
                            state=StateEnum.End;
                            continue;
                        }                        
                        #endregion
                        
                    default:
                        throw new InvalidOperationException("CreateUserWorker.DoWorker: unknown StateEnum");
                        
                    case StateEnum.End:
                        #region End
                        {
                            return;
                        }
                        #endregion                        
                    }
                }
            }
            
            /// <summary>
            /// States of the DoWorker loop; End is the only one that leaves it.
            /// </summary>
            private enum StateEnum
            {
                Start,
                UserFnd,
                EnterPwd,
                Create,
                End
            }
        }        
    }
}
