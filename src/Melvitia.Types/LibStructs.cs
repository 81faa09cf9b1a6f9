/*
 * Structures laid out for exchange with native code: a channel configuration, analog and binary
 * samples, and analog and binary interrupt intervals.
 */
using System;
using System.Runtime.InteropServices;

namespace Melvitia.Types
{
    /// <summary>
    /// Pack = 1 removes padding, so field order and sizes must match the native definition exactly.
    /// Each Boolean marshals as a four-byte BOOL by default.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LibChannelConfiguration
    {
        public Int32 ChanNumber;
        public Boolean ChanOn;
        public Int32 ChanType;
        public Boolean ChanExists;
        public Boolean ChanAlarm;
        public Boolean ChanBinAlarmActiveL;
        public Int32 ChanDecimalPlaces;
        public double ChanCalK;
        public double ChanCalQ;
        public double ChanAlarmL;
        public double ChanAlarmH;
        public Int32 ChanAlarmDelay;
        public double chanUserCalK;
        public double chanUserCalQ;
        /// <summary>
        /// Strings use the default ANSI charset and take a fixed 17 bytes. The last slot holds the
        /// terminator, which leaves room for 16 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public String ChanDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public String ChanBinOffDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public String ChanBinOnDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String ChanUnit;
        public double ChanUserCalFromLo;
        public double ChanUserCalFromHi;
        public double ChanUserCalToLo;
        public double ChanUserCalToHi;

        public double ChanCalValueLo;
        public double ChanCalValueHi;

        public Int32 ChanCalADCLo;
        public Int32 ChanCalADCHi;

        public Int32 ChanRefADCLo;
        public Int32 ChanRefADCHi;

        public Boolean ChanSwitchable;

        public Boolean ChanExternal;
        public double ChanMin;
        public double ChanMax;
        public double ChanCableCrossSection;
        public double ChanCableLength;
        public Boolean ChanUseCableLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LibAnalogSample
    {
        public double Time;
        public Int32 Interrupt;
        /// <summary>
        /// The array must have exactly six elements when marshaled to native code, or marshaling
        /// fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.R8)]
        public double[] ChannelsValue;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LibBinarSample
    {
        public Double Time;
        public Int32 Interrupt;
        public byte ChannelsOn;
        /// <summary>
        /// Four entries, each marshaled as a four-byte BOOL; the array must hold exactly four.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Bool)]
        public Boolean[] ChannelsValue;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LibAnalogInterrupt
    {
        public Double BeginTime;
        public Double EndTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public String Cause;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LibBinarInterrupt
    {
        public double BeginTime;
        public double EndTime;
    }
}
