using System.ComponentModel;
using System.Windows;
using Melvitia.Setup.VM;

namespace Melvitia.Setup
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowVM(this);
        }

        /// <summary>
        /// Set by the Quit command just before it closes the window; any other attempt to close is
        /// refused, so the wizard is left only through Quit.
        /// </summary>
        public bool IsClosingAllowed { get; set; }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !IsClosingAllowed;
        }
    }
}
