using WPFCustomMessageBox;

namespace Melvitia.Setup.VM.Pages
{
    /// <summary>
    /// Abstract class for all WizardPages
    /// </summary>
    public abstract class WizardPageVM : PageVMBase
    {
        public WizardPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM) { }

        /// <summary>
        /// btnMoveNext visibility
        /// </summary>
        public override bool MoveNextBtnVisible
        {
            get
            {
                // Manual buttons are hidden while the automatic run moves through the pages.
                return !mainWindowVM.AutoInProgress;
            }
        }
        /// <summary>
        /// btnInterrupt visibility
        /// </summary>
        public override bool InterruptBtnVisible
        {
            get
            {
                return !mainWindowVM.AutoInProgress;
            }
        }

        /// <summary>
        /// Actions preformed after clicking on btnMoveNext
        /// </summary>
        /// <param name="success">If all actions in the wizard page were sucessfull</param>
        /// <returns>true</returns>
        public override bool OnMoveNext(bool success)
        {
            //Adds page Result inPageResults
            mainWindowVM.Parameters.PageResults.Add(new PageResult() { PageTitle = PageTitle, Steps = Steps, SuccDone = CanMoveNext && success });
            // Never vetoes. A page that cannot move next is recorded as failed whatever success
            // says, and each call adds another result entry.
            return true;
        }
    }
}
