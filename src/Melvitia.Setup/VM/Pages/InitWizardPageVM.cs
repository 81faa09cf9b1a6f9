/*
 * Collects the four database account passwords before the preparation wizard starts. Depending on
 * InitWizType, OnMoveNext either checks the four typed passwords, asks the user to confirm the
 * start and copies them, or generates four 8-character alphanumeric passwords. Either way it
 * stores them in mainWindowVM.InitPars and sets IsSet; any other choice throws.
 */
using System;
using System.Web.Security;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Melvitia.GUICompoment.MVVMCommon;
using Melvitia.Setup.Common;
using Melvitia.Setup.Views.Pages;
using WPFCustomMessageBox;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.VM.Pages
{
    public class InitWizardPageVM : PageVMBase
    {
        /// <summary>
        /// Chooses how OnMoveNext fills InitPars: with generated passwords or with the ones the
        /// user typed.
        /// </summary>
        public enum InitWizTypeEnum
        {
            GenPwdsAutomatically,
            EnterPasswords
        }

        /// <summary>
        /// The fields start as empty strings, not null, so the Length checks in OnMoveNext work
        /// even before the user types anything.
        /// </summary>
        string saPwd = "";
        string writerPwd = "";
        string readerPwd = "";
        string readerExtraPwd = "";
        InitWizTypeEnum initWizType;

        public InitWizardPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {            
            View = new InitWizardPageView();
            View.DataContext = this;
        }

        public override bool MoveBackBtnVisible
        {
            get
            {
                return true;
            }
        }

        public override bool StartBtnVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True when any command-line argument contains "detail" (case-sensitive); element zero,
        /// the program's own path, is searched too.
        /// </summary>
        public override bool MoveNextBtnVisible 
        {
            get
            {
                return Environment.GetCommandLineArgs().Any(x => x.Contains("detail"));
            }
        }

        public override bool CanMoveNext
        {
            get
            {
                return true;
            }
        }

        public override bool QuitBtnVisible
        {
            get
            {
                return true;
            }
        }

        public override string PageTitle
        {
            get
            {
                return LocalStr.Passwords;
            }
        }

        public string SaPwd
        {
            get
            {
                return saPwd;
            }
            set
            {
                saPwd = value;
                OnPropertyChanged("SaPwd");
            }
        }
        public string WriterPwd
        {
            get
            {
                return writerPwd;
            }
            set
            {
                writerPwd = value;
                OnPropertyChanged("WriterPwd");
            }
        }
        public string ReaderPwd
        {
            get
            {
                return readerPwd;
            }
            set
            {
                readerPwd = value;
                OnPropertyChanged("ReaderPwd");
            }
        }
        public string ReaderExtraPwd
        {
            get
            {
                return readerExtraPwd;
            }
            set
            {
                readerExtraPwd = value;
                OnPropertyChanged("ReaderExtraPwd");
            }
        }

        public override bool OnMoveNext(bool success)
        {

            switch (InitWizType)
            {
                case InitWizTypeEnum.EnterPasswords:
                    // Every password must be 4 to 128 characters long; a 3-character sa password
                    // shows the warning and returns false, and nothing is copied to InitPars.
                    if (SaPwd.Length < 4 || SaPwd.Length > 128 || WriterPwd.Length < 4 || WriterPwd.Length > 128 || ReaderPwd.Length < 4 || ReaderPwd.Length > 128 || ReaderExtraPwd.Length < 4 || ReaderExtraPwd.Length > 128)
                    {
                        _ = CustomMessageBox.ShowOK(LocalStr.Passwordlengthmustbebetween4and128characters, "", LocalStr.DLG_Ok, MessageBoxImage.Exclamation);
                        return false;
                    }

                    // Any answer other than Yes returns false and leaves InitPars unchanged.
                    var resDLG = CustomMessageBox.ShowYesNo(LocalStr.FromThisMomentPreparationWizardStartsDoYouWantToContinue, "", LocalStr.DLG_Yes, LocalStr.DLG_No, MessageBoxImage.Question);
                    if (resDLG != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    else
                    {
                        // The typed values are copied only after the user confirms; IsSet is
                        // raised last, after all four passwords are in place.
                        mainWindowVM.InitPars.SaPwd = SaPwd;
                        mainWindowVM.InitPars.WriterPwd = WriterPwd;
                        mainWindowVM.InitPars.ReaderPwd = ReaderPwd;
                        mainWindowVM.InitPars.ReaderExtraPwd = ReaderExtraPwd;
                        mainWindowVM.InitPars.IsSet = true;
                    }
                    return true;
                case InitWizTypeEnum.GenPwdsAutomatically:
                    // Each password is generated separately, so the four are independent; the text
                    // boxes are not filled.
                    mainWindowVM.InitPars.SaPwd = GenAlfaNumPwd(8);
                    mainWindowVM.InitPars.WriterPwd = GenAlfaNumPwd(8);
                    mainWindowVM.InitPars.ReaderPwd = GenAlfaNumPwd(8);
                    mainWindowVM.InitPars.ReaderExtraPwd = GenAlfaNumPwd(8);

                    mainWindowVM.InitPars.IsSet = true;
                    return true;
                default:
                    // Reached only for a value outside the two enum members, for example an int
                    // cast to InitWizTypeEnum.
                    throw new InvalidOperationException("InitWizardPageVM.OnMoveNext()");
            }
        }

        /// <summary>
        /// For length 0 the loop is skipped and "" is returned; a negative length makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GenAlfaNumPwd(int length)
        {
            string result = "";

            while (result.Length < length)
            {
                // Each round asks for a 5-character password with no minimum number of
                // non-alphanumeric characters, so a round can still contain symbols.
                string pwdTmp = Membership.GeneratePassword(5, 0);
                pwdTmp = Regex.Replace(pwdTmp, "[^a-zA-Z0-9]", m => "");
                pwdTmp = Regex.Replace(pwdTmp, "[Il]", m => "");
                result += pwdTmp;
            }

            // Rounds add 0 to 5 characters each, so the result can run past the target length and
            // is cut to exactly that length.
            return result.Substring(0, length);
        }

        /// <summary>
        /// Bound to the view's choice and read only in OnMoveNext; changing it has no effect on
        /// InitPars until then.
        /// </summary>
        public InitWizTypeEnum InitWizType
        {
            get
            {
                return initWizType;
            }
            set
            {
                initWizType = value;
                OnPropertyChanged("InitWizType");
            }
        }
    }
}
