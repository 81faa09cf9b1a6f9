/*
 * Turns a SQL Server version string into a product name and a support flag. VersionToInfo parses
 * the string, then compares it against a static table sorted in ascending version order, and
 * returns a new MssqlVerInfo named after the band the version falls into. Versions below the first
 * table entry are marked unsupported. Versions past the last band stay supported and get either
 * the last entry's name or a "newer" label.
 */
using System;
using System.Collections.Generic;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Contains version inforamtion for Microsoft SQL Server.
     *  </summary>
     */
    public class MssqlVerInfo
    {
        #region Public properties
        /** <summary>
         *  Version.
         *  </summary>
         */
        public Version Version { get; set; }

        /** <summary>
         *  String describing version.
         *  </summary>
         */
        public string Name {get; set;}

        /** <summary>
         *  Is it supported by actual DldbSoapService version, or not. 
         *  </summary>
         */
        public bool SupportedByCDB { get; set; }
        #endregion Public properties

        #region Static helper methods for version
        /** <summary>
         *  List with version description.
         *  </summary>
         */
        static readonly List<MssqlVerInfo> MssqlVerInfos = new List<MssqlVerInfo>
        {
          new MssqlVerInfo
          {
              Version = new Version(9, 0),
              Name = "SQL Server 2005"
          },
          new MssqlVerInfo
          {
              Version = new Version(10, 0),
              Name = "SQL Server 2008"
          },
          new MssqlVerInfo
          {
              Version = new Version(10,50),
              Name = "SQL Server 2008 R2"
          },
          new MssqlVerInfo
          {
              Version = new Version(11, 0),
              Name = "SQL Server 2012"
          },
          new MssqlVerInfo
          {
              Version = new Version(12, 0),
              Name = "SQL Server 2014"
          }
        };

        /** <summary>
         *  Convert Microsoft SQL server version string to useful info.
         *  </summary>
         *  <param name="verStr">Version string.</param>
         *  <returns>Version info.</returns>
         */
        public static MssqlVerInfo VersionToInfo(string verStr)
        {
            // Parse.
            Version ver = new Version();
            
            // A null or unparseable string makes TryParse return false, so the exception reaches
            // callers such as MssqlInstanceInfo.SetVersion.
            if (!Version.TryParse(verStr, out ver)) 
            {
                throw new Exception(LocalStr.UnableToParseMssqlVersion);
            }

            // Lowest version.
            MssqlVerInfo info = new MssqlVerInfo
            {
                Version = ver,
                SupportedByCDB = false,
                Name = LocalStr.SQLServerOlderThen2005NotSupported
            };

            // For example, "8.0.2039" compares below 9.0, so the unsupported default is returned
            // unchanged.
            if (ver.CompareTo(MssqlVerInfos[0].Version) < 0)
            {
                return info;
            }

            info.SupportedByCDB = true;

            // Each entry is paired with the next one as a half-open range, so the table must stay
            // in ascending order. For example, 10.50.1600 is >= 10.50 and < 11.0, which gives "SQL
            // Server 2008 R2".
            for (int i = 0; i < MssqlVerInfos.Count - 1; ++i)
            {
                if ((ver.CompareTo(MssqlVerInfos[i].Version) >= 0) &&
                   (ver.CompareTo(MssqlVerInfos[i + 1].Version) < 0))
                {
                    info.Name = MssqlVerInfos[i].Name;
                    return info;
                }
            }

            // Only versions at or above the last entry reach this point. 12.0.2000 shares major 12
            // and is named after that entry, while 13.0 falls through to the newer label.
            if (ver.Major == MssqlVerInfos[MssqlVerInfos.Count - 1].Version.Major)
            {
                info.Name = MssqlVerInfos[MssqlVerInfos.Count - 1].Name;
                return info;
            }

            // Newest one. 
            info.Name = LocalStr.NewerThenSQLServer2014;
            return info;
        }
        #endregion Static methods for version
    }
}
