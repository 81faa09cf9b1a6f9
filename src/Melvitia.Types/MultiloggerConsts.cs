/*
 * Two byte-valued customer ID constants for multilogger code, 0 and 255.
 */
using System;

namespace Melvitia.Types
{
	public static class MultiloggerConsts
	{
		public const Byte CUST_ID_MELVITIA = 0;
		public const Byte CUST_ID_UNUSED = 255;
	}
}
