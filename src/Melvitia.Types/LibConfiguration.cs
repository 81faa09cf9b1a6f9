namespace Melvitia.Types
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Every field's position matters for native interop; Pack = 1 removes padding, so doubles
	/// follow bools directly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct LibConfiguration
	{
		public Int32 RecordIntervalSec;		// Interval of recording
		public Boolean NonCyclic;	// Write log to the end

		/// Device type (1th = MinMax, 2nd = Diff,
		/// 3rd = DP, 4th = MDR, 5th = Meteo, 6th = Diff counter,
		/// 7th = MIMO Al models 
		/// MS+ version MAG bit is in gMagMSP)
		public Int32 DeviceType;
		/// <summary>
		/// Each Boolean here marshals as a 4-byte value by default, so this run of flags takes four
		/// bytes per field.
		/// </summary>
		public Boolean DevDEV_ON;
		public Boolean DevDLY_ON;
		public Boolean DevMAG_ON;
		public Boolean DevMAG_OFF;
		public Boolean DevMIMO_AL;  // For MIMO Al models
		public Boolean DevBIN_ON;
		public Boolean DevCMM_MAG;
		public Boolean DevAVG_ON;
		public Boolean DevMINMAXREC_ON;
		public Boolean DevLEVEL_ON;
		public Boolean DevOVRFL_ON;
		public Boolean DevIndal_trv;
		public Boolean DevMinmax_on;    // True for MinMax
		public Boolean DevMinmax_2;     // True for extended range
		public Boolean DevDisp_on;
		public Boolean DevMOD_SAV_ON;
		public Boolean DevADCLin;
		/// <summary>
		/// Exactly 8 ints must be supplied before marshalling; array length is not checked by the
		/// type itself.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I4)]
		public Int32[] DevADCLinCorr;
		
		public Int32 SerialNumber;
		public Int32 Firmware;      // Current device firmware
		/// <summary>
		/// Fixed 33-character inline buffer; longer descriptions are truncated when sent to native
		/// code.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
		public string Description; // Device description
		public Double DateOfProduction; // Date of production
		public Double DateOfBatteryReplace; // Date of battery replacement       
		// As Long Is there a count of measuring cycle
		public Double MeasuringCyclesCount;
		public Int32 ChannelsCountReal;    // Count of channels of the MAG memory
		public Int32 ChannelsCountTotal;   // Total count of channels of the MAG memory
		public Boolean DiffChannel;   // True for difference channel
		public Boolean DiffCounterChannel;   // True for diff content counter channel
		public Boolean DPChannel;
		public Boolean MeteoDevice;	

		// Defines which device power battery is connected
		// 0 - none, 1 - MS+, 2 - MSR3/4/5/6
		public Int32 DevBattCalibration;
		// Atmospheric pressure offset (MS5SQ, based on HIH5030 pressure sensor).
		public Double DevPressureOffset;
		// Compensation factor for MS5SQA (compensation for temperature)   
		public Double DevTempCompK; 
		//  Compensation factor for MS5SQA (compensation for temperature)     
		public Double DevTempCompQ;
		public Double DevPressureCalibTemp;
		public Double DevPressureCalibPress;
		public Double DevTempReducedPressComp;
		public Double DevUncompPressTempReduced;
		public Double DevBatNomCapacity;
		public Double DevBatActCapacity;
		public Double DevBatPercCapacity;
		public Boolean DevCounter16bit;
		public Boolean DevCounterIncrement;
		public Boolean PassProtect;
		public Boolean ErasePassProtect;
		/// <summary>
		/// The hash occupies exactly 15 bytes inline; the array must have that length when
		/// marshalled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 15, ArraySubType = UnmanagedType.U1)]
		public byte[] PassHash;

        // Defined shown channels 0 - need to calibrate, 1 - channel shown, 2  - channel not shown
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U1)]
        public byte[] Display; // Settings for display

		/// <summary>
		/// These flags come after the byte arrays, so any size change above shifts them.
		/// </summary>
		public Boolean SwitchableDP;
		public Boolean ShowDP;
		public Boolean SwitchableDiff;
		public Boolean ShowDiff;
		public Boolean SwitchableBinCh;
		public Boolean ShowBinCh;
		public Boolean SwitchableVoltCh;
		public Boolean ShowVoltCh;
	}
}
