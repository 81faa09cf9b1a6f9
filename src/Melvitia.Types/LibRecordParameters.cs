/*
 * Packed sequential record of sample and interrupt counts and unit settings; each flag array is
 * marshalled inline as exactly six 4-byte Win32 BOOL values, so both arrays must have six
 * elements.
 */
namespace Melvitia.Types
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct LibRecordParameters
	{
		public int analogSamplesCount;	
		public int analogInterruptsCount;	
		public int binarSamplesCount;	
		public int binarInterruptsCount;
		public bool isUsedFahrenheit;
		public int humidityQuantity;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Bool)]
		public bool[] activeAnalogChannels;		

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.Bool)]
		public bool[] activeBinarChannels;
	}
}
