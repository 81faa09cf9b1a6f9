/*
 * Pairs a wizard step's display text with the page view model type that MainWindowVM instantiates.
 */
using System;

namespace Melvitia.Setup.VM
{
    public class PageInfo
    {
        public string Info { get; set; }

        public Type VMType { get; set; }
        
    }
}
