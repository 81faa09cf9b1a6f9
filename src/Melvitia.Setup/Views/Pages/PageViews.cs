/*
 * Partial halves of the setup wizard's page controls, one class per page. Each constructor only
 * calls InitializeComponent, which builds the control tree and its bindings from the page's
 * markup, so layout and behaviour live there or in the page view models.
 */
using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    // One view per page; each page view model sets the DataContext.

    public partial class WelcomePageView : UserControl
    {
        public WelcomePageView() { InitializeComponent(); }
    }

    public partial class InitWizardPageView : UserControl
    {
        public InitWizardPageView() { InitializeComponent(); }
    }

    public partial class PrerequisitiesPageView : UserControl
    {
        /// <summary>
        /// PrerequisitiesVM creates this view in its own constructor, so building that view model
        /// also builds these controls.
        /// </summary>
        public PrerequisitiesPageView() { InitializeComponent(); }
    }

    public partial class InstallSqlSrvPageView : UserControl
    {
        public InstallSqlSrvPageView() { InitializeComponent(); }
    }

    public partial class CreateDbPageView : UserControl
    {
        public CreateDbPageView() { InitializeComponent(); }
    }

    public partial class InstallManagerViewerPageView : UserControl
    {
        public InstallManagerViewerPageView() { InitializeComponent(); }
    }

    public partial class ConfigureServicesPageView : UserControl
    {
        public ConfigureServicesPageView() { InitializeComponent(); }
    }

    public partial class FirewallRulesPageView : UserControl
    {
        public FirewallRulesPageView() { InitializeComponent(); }
    }

    public partial class FinishPageView : UserControl
    {
        public FinishPageView() { InitializeComponent(); }
    }

    public partial class ManualPageView : UserControl
    {
        public ManualPageView() { InitializeComponent(); }
    }
}
