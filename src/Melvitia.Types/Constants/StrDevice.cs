/*
 * Holds the display strings for device models as compile-time constants, each the whole of one
 * name, with no methods or lookups of its own. Most names carry a code written in hexadecimal
 * digits, for example 002A or 100F; in the RS logger block the name carries the model text itself.
 * The list runs in groups: adapter and logger families, P, T and H sensors, then R and S RS
 * loggers. Because these are const fields, their values are copied into calling assemblies at
 * build time, so changing one needs those callers rebuilt.
 */
using System;

namespace Melvitia.Types.Constants
{
	public static class StrDevice
	{
		/// <summary>
		/// Adapter and logger family names; their codes (0200, 0300, 0500, 0606, 0655, 8000) sit
		/// outside the 0005 to 002A and 1001 to 1243 ranges used by the sensor entries below.
		/// </summary>
		public const String FixLANAdapterType0200 = "LAN adapter";
		public const String FixMS55Type0655 = "MS55";
		public const String FixMS5Type0500 = "MS5";
		public const String FixMS6Type0606 = "MS6";
		/// <summary>
		/// Holds the same text, MS+, as StrConst.FixOtherMSPlus, so a comparison against either
		/// constant gives the same result.
		/// </summary>
		public const String FixMSPlusType0300 = "MS+";
		public const String FixMultiloggerType8000 = "Multilogger";
		/// <summary>
		/// P sensors with codes 0005 to 002A; five of these texts reappear under codes 1100 to
		/// 1104, so a lookup from text back to code is not unique.
		/// </summary>
		public const String FixSensorType0005 = "P8511";
		public const String FixSensorType0006 = "P8541";
		public const String FixSensorType0007 = "P8510";
		public const String FixSensorType0014 = "P8610";
		public const String FixSensorType0015 = "P8631";
		public const String FixSensorType0028 = "P8641";
		public const String FixSensorType0029 = "P8652";
		public const String FixSensorType002A = "P8552";
		/// <summary>
		/// T sensors run without gaps from 1001 to 1054 in hexadecimal, 84 entries, so the next
		/// unused code in this block is 1055.
		/// </summary>
		public const String FixSensorType1001 = "T0110";
		public const String FixSensorType1002 = "T1110";
		public const String FixSensorType1003 = "T3110";
		public const String FixSensorType1004 = "T3113";
		public const String FixSensorType1005 = "T3117";
		public const String FixSensorType1006 = "T3111";
		public const String FixSensorType1007 = "T0210";
		public const String FixSensorType1008 = "T0213";
		public const String FixSensorType1009 = "T4111";
		public const String FixSensorType100A = "T4511";
		public const String FixSensorType100B = "T3511";
		public const String FixSensorType100C = "T4311";
		public const String FixSensorType100D = "T3311";
		public const String FixSensorType100E = "T4411";
		public const String FixSensorType100F = "T3411";
		public const String FixSensorType1010 = "T0310";
		public const String FixSensorType1011 = "T0410";
		public const String FixSensorType1012 = "T1113";
		public const String FixSensorType1013 = "T1210";
		public const String FixSensorType1014 = "T1213";
		public const String FixSensorType1015 = "T3413";
		public const String FixSensorType1016 = "T3417";
		public const String FixSensorType1017 = "T3419";
		public const String FixSensorType1018 = "T2114";
		public const String FixSensorType1019 = "T2214";
		public const String FixSensorType101A = "T2314";
		public const String FixSensorType101B = "T2414";
		public const String FixSensorType101C = "T2514";
		public const String FixSensorType101D = "T7310";
		public const String FixSensorType101E = "T7410";
		public const String FixSensorType101F = "T7311";
		public const String FixSensorType1020 = "T7411";
		public const String FixSensorType1021 = "T7511";
		public const String FixSensorType1022 = "T0118";
		public const String FixSensorType1023 = "T0218";
		public const String FixSensorType1024 = "T0318";
		public const String FixSensorType1025 = "T0418";
		public const String FixSensorType1026 = "T2118";
		public const String FixSensorType1027 = "T2218";
		public const String FixSensorType1028 = "T3118";
		public const String FixSensorType1029 = "T3218";
		public const String FixSensorType102A = "T3318";
		public const String FixSensorType102B = "T3418";
		public const String FixSensorType102C = "T7318";
		public const String FixSensorType102D = "T7418";
		public const String FixSensorType102E = "T5410";
		public const String FixSensorType102F = "T0211";
		public const String FixSensorType1030 = "T0510";
		public const String FixSensorType1031 = "T3510";
		public const String FixSensorType1032 = "T7510";
		/// <summary>
		/// Codes 1033 to 1035 hold seven-character texts, unlike the letter-and-four-digit shape of
		/// their neighbours, so code must not assume a fixed text length.
		/// </summary>
		public const String FixSensorType1033 = "PTSV110";
		public const String FixSensorType1034 = "PTSV120";
		public const String FixSensorType1035 = "PTSV130";
		public const String FixSensorType1036 = "T3313";
		public const String FixSensorType1037 = "T3319";
		public const String FixSensorType1038 = "T4211";
		public const String FixSensorType1039 = "T5340";
		public const String FixSensorType103A = "T5440";
		public const String FixSensorType103B = "T5540";
		public const String FixSensorType103C = "T6340";
		public const String FixSensorType103D = "T6440";
		public const String FixSensorType103E = "T6540";                
		public const String FixSensorType103F = "T5341";
		public const String FixSensorType1040 = "T5441";
		public const String FixSensorType1041 = "T5541";
		public const String FixSensorType1042 = "T6341";
		public const String FixSensorType1043 = "T6441";
		public const String FixSensorType1044 = "T6541";                
		public const String FixSensorType1045 = "T5140";
		public const String FixSensorType1046 = "T5240";
		public const String FixSensorType1047 = "T5141";
		public const String FixSensorType1048 = "T5241";
		public const String FixSensorType1049 = "T8148";
		public const String FixSensorType104A = "T8248";
		public const String FixSensorType104B = "T8348";
		public const String FixSensorType104C = "T8448";
		public const String FixSensorType104D = "T0610";
		public const String FixSensorType104E = "T4611";
		public const String FixSensorType104F = "T3610";
		public const String FixSensorType1050 = "T3611";
		public const String FixSensorType1051 = "T7610";
		public const String FixSensorType1052 = "T7611";
		public const String FixSensorType1053 = "T6640";
		public const String FixSensorType1054 = "T5640";
		/// <summary>
		/// Codes 1100 to 1104 repeat the texts of 0005, 0006, 0007, 0014 and 0015 in the same
		/// order; 1105 is the only P text in this run not found earlier.
		/// </summary>
		public const String FixSensorType1100 = "P8511";
		public const String FixSensorType1101 = "P8541";
		public const String FixSensorType1102 = "P8510";
		public const String FixSensorType1103 = "P8610";
		public const String FixSensorType1104 = "P8631";
		public const String FixSensorType1105 = "P2520";
		/// <summary>
		/// H sensors start at 1200; within 1200 to 1224 the codes 1212, 1216, 1218 and 121C have no
		/// constant, and the block then skips to 1230.
		/// </summary>
		public const String FixSensorType1200 = "H3020";
		public const String FixSensorType1201 = "H3021";
		public const String FixSensorType1202 = "H3023";
		public const String FixSensorType1203 = "H3027";
		public const String FixSensorType1204 = "H4121";
		public const String FixSensorType1205 = "H0120";
		public const String FixSensorType1206 = "H3120";
		public const String FixSensorType1207 = "H3121";
		public const String FixSensorType1208 = "H3123";
		public const String FixSensorType1209 = "H3127";
		public const String FixSensorType120A = "H4221";
		public const String FixSensorType120B = "H0220";
		public const String FixSensorType120C = "H3220";
		public const String FixSensorType120D = "H3221";
		public const String FixSensorType120E = "H3223";
		public const String FixSensorType120F = "H3060";
		public const String FixSensorType1210 = "H3061";
		public const String FixSensorType1211 = "H3063";
		public const String FixSensorType1213 = "H5024";
		public const String FixSensorType1214 = "H5424";
		public const String FixSensorType1215 = "H5324";
		public const String FixSensorType1217 = "H5524";
		public const String FixSensorType1219 = "H6020";
		public const String FixSensorType121A = "H6420";
		public const String FixSensorType121B = "H6320";
		public const String FixSensorType121D = "H6520";
		public const String FixSensorType121E = "H5321";
		public const String FixSensorType121F = "H5421";
		public const String FixSensorType1220 = "H5521";
		public const String FixSensorType1221 = "H6321";
		public const String FixSensorType1222 = "H6421";
		public const String FixSensorType1223 = "H6521";
		public const String FixSensorType1224 = "H5021";
		/// <summary>
		/// The run from 1230 to 1243 has no gaps, 20 entries.
		/// </summary>
		public const String FixSensorType1230 = "H4531";
		public const String FixSensorType1231 = "H0530";
		public const String FixSensorType1232 = "H3531";
		public const String FixSensorType1233 = "H3530";
		public const String FixSensorType1234 = "H7530";
		public const String FixSensorType1235 = "H7531";
		public const String FixSensorType1236 = "H4431";
		public const String FixSensorType1237 = "H0430";
		public const String FixSensorType1238 = "H3431";
		public const String FixSensorType1239 = "H3430";
		public const String FixSensorType123A = "H3433";
		public const String FixSensorType123B = "H3437";
		public const String FixSensorType123C = "H7431";
		public const String FixSensorType123D = "H7430";
		public const String FixSensorType123E = "H4331";
		public const String FixSensorType123F = "H3331";
		public const String FixSensorType1240 = "H7331";
		/// <summary>
		/// Codes 1241 to 1243 append an R to the texts of 1232, 1230 and 1235, so exact matching
		/// tells them apart but a prefix match on the shorter text would also hit these.
		/// </summary>
		public const String FixSensorType1241 = "H3531R";
		public const String FixSensorType1242 = "H4531R";
		public const String FixSensorType1243 = "H7531R";
		/// <summary>
		/// From here names carry the model text instead of a code, and every value equals the name
		/// of the RSLoggers member with the same spelling, in the same order as that enum: 15 R
		/// models, then 25 S models. For example RSLoggers.R0110.ToString() returns R0110, the
		/// value of FixRSLoggerTypeR0110.
		/// </summary>
		public const String FixRSLoggerTypeR0110 = "R0110";
		public const String FixRSLoggerTypeR0110E = "R0110E";
		public const String FixRSLoggerTypeR0111 = "R0111";
		public const String FixRSLoggerTypeR0121 = "R0121";
		public const String FixRSLoggerTypeR0122 = "R0122";
		public const String FixRSLoggerTypeR0141 = "R0141";
		public const String FixRSLoggerTypeR0841 = "R0841";
		public const String FixRSLoggerTypeR3120 = "R3120";
		public const String FixRSLoggerTypeR3631 = "R3631";
		public const String FixRSLoggerTypeR3541 = "R3541";
		public const String FixRSLoggerTypeR6011 = "R6011";
		public const String FixRSLoggerTypeR6021 = "R6021";
		public const String FixRSLoggerTypeR5011 = "R5011";
		public const String FixRSLoggerTypeR5021 = "R5021";
		public const String FixRSLoggerTypeR3121 = "R3121";
		/// <summary>
		/// RSLoggers.S0110 starts a second numbering at 0x2 &lt;&lt; 8 | 1, so its enum value is
		/// 513 while the text here is S0110; the string, not the number, is what ties these
		/// constants to the enum.
		/// </summary>
		public const String FixRSLoggerTypeS0110 = "S0110";
		public const String FixRSLoggerTypeS0110E = "S0110E";
		public const String FixRSLoggerTypeS0111 = "S0111";
		public const String FixRSLoggerTypeS0121 = "S0121";
		public const String FixRSLoggerTypeS0122 = "S0122";
		public const String FixRSLoggerTypeS0141 = "S0141";
		public const String FixRSLoggerTypeS0841 = "S0841";
		public const String FixRSLoggerTypeS3120 = "S3120";
		public const String FixRSLoggerTypeS3631 = "S3631";
		public const String FixRSLoggerTypeS3541 = "S3541";
		public const String FixRSLoggerTypeS6011 = "S6011";
		public const String FixRSLoggerTypeS6021 = "S6021";
		/// <summary>
		/// This name reads FixSRSLoggerType5011, not the FixRSLoggerTypeS prefix of its neighbours,
		/// while its value S5011 fits the pattern; a search by the FixRSLoggerTypeS prefix will not
		/// find it.
		/// </summary>
		public const String FixSRSLoggerType5011 = "S5011";
		public const String FixRSLoggerTypeS5021 = "S5021";
		public const String FixRSLoggerTypeS3121 = "S3121";
		public const String FixRSLoggerTypeS7021 = "S7021";
		/// <summary>
		/// Values with a trailing letter, such as S0110F, S0111F and S3120E, are models distinct
		/// from the bare texts and match distinct RSLoggers members.
		/// </summary>
		public const String FixRSLoggerTypeS0110F = "S0110F";
		public const String FixRSLoggerTypeS0111F = "S0111F";
		public const String FixRSLoggerTypeS0541 = "S0541";
		public const String FixRSLoggerTypeS0442 = "S0442";
		public const String FixRSLoggerTypeS3532 = "S3532";
		public const String FixRSLoggerTypeS7841 = "S7841";
		public const String FixRSLoggerTypeS0842 = "S0842";
		public const String FixRSLoggerTypeS3120E = "S3120E";
		public const String FixRSLoggerTypeS5141 = "S5141";
	}
}
