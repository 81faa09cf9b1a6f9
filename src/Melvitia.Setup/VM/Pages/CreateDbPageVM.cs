/*
 * View model of the wizard page that creates the application database and its three SQL logins.
 * Each item has a fixed caption, a result text and a created flag. RecheckWorker sets the flags
 * and texts, and every flag setter raises change notifications for all Can... properties and
 * CanMoveNext, so commands and navigation follow the latest check. Passwords and their WasSet
 * flags are plain storage shared with the prompts and workers. Entering the page runs the check;
 * the other partial files hold the commands, workers and prompts.
 */
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Pages;    
using System.Windows;     
using Melvitia.Setup.Common;
using Melvitia.GUICompoment.MVVMCommon;

namespace Melvitia.Setup.VM.Pages
{
    public partial class CreateDbPageVM : WizardPageVM
    {
        /// <summary>
        /// Captions are read once, from the current localized strings, when the page is created.
        /// </summary>
        private string dbCreatedTask = LocalStr.CreateDatabase;
        private string readerTask = LocalStr.Createreadonlyreaderaccount;
        private string readerExtraTask = LocalStr.Createreadrestrictedwritereaderextraaccount;
        private string writerTask = LocalStr.Createreadwritewriteraccount;                       

        public CreateDbPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new CreateDbPageView(); // Recreate View 
            View.DataContext = this; // always after View,InitCmds

            InitCmds();
        }

        public override string PageTitle
        {
            get
            {
                return LocalStr.CreatedatabaseonSQLServer;
            }
        }

        public override void OnEnter()
        {            
            // Runs RecheckWorker through the async helper, so entering the page and the Refresh
            // command only read state.
            DoAsynchBaseWorkerCompleted(new RecheckWorker());
        }

        public override bool CanMoveNext
        {
            get
            {
                // The reader and extra reader are not required to move on; only the database and
                // the writer account are.
                return isDbCreated && IsWriterCreated;
            }
        }

        /// <summary>
        /// The Can... properties are computed from the flags and have no setter to raise their own
        /// notification, so each flag setter calls this instead.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged("CanCreateDb");
            OnPropertyChanged("CanCreateReader");
            OnPropertyChanged("CanCreateReaderExtra");            
            OnPropertyChanged("CanCreateWriter");    
            OnPropertyChanged("CanMoveNext");            
        }        

        #region Db
        private bool isDbCreated;
        public bool IsDbCreated
        {
            get
            {
                return isDbCreated;
            }
            set
            {
                isDbCreated = value;
                OnPropertyChanged("IsDbCreated");
                // Raised after the field changes so that CanCreateDb and the account Can...
                // properties re-read the new value.
                UpdateDependedProperties();
            }
        }

        public string DbCreatedTask
        {
            get
            {
                return dbCreatedTask;
            }
        }

        private string dbCreatedText; 
        public string DbCreatedText
        {
            get
            {
                return dbCreatedText;
            }
            set
            {
                dbCreatedText = value;
                OnPropertyChanged("DbCreatedText");
            }
        }

        public bool CanCreateDb
        {            
            get
            {
                // Example: RecheckWorker found no database, so DbExistsButProblem and IsDbCreated
                // are both false, giving true; a database of an older version leaves
                // DbExistsButProblem true, giving false.
                return !IsDbCreated && !DbExistsButProblem;                    
            }
        }

        private bool dbExistsButProblem; 
        /// <summary>
        /// Set by RecheckWorker: true means a database exists but cannot be used as it is, which
        /// blocks creation; its setter also refreshes the dependent properties.
        /// </summary>
        public bool DbExistsButProblem
        {
            get
            {
                return dbExistsButProblem;
            }
            set
            {
                dbExistsButProblem = value;
                OnPropertyChanged("DbExistsButProblem");
                UpdateDependedProperties();
            }
        }
        #endregion

        #region Reader
        private bool isReaderCreated;
        public bool IsReaderCreated
        {
            get
            {
                return isReaderCreated;
            }
            set
            {
                isReaderCreated = value;
                OnPropertyChanged("IsReaderCreated");
                UpdateDependedProperties();
            }
        }

        public string ReaderTask
        {
            get
            {
                return readerTask;
            }
        }            
        
        private string readerText;
		
        public string ReaderText
        {
            get
            {
                return readerText;
            }
            set
            {
                readerText = value; 
                OnPropertyChanged("ReaderText");
            }
        }
        
        public bool CanCreateReader
        {            
            get
            {
                // Requires a verified database; once the reader verifies, this turns false and the
                // command disables.
                return IsDbCreated && !IsReaderCreated;                
            }
        } 
        
        /// <summary>
        /// Stored without change notification; filled by the password prompt or the init
        /// parameters, and read by CreateUserWorker and RecheckWorker.
        /// </summary>
        private string readerPwd;
        public string ReaderPwd
        {
            get
            {
                return readerPwd;
            }
            set
            {
                readerPwd = value;
            }
        }

        /// <summary>
        /// True once a password is known for the account, from the prompt or the init parameters;
        /// RecheckWorker tests the login only when it is true.
        /// </summary>
        private bool readerPwdWasSet;
        public bool ReaderPwdWasSet
        {
            get
            {
                return readerPwdWasSet;
            }
            set
            {
                readerPwdWasSet = value;                    
            }
        }        
        #endregion

        #region Reader extra
        private bool isReaderExtraCreated;
		
        public bool IsReaderExtraCreated
        {
            get
            {
                return isReaderExtraCreated;
            }
            set
            {
                isReaderExtraCreated = value;                
                OnPropertyChanged("IsReaderExtraCreated");
                UpdateDependedProperties();
            }
        }		

        public string ReaderExtraTask
        {
            get
            {
                return readerExtraTask;
            }
        }

        private string readerExtraText;
		
        public string ReaderExtraText
        {
            get
            {
                return readerExtraText;
            }
            set
            {
                readerExtraText = value; 
                OnPropertyChanged("ReaderExtraText");
            }
        }
        
        public bool CanCreateReaderExtra
        {            
            get
            {
                // Same rule as CanCreateReader; it does not require the reader account to exist,
                // although RunAuto creates the accounts in order.
                return isDbCreated && !IsReaderExtraCreated;                
            }
        } 
        
        private string readerExtraPwd;
        public string ReaderExtraPwd
        {
            get
            {
                return readerExtraPwd;
            }
            set
            {
                readerExtraPwd = value;
            }
        }

        private bool readerExtraPwdWasSet;

        public bool ReaderExtraPwdWasSet
        {
            get
            {
                return readerExtraPwdWasSet;
            }
            set
            {
                readerExtraPwdWasSet = value;                    
            }
        }        
        #endregion

        #region Writer
        private bool isWriterCreated;
        public bool IsWriterCreated
        {
            get
            {
                return isWriterCreated;
            }
            set
            {
                isWriterCreated = value;
                OnPropertyChanged("IsWriterCreated");
                UpdateDependedProperties();
            }
        } 

        public string WriterTask
        {
            get
            {
                return writerTask;
            }
        }

        private string writerText;
		
        public string WriterText
        {
            get
            {
                return writerText;
            }
            set
            {
                writerText = value; 
                OnPropertyChanged("WriterText");
            }
        }
        
        public bool CanCreateWriter
        {            
            get
            {
                // Like the other account rules, only the database has to be verified; the command
                // does not wait for the reader accounts.
                return IsDbCreated && !IsWriterCreated;                
            }
        } 
        
        private string writerPwd;
        public string WriterPwd
        {
            get
            {
                return writerPwd;
            }
            set
            {                
                writerPwd = value;
            }
        }

        /// <summary>
        /// The prompt clears this flag on cancel, and CreateUserWorker then aborts instead of
        /// creating the writer.
        /// </summary>
        private bool writerPwdWasSet;

        public bool WriterPwdWasSet
        {
            get
            {
                return writerPwdWasSet;
            }
            set
            {                
                writerPwdWasSet = value;                
            }
        }        
        #endregion

        #region Cmd
        /// <summary>
        /// Assigned once by InitCmds from the constructor; the private setters keep the view from
        /// replacing them.
        /// </summary>
        public RelayCommand CreateDbCmd { get; private set; }

        public RelayCommand CreateReaderCmd { get; private set; }

        public RelayCommand CreateReaderExtraCmd { get; private set; }

        public RelayCommand CreateWriterCmd { get; private set; }
        
        public RelayCommand RefreshCmd { get; private set; }        
        #endregion
    }
}
