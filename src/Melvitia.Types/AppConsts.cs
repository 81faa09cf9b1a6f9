/*
 * Holds the application's identity (company names, application names, customer id, supported
 * firmware) and the two folders it works in, starting from built-in defaults that a derived class
 * can override. The constructor applies the defaults through the virtual InitToMelvitia. The
 * derived class then sets AppName and AppNameLong and calls LoadInitFile, which reads an INI file
 * named after the running executable and may replace the company, names and customer id.
 * LoadInitFile then fixes SWApi and SupportedFWx and creates the folders, so the folder properties
 * stay null until it has run.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    public abstract class AppConsts
    {
        /// <summary>
        /// Folder segment between the base special folder and AppName; it keeps the default value
        /// unless the INI file names a company, whose text then replaces it.
        /// </summary>
        private String companyFolderPart;

        /// <summary>
        /// Because InitToMelvitia is virtual, an override in a derived class runs here, before that
        /// class's constructor body.
        /// </summary>
        protected AppConsts()
        {
            InitToMelvitia();
        }


        /// <summary>
        /// Name of Company.
        /// </summary>
        public String Company { get; protected set; }
        /// <summary>
        /// Long name of Company
        /// </summary>
        public String CompanyLong { get; protected set; }
        /// <summary>
        /// Application name without Company name.
        /// </summary>
        public String AppName { get; protected set; }
        /// <summary>
        /// Long name of entire application - Company + application name.
        /// </summary>
        public String AppNameLong { get; protected set; }

        /// <summary>
        /// True if the default company is the logger owner.
        /// </summary>
        public bool IsMelvitia { get; protected set; }

        /// <summary>
        /// Api version MSPlus
        /// </summary>
        public byte SWApi { get; protected set; }
        public byte[] SupportedFWx { get; protected set; }

        public byte CustId { get; protected set; }

        public String MSSWName
        {
            get
            {
                // Only Company is lower-cased, so a match needs the constant itself to be lower
                // case.
                if (Company.ToLower() == StrConst.FixCompanyDalrozo)
                {
                    return StrConst.FixDalrozoMSPlus;
                }
                else
                {
                    return StrConst.FixOtherMSPlus;
                }
            }
        }

        /// <summary>
        /// Default data folder.
        /// </summary>
        public String DefaultDataFolder { get; private set; }
        /// <summary>
        /// Local user folder with settings. 
        /// </summary>
        public String AppDataFolder { get; private set; }

        /// <summary>
        /// Resets identity to the defaults. It is called both from the constructor and from the
        /// catch in LoadInitFile, which restores AppName and AppNameLong separately.
        /// </summary>
        protected virtual void InitToMelvitia()
        {
            IsMelvitia = true;
            companyFolderPart = "OrbitekLoggers";
            Company = "Orbitek";
            CompanyLong = StrConst.FixCompanyLongMelvitia;
            CustId = MultiloggerConsts.CUST_ID_MELVITIA;
        }

        /// <summary>
        /// Builds both folder paths from companyFolderPart and AppName and creates any that are
        /// missing. AppName must be non-null, since Path.Combine rejects null parts and that
        /// failure is not wrapped.
        /// </summary>
        private void SetAppFolders()
        {
            // Personal is the user's documents folder, so this path is per user, while
            // AppDataFolder is under the machine-wide common application data.
            DefaultDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), companyFolderPart, AppName);
            try
            {
                if (!Directory.Exists(DefaultDataFolder))
                {
                    Directory.CreateDirectory(DefaultDataFolder);
                }
            }
            catch (Exception ex)
            {
                // Keeps the original failure as InnerException; AppDataFolder is then left
                // uncomputed.
                throw new IOException(String.Format(StrConst.FmtExceptionCreatingDefFolder, DefaultDataFolder, ex.Message), ex);
            }

            // app data    
            AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyFolderPart, AppName);
            try
            {
                if (!Directory.Exists(AppDataFolder))
                {
                    Directory.CreateDirectory(AppDataFolder);
                }
            }
            catch (Exception ex)
            {
                throw new IOException(String.Format(StrConst.FmtExceptionCreatingAppFolder, AppDataFolder, ex.Message), ex);
            }
        }


        /// <summary>
        /// Loads init file.
        /// </summary>
        public void LoadInitFile()
        {
            // Any exception from reading or parsing resets identity to the defaults. The finally
            // block still runs, so the folders are always set, and an exception from SetAppFolders
            // still escapes. AppName and AppNameLong are set by the derived class before this call,
            // so a failed read puts them back as well.
            String appName = AppName, appNameLong = AppNameLong;
            try
            {
                /* Load data from init file. */
                String path = Process.GetCurrentProcess().MainModule.FileName;
                String toLoad = "";
                // Takes the executable path up to and including the last FixPathDot, then appends
                // the INI extension. With no such occurrence max is -1, nothing is copied, and
                // only the bare extension is tried, relative to the current directory.
                int max = path.LastIndexOf(StrConst.FixPathDot);
                for (int i = 0; i <= max; i++)
                    {
                        toLoad += path[i];
                    }
                    toLoad += StrConst.FixPathExtINI;
                    if (File.Exists(toLoad))
                    {
                        using (StreamReader iniReader = new StreamReader(toLoad))
                        {
                            string line;
                            string CompanyString = StrConst.FixCompany;
                            string CompanyLongString = StrConst.FixCompanyLong;
                            String appNameString = StrConst.FixAppName;
                            String appNameLongString = StrConst.FixAppNameLong;
                            String custIdString = StrConst.FixCustomID;
                            while ((line = iniReader.ReadLine()) != null)
                            {
                                // Values are read only after the first line containing the section
                                // label. The inner loop then consumes every remaining line, so
                                // later labels are treated as ordinary lines and the outer loop
                                // ends with it.
                                if (line.Contains(StrConst.FixINIFileKeyLabel))
                                {
                                    // Records whether a long form was already seen, so a later
                                    // short form does not overwrite it; a long form seen after the
                                    // short one still replaces the copy.
                                    bool companyLongReaded = false;
                                    bool appNameLongReaded = false;
                                    while ((line = iniReader.ReadLine()) != null)
                                    {
                                        String[] splits = { StrConst.FixINIFileSplitEqual };
                                        if (line.Contains(CompanyString))
                                        {
                                            // Lines that also contain the long key are left to the
                                            // long-key branch below.
                                            if (!line.Contains(CompanyLongString))
                                            {
                                                IsMelvitia = false;
                                                // A count of 2 keeps any further separators inside
                                                // the value. A line with the key but no separator
                                                // fails at index 1, which sends control to the
                                                // catch.
                                                Company = line.Split(splits, 2, StringSplitOptions.None)[1];
                                                companyFolderPart = Company;
                                                if (!companyLongReaded)
                                                {
                                                    CompanyLong = Company;
                                                }
                                            }
                                        }
                                        if (line.Contains(CompanyLongString))
                                        {
                                            CompanyLong = line.Split(splits, 2, StringSplitOptions.None)[1];
                                            companyLongReaded = true;
                                        }
                                        if (line.Contains(appNameString))
                                        {
                                            if (!line.Contains(appNameLongString))
                                            {
                                                AppName = line.Split(splits, 2, StringSplitOptions.None)[1];
                                                if (!appNameLongReaded)
                                                {
                                                    AppNameLong = AppName;
                                                }
                                            }
                                        }
                                        if (line.Contains(appNameLongString))
                                        {
                                            AppNameLong = line.Split(splits, 2, StringSplitOptions.None)[1];
                                            appNameLongReaded = true;
                                        }

                                        byte custId;
                                        if (line.Contains(custIdString))
                                        {
                                            // Without a count, index 1 is only the text between
                                            // the first and second separators. A value that does
                                            // not parse as 0 to 255 leaves CustId unchanged.
                                            if (byte.TryParse(line.Split(splits, StringSplitOptions.None)[1], out custId))
                                            {
                                                CustId = custId;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
            }
            catch
            {
                /* Set default values */
                InitToMelvitia();
                AppName = appName;
                AppNameLong = appNameLong;
            }
            finally
            {
                SWApi = 0;
                SupportedFWx = new byte[] { 8, 5, 0, 0 };
                
                SetAppFolders();
            }
        }
    }
}
