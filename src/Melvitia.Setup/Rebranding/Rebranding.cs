namespace Melvitia.Setup.Rebranding
{
    /// <summary>
    /// The names under which the product is installed. Instance is ready at type initialisation, since
    /// static fields (Consts.DATABASE, the firewall rule names) read it.
    /// </summary>
    public class Rebranding
    {
        public static readonly Rebranding Instance = new Rebranding();

        public RebrandingSource Source { get; private set; }

        Rebranding()
        {
            Source = new RebrandingSource
            {
                DatabaseName = "ObtaZa",
                CdbName = "Melvitia ObtaZa",
                ReportFileNamePrefix = "ObtaZa_Install_DB_And_Services_Rpt",
            };
        }
    }

    public class RebrandingSource
    {
        /// <summary>
        /// Pasted unquoted into CREATE DATABASE and USE, so it must be a plain T-SQL identifier.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Product name: the folder of the reports under Documents and the prefix of the firewall rule names.
        /// </summary>
        public string CdbName { get; set; }

        /// <summary>
        /// Start of the report file names.
        /// </summary>
        public string ReportFileNamePrefix { get; set; }
    }
}
