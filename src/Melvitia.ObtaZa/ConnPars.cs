/*
 * Holds the settings from which Cdb builds its connection strings: server type, server name,
 * authentication mode, credentials and database name.
 */
using System;

namespace Melvitia.ObtaZa
{
  public class ConnPars
  {
    /// <summary>
    /// Defaults to ServerTypeEnum.none with empty strings; Cdb turns that into connection strings
    /// with an empty data source.
    /// </summary>
    public ConnPars()
    {
      this.ServerType = ServerTypeEnum.none;
      this.Server = string.Empty;
      this.OSAuth = false;
      this.User = string.Empty;
      this.Password = string.Empty;
      this.Database = string.Empty;
    }

    public ServerTypeEnum ServerType { get; set; }
    public string Server { get; set; }
    public bool OSAuth { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string Database { get; set; }

    /// <summary>
    /// Copies every setting into a new instance; String.Copy throws on null, so Clone fails if any
    /// string property was set to null.
    /// </summary>
    public ConnPars Clone()
    {
      ConnPars conn = new ConnPars();

      conn.ServerType = this.ServerType;
      conn.Server = String.Copy(this.Server);
      conn.OSAuth = this.OSAuth;
      conn.User = String.Copy(this.User);
      conn.Password = String.Copy(this.Password);
      conn.Database = String.Copy(this.Database);

      return conn;
    }
  }
}
