using System.Security.Principal;
using System.Windows;
using Melvitia.Setup.Views.Pages;
using WPFCustomMessageBox;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// First page: the user chooses how to prepare the machine. It is not a wizard page, so it records
    /// no result, and MainWindowVM reuses it whenever the user comes back.
    /// </summary>
    public class WelcomePageVM : PageVMBase
    {
        public enum WhatToDoEnum
        {
            FullAuto,
            AutoWithEnteringPwds,
            Manual
        }

        WhatToDoEnum whatToDo = WhatToDoEnum.FullAuto;

        public WelcomePageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new WelcomePageView();
            View.DataContext = this;
        }

        public override string PageTitle { get { return CdbName; } }

        public override bool MoveNextBtnVisible { get { return true; } }

        public override bool QuitBtnVisible { get { return true; } }

        public override bool CanMoveNext { get { return true; } }

        public WhatToDoEnum WhatToDo
        {
            get { return whatToDo; }
            set { whatToDo = value; OnPropertyChanged("WhatToDo"); }
        }

        /// <summary>
        /// The check before the wizard starts: registry, services, firewall and the installers need
        /// administrator rights, which the manifest asks for but which an account without them never
        /// gets. Returns false to stay on this page.
        /// </summary>
        public override bool OnMoveNext(bool success)
        {
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                return true;
            CustomMessageBox.ShowOK(LocalStr.AdministratorRightsAreRequired, LocalStr.Error, LocalStr.DLG_Ok, MessageBoxImage.Error);
            return false;
        }
    }
}
