using System.Windows;
using Melvitia.Setup.VM.Helps;

namespace Melvitia.Setup.Views
{
    public partial class SetPwdWindow : Window
    {
        public SetPwdWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot bind, so the password is handed to the view model here; Cancel leaves it "".
        /// </summary>
        void Ok_Click(object sender, RoutedEventArgs e)
        {
            ((SetPwdWindowVM)DataContext).Password = pwdBox.Password;
            DialogResult = true;
        }
    }
}
