/*
 * Writes one packet of online multilogger data through a single CdbContext whose connection opens
 * in the constructor and stays open until Dispose. Channel rows go through
 * procInsertOnlineMulDataToTmp, and only the first such call on an instance is flagged as the
 * start of a new sample. Because the flag only ever changes from true to false, reusing an
 * instance for a second packet would mark none of its rows as a new sample.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using Melvitia.Types;
using Melvitia.Utils.ConvertUtils;

namespace Melvitia.ObtaZa
{
  public class MultiloggerOnlineCdbStorer : IDisposable // Pouzivat pro pakety dat - nove, pro kazdy paket se musi vytvorit nova instance
  {
    private CdbContext ctx;
    private bool disposed = false;
    private bool isNewSample = true;

    public MultiloggerOnlineCdbStorer(string connString)
    {
      this.ctx = new CdbContext(connString);
      // An explicitly opened connection stays open across the context's calls, so every procedure
      // call of this instance runs on the same connection.
      if (this.ctx.Database.Connection.State != System.Data.ConnectionState.Open)
      {
        this.ctx.Database.Connection.Open();
      }
    }

    public virtual void procInsertOnlineMulDataToTmp(int phys_chan_number, Byte id_generic_data_type,
      string description, string quantity_name, string data_unit, Byte decimal_places, string bin_desc_0, string bin_desc_1,
      FloatAndState value, FloatAndState value_min, FloatAndState value_max, bool state, bool alarm_1, bool alarm_2)
    {
      this.ctx.procInsertOnlineMulDataToTmp(this.isNewSample, phys_chan_number, id_generic_data_type,
        description, quantity_name, data_unit, decimal_places, bin_desc_0, bin_desc_1, value, value_min, value_max,
        state, alarm_1, alarm_2);
      // Every call after the first passes false.
      this.isNewSample = false;
    }

    public virtual void procInsertDataLinkMul(string src_name, DateTime date_time_soap, DateTime sample_date, int serial_number, string name,
      int code, byte[] alarms_1, byte[] alarms_2, byte[] flags, int interval, string last_sample_from_ip)
    {
      this.ctx.procInsertDataLinkMul(src_name, date_time_soap, sample_date, serial_number, name,
        code, alarms_1, alarms_2, flags, interval, last_sample_from_ip);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // A repeated Dispose returns here, so the context is disposed only once.
      if (this.disposed) return;
      if (disposing)
      {
        this.ctx.Dispose();
      }

      this.disposed = true;
    }
  }
}
