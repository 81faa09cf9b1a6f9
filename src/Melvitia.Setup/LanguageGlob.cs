using System.Globalization;

namespace Melvitia.Setup
{
    /// <summary>
    /// The language of the wizard's texts; worker threads take it over as their UI culture.
    /// </summary>
    public static class LanguageGlob
    {
        static CultureInfo selectedCulture = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Never null: a null value selects the invariant (English) texts.
        /// </summary>
        public static CultureInfo SelectedCulture
        {
            get { return selectedCulture; }
            set { selectedCulture = value ?? CultureInfo.InvariantCulture; }
        }
    }
}
