using System;

namespace Melvitia.Setup.Common
{
    /** <summary>
     *  Descibes local MSSQL instance.
     *  </summary>
     */
    public class MssqlInstanceInfo
    {
      public enum PortTypeEnum
      {
         Static,
         Dynamic,
         BadConf
      }

      /** <summary>
       *  Instance name.
       *  </summary>
       */
      public string Name { get; set; }

      /// <summary>
      /// This is the name of the default instance. It is compared with the upper-cased Name, so any
      /// letter case matches.
      /// </summary>
      private const string DEF_INSTANCE_NAME = @"MSSQLSERVER";

      /** <summary>
       *  Name of service program. 
       *  </summary>
       */
      public string ServiceProgName
      {
         get
         {
            // A null Name throws here. The default instance keeps its own service name, while a
            // named instance gets a prefix. For example, "sqlexpress" gives "MSSQL$SQLEXPRESS".
            if (Name.ToUpper() == DEF_INSTANCE_NAME)
            {
               return DEF_INSTANCE_NAME;
            }

            return string.Format(@"MSSQL${0}", Name.ToUpper());
         }
      }

      /** <summary>
       *  Name of registry key.
       *  </summary>
       */
      public string RegKeyName { get; set; }

      /** <summary>
       *  True for 64 bit SQL server, false for 32 bit SQL server.
       *  </summary>
       */
      public bool Is64Bit { get; set; }

      /** <summary>
       *  Port number.
       *  </summary>
       */
      public int Port { get; set; }

      /** <summary>
       *  Port type. 
       *  </summary>
       */
      public PortTypeEnum PortType { get; set; }

      /** <summary>
       *  True if TCP enabled, false otherwise.
       *  </summary>
       */
      public bool TcpEnabled { get; set; }

      /** <summary>
       *  True if listen on all IP addresses, false otherwise.
       *  </summary>
       */
      public bool ListenOnAllIPs { get; set; }

      /** <summary>
       *  SQL server version.
       *  </summary>
       */
      public MssqlVerInfo VerInfo { get; set; }

      /** <summary>
       *  Set info about SQL server version.
       *  </summary>
       *  <param name="verStr">Version string in format MM.mm.bbbb where MM is major version, mm is minor version, b is build number.</param>
       *  <exception cref="System.Exception">Unable to parse version string.</exception>
       */
     public void SetVersion(string verStr)
     {
        // Retrieve version.
        VerInfo = MssqlVerInfo.VersionToInfo(verStr);
     }
    }
}
