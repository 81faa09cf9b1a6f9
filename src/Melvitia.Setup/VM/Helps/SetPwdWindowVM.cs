using Melvitia.GUICompoment.MVVMCommon;

namespace Melvitia.Setup.VM.Helps
{
    /// <summary>
    /// View model of SetPwdWindow. The window copies the entered password into Password when OK is
    /// pressed (a PasswordBox cannot bind); otherwise Password stays "".
    /// </summary>
    public class SetPwdWindowVM : ViewModelBase
    {
        string user;
        string userDetail;

        public SetPwdWindowVM()
        {
            Password = "";
        }

        public string User
        {
            get { return user; }
            set { user = value; OnPropertyChanged("User"); }
        }

        public string UserDetail
        {
            get { return userDetail; }
            set { userDetail = value; OnPropertyChanged("UserDetail"); }
        }

        public string Password { get; set; }
    }
}
