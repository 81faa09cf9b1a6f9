/*
 * Gathers fixed strings as compile-time constants: literal keys, names and exception messages
 * prefixed Fix, and composite format strings prefixed Fmt whose numbered placeholders are filled
 * by String.Format where they are used.
 */
using System;


namespace Melvitia.Types.Constants
{
	public static class StrConst
	{
		public const String FixAppName = "appname";
		public const String FixAppNameLong = "appnamelong";
		public const String FixDalrozoMSPlus = "ATMPlus";
		public const String FixCompany = "company";
		public const String FixCompanyDalrozo = "dalrozo";
		public const String FixCompanyMelvitia = "Melvitia";
		public const String FixCompanyFolderPart = "MelvitiaLoggers";
		public const String FixCompanyLong = "companylong";
		public const String FixCompanyLongMelvitia = "Meldavia s.r.o.";
		public const String FixCustomID = "custid";
		public const String FixEmpty = "";
		public const String FixINIFileKeyLabel = "[label]";
		public const String FixINIFileSplitEqual = "=";
		public const String FixOtherMSPlus = "MS+";
		/// <summary>
		/// FixPathDot followed by FixPathExtINI gives the file extension .ini.
		/// </summary>
		public const String FixPathDot = ".";
		public const String FixPathExtINI = "ini";
		/// <summary>
		/// Both folder messages take a folder as {0}, shown inside double quotes, and the failure
		/// detail as {1}.
		/// </summary>
		public const String FmtExceptionCreatingAppFolder = "Creating application data folder folder (\"{0}\") failed: {1}";
		public const String FmtExceptionCreatingDefFolder = "Creating default data folder (\"{0}\") failed: {1}";
		public const String FixExceptionDataLength = "Invalid data length.";
		/// <summary>
		/// FixExceptionFloatArray and FixExceptionFloatArrayStartIndex hold identifier-style names
		/// rather than sentences, unlike the message constants around them.
		/// </summary>
		public const String FixExceptionFloatArray = "floatInArray";
		public const String FixExceptionFloatArrayArgNotPositive = "Argument must be positive.";
		public const String FixExceptionFloatArrayStartIndex = "startIndex";
		public const String FixExceptionFourBytesDataLength = "Invalid FourBytesType data length.";
		public const String FixExceptionFourBytesTypeNull = "FourBytesType data can't be null.";
		public const String FixExceptionInvalidData = "Invalid data.";
		public const String FixExceptionMSPFloatArray = "mspFloatInArray";
		public const String FixExceptionMSPFloatArrayLength = "Argument mspFloatInArray must be 4 length";
		public const String FixFloadAndStateStringZero = "0";
		/// <summary>
		/// Four values joined by hyphens: formatting 1, 2, 3 and 4 gives 1-2-3-4.
		/// </summary>
		public const String FmtFirmwareTypeString = "{0}-{1}-{2}-{3}";
		/// <summary>
		/// Two values separated by one space: formatting 3 and 7 gives 3 7.
		/// </summary>
		public const String FmtFloatAndStateString = "{0} {1}";
		public const String FixXMLReaderKindIndex = "Kind";
		public const String FixXMLReaderName = "Device";
	}
}
