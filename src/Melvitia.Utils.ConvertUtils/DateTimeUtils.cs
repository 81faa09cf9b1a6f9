using System;
using System.Text;
using System.Threading;

namespace Melvitia.Utils.ConvertUtils
{
    public static class DateTimeUtils
    {

        #region Multiloger
        /// <summary>
        /// Convert MSP430 date and time to DateTime. Bytes takes from TRTCYMDHMS.
        /// CAUTION: Unlike BytesToDateTime(), MSP bytes take only 4 bytes - seconds since (1.1.2000, 00:00). With frequency = off, there is TC also in the bytes.
        /// </summary>
        /// <param name="aBytes"></param>
        /// <param name="aIndex"></param>
        /// <returns></returns>
        public static DateTime MSPBytesToDateTime(byte[] aBytes, int aIndex)
        {
            // The epoch is 1 January 2000 and the result has DateTimeKind.Unspecified, so no time
            // zone is applied in either direction.
            DateTime startDate = new DateTime(2000, 1, 1);
            byte[] seconds = new byte[4];
            // The device stores the two 16-bit halves swapped: bytes 2,3 hold the low word and
            // bytes 0,1 the high word, each little-endian. Raw 0x00 0x01 0x02 0x00 becomes
            // 0x00010002 = 65538 s, i.e. 2000-01-01 18:12:18.
            seconds[0] = aBytes[aIndex + 2];
            seconds[1] = aBytes[aIndex + 3];
            seconds[2] = aBytes[aIndex];
            seconds[3] = aBytes[aIndex + 1];

            return startDate.AddSeconds(BitConverter.ToUInt32(seconds, 0));
        }

        /// <summary>
        /// Convert DateTime to MSP430 date and time and write the value to correspondent bytes of TRTCYMDHMS. 
        /// CAUTION: Unlike DateTimeToBytes(), MSP bytes take only 4 bytes - seconds since (1.1.2000, 00:00). If frequency is off, there is also TC written in the bytes.
        /// </summary>
        /// <param name="aDt"></param>
        /// <param name="aBytes"></param>
        /// <param name="aIndex"></param>
        public static void DateTimeToMSPBytes(DateTime aDt, byte[] aBytes, int aIndex)
        {
            // Dates before 2000 give negative seconds, and the cast to uint of a negative double
            // does not produce a meaningful timestamp. The cast also drops fractional seconds.
            DateTime startDate = new DateTime(2000, 1, 1);
            TimeSpan elapsed = aDt - startDate;
            byte[] seconds = BitConverter.GetBytes((uint)elapsed.TotalSeconds);

            // Inverse of MSPBytesToDateTime: the high word goes first and the low word second,
            // each little-endian.
            aBytes[aIndex] = seconds[2];
            aBytes[aIndex + 1] = seconds[3];
            aBytes[aIndex + 2] = seconds[0];
            aBytes[aIndex + 3] = seconds[1];
        }
        #endregion

        #region Harmonica
        /// <summary>
        /// Convert MSP430 date and time to DateTime. Bytes takes from TRTCTimeSpan.
        /// CAUTION: Unlike BytesToDateTime(), MSP bytes take only 4 bytes - seconds since (1.1.2000, 00:00). Type UINT.
        /// </summary>
        /// <param name="aBytes">input byte array</param>
        /// <param name="aIndex">index of bytes to be processed</param>
        /// <returns>date and time correspondent to input bytes</returns>
        public static DateTime BytesToDateTime(byte[] aBytes, int aIndex)
        {
            // Plain little-endian uint seconds since 2000 with no word swap, unlike the Multiloger
            // layout. The range reaches about year 2136.
            DateTime startDate = new DateTime(2000, 1, 1);
            byte[] seconds = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                seconds[i] = aBytes[i + aIndex];
            }

            return startDate.AddSeconds(BitConverter.ToUInt32(seconds, 0));
        }

        /// <summary>
        /// Convert DateTime to MSP430 date and time and write the value to correspondent bytes of TRTCTimeSpan. 
        /// CAUTION: Unlike DateTimeToBytes(), MSP bytes take only 4 bytes - seconds since (1.1.2000, 00:00). Type UINT.
        /// </summary>
        /// <param name="aDt">input DateTime</param>
        /// <param name="aBytes">output byte array</param>
        /// <param name="aIndex">index where to write bytes</param>
        public static void DateTimeToBytes(DateTime aDt, byte[] aBytes, int aIndex)
        {
            DateTime startDate = new DateTime(2000, 1, 1);
            TimeSpan elapsed = aDt - startDate;
            byte[] seconds = BitConverter.GetBytes((uint)elapsed.TotalSeconds);

            for (int i = 0; i < 4; i++)
            {
                aBytes[i + aIndex] = seconds[i];
            }
        }

        /// <summary>
        /// Convert bytes to TimeSpan
        /// </summary>
        /// <param name="aBytes">input byte array</param>
        /// <param name="aIndex">index of bytes to be processed</param>
        /// <returns>TimeSpan</returns>
        public static TimeSpan BytesToTimeSpan(byte[] aBytes, int aIndex)
        {
            byte[] seconds = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                seconds[i] = aBytes[i + aIndex];
            }

            // Signed, so the span may be negative. new TimeSpan(0, 0, s) accepts any int value.
            return new TimeSpan(0, 0, BitConverter.ToInt32(seconds, 0));
        }

        /// <summary>
        /// Convert TimeSpan to bytes
        /// </summary>
        /// <param name="aTimeSpan">input TimeSpan</param>
        /// <param name="aBytes">output byte array</param>
        /// <param name="aIndex">index where to write bytes</param>
        public static void TimeSpanToBytes(TimeSpan aTimeSpan, byte[] aBytes, int aIndex)
        {
            // Fractional seconds are truncated toward zero, and spans longer than int.MaxValue
            // seconds (about 68 years) cannot be represented.
            byte[] seconds = BitConverter.GetBytes((int)aTimeSpan.TotalSeconds);

            for (int i = 0; i < 4; i++)
            {
                aBytes[i + aIndex] = seconds[i];
            }
        }

        #endregion
    }

    /// <summary>
    ///  Timer that reports the device time each time its second changes
    /// </summary>
    public class DeviceDateTimeTimer : IDisposable
    {
        // attributes
        private System.Timers.Timer timer;
        public DateTime LastTimeReaded { get; private set; }
        public DateTime TimeOfLastReading { get; private set; }
        private DateTime lastValue = new DateTime();
        private readonly object readingLock = new object();

        // event args
        public class DeviceDateTimeTimerArgs : EventArgs
        {
            public DateTime Time { get; set; }

            public DeviceDateTimeTimerArgs(DateTime time)
            {
                Time = time;
            }
        }

        // events
        public delegate void DeviceDateTimeTimerEventHandler(object sender, DeviceDateTimeTimerArgs e);
        public event DeviceDateTimeTimerEventHandler NewTimeEvent;


        public DeviceDateTimeTimer(DateTime lastTimeReaded, DateTime timeOfLastReading)
        {
            LastTimeReaded = lastTimeReaded;
            TimeOfLastReading = timeOfLastReading;

            // The timer polls every 50 ms but raises the event only when the second field changes,
            // so a new second is reported at most 50 ms late.
            timer = new System.Timers.Timer(50);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        /// <summary>
        /// This runs on a thread-pool thread, so handlers must marshal to the UI themselves.
        /// Elapsed callbacks can overlap, and lastValue is not synchronized.
        /// </summary>
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DateTime toShow;
            lock (readingLock)
            {
                toShow = DateTime.Now.Add(LastTimeReaded - TimeOfLastReading);
            }
            // Only the Second component is compared. The initial lastValue has Second 0, so the
            // first event is skipped if the first tick falls in second 0 of a minute.
            if (lastValue.Second != toShow.Second)
            {
                lastValue = toShow;

                if (NewTimeEvent != null)
                    NewTimeEvent(this, new DeviceDateTimeTimerArgs(toShow));
            }
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// Both values should come from the same reading, because only their difference is used.
        /// They are written together under the lock that the tick reads them under, so a tick
        /// never uses a mixed pair.
        /// </summary>
        public void ActualizeLastTimeReaded(DateTime lastTimeReaded, DateTime timeOfLastReading)
        {
            lock (readingLock)
            {
                LastTimeReaded = lastTimeReaded;
                TimeOfLastReading = timeOfLastReading;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// After Dispose, Start and Stop will throw NullReferenceException because the timer field
        /// is null. A second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        #endregion
    }
}
