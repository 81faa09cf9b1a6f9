/*
 * Download record laid out sequentially with 1-byte packing, its description marshalled inline as
 * a fixed 256-character buffer.
 */
namespace Melvitia.Types
{
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct LibRecordInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Description;
		public double DownloadTime;
		public int Firmware;
	}
}
