/*
 * Translates 16-bit device type codes into model names. typeTable maps a code straight to a name.
 * typeTableEth maps a second code space onto keys of typeTable, so GetEthName is a two-step lookup
 * that ends in GetName. Both tables are built in the constructor, and LoadAlternative may
 * afterwards replace names of codes already present, which shows through both lookups. Unknown
 * codes yield localized not-available strings rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Melvitia.Types.Constants;

namespace Melvitia.Types
{
    public class DeviceTypes
    {
        // Multilogger
        public const ushort MULTILOGGER_ID = (ushort)0x8000;

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so a duplicated code anywhere
        /// below makes the constructor fail.
        /// </summary>
        private Dictionary<UInt16, String> typeTable;
        /// <summary>
        /// Insertion order has no effect on lookup. The groups follow name prefixes, not numeric
        /// order, and a family's codes are not contiguous, so a new code must be checked against
        /// the whole table.
        /// </summary>
        private void CreateTypeTable()
        {
            typeTable = new Dictionary<UInt16, String>();

            //H
            typeTable.Add((UInt16)0x1237, "H0430");
            typeTable.Add((UInt16)0x1231, "H0530");

            typeTable.Add((UInt16)0x1200, "H3020");
            typeTable.Add((UInt16)0x1201, "H3021");
            typeTable.Add((UInt16)0x1202, "H3023");

            typeTable.Add((UInt16)0x1239, "H3430");
            typeTable.Add((UInt16)0x1238, "H3431");
            typeTable.Add((UInt16)0x123a, "H3433");

            typeTable.Add((UInt16)0x1233, "H3530");
            typeTable.Add((UInt16)0x1232, "H3531");
            typeTable.Add((UInt16)0x1241, "H3531R");

            typeTable.Add((UInt16)0x1236, "H4431");
            typeTable.Add((UInt16)0x1230, "H4531");
            typeTable.Add((UInt16)0x1242, "H4531R");

            typeTable.Add((UInt16)0x123d, "H7430");
            typeTable.Add((UInt16)0x123c, "H7431");

            typeTable.Add((UInt16)0x1234, "H7530");
            typeTable.Add((UInt16)0x1235, "H7531");
            typeTable.Add((UInt16)0x1243, "H7531R");

            // P
            typeTable.Add((UInt16)0x0007, "P8510");
            typeTable.Add((UInt16)0x0005, "P8511");
            typeTable.Add((UInt16)0x0006, "P8541");
            typeTable.Add((UInt16)0x0014, "P8610");
            typeTable.Add((UInt16)0x0015, "P8631");
            typeTable.Add((UInt16)0x1105, "P2520");

            //T
            typeTable.Add((UInt16)0x1001, "T0110");
            typeTable.Add((UInt16)0x1022, "T0118");

            typeTable.Add((UInt16)0x1007, "T0210");
            typeTable.Add((UInt16)0x102f, "T0211");
            typeTable.Add((UInt16)0x1008, "T0213");
            typeTable.Add((UInt16)0x1023, "T0218");

            typeTable.Add((UInt16)0x1010, "T0310");
            typeTable.Add((UInt16)0x1024, "T0318");

            typeTable.Add((UInt16)0x1011, "T0410");
            typeTable.Add((UInt16)0x1025, "T0418");
            typeTable.Add((UInt16)0x1030, "T0510");
            typeTable.Add((UInt16)0x1002, "T1110");

            typeTable.Add((UInt16)0x1018, "T2114");
            typeTable.Add((UInt16)0x1026, "T2118");
            typeTable.Add((UInt16)0x1019, "T2214");
            typeTable.Add((UInt16)0x1027, "T2218");
            typeTable.Add((UInt16)0x101a, "T2314");
            typeTable.Add((UInt16)0x101b, "T2414");
            typeTable.Add((UInt16)0x101c, "T2514");

            typeTable.Add((UInt16)0x1003, "T3110");
            typeTable.Add((UInt16)0x1006, "T3111");
            typeTable.Add((UInt16)0x1004, "T3113");
            typeTable.Add((UInt16)0x1005, "T3117");
            typeTable.Add((UInt16)0x1028, "T3118");
            typeTable.Add((UInt16)0x1029, "T3218");

            typeTable.Add((UInt16)0x100d, "T3311");
            typeTable.Add((UInt16)0x1036, "T3313");
            typeTable.Add((UInt16)0x102a, "T3318");

            typeTable.Add((UInt16)0x100f, "T3411");
            typeTable.Add((UInt16)0x1015, "T3413");
            typeTable.Add((UInt16)0x1016, "T3417");
            typeTable.Add((UInt16)0x102b, "T3418");
            typeTable.Add((UInt16)0x1017, "T3419");
            typeTable.Add((UInt16)0x1031, "T3510");
            typeTable.Add((UInt16)0x100b, "T3511");


            typeTable.Add((UInt16)0x1009, "T4111");
            typeTable.Add((UInt16)0x1038, "T4211");
            typeTable.Add((UInt16)0x100c, "T4311");
            typeTable.Add((UInt16)0x100e, "T4411");
            typeTable.Add((UInt16)0x100a, "T4511");

            typeTable.Add((UInt16)0x102e, "T5410");
            typeTable.Add((UInt16)0x101d, "T7310");
            typeTable.Add((UInt16)0x101f, "T7311");
            typeTable.Add((UInt16)0x102c, "T7318");
            typeTable.Add((UInt16)0x101e, "T7410");
            typeTable.Add((UInt16)0x1020, "T7411");
            typeTable.Add((UInt16)0x102d, "T7418");
            typeTable.Add((UInt16)0x1032, "T7510");
            typeTable.Add((UInt16)0x1021, "T7511");

            // This later run adds more H and T models out of group order; their codes share the
            // same key space as everything above.
            typeTable.Add((UInt16)0x1203, "H3027");
            typeTable.Add((UInt16)0x123b, "H3437");
            typeTable.Add((UInt16)0x123e, "H4331");
            typeTable.Add((UInt16)0x123f, "H3331");
            typeTable.Add((UInt16)0x1240, "H7331");
            typeTable.Add((UInt16)0x1204, "H4121");
            typeTable.Add((UInt16)0x1213, "H5024");
            typeTable.Add((UInt16)0x1214, "H5424");
            typeTable.Add((UInt16)0x1215, "H5324");
            typeTable.Add((UInt16)0x1217, "H5524");
            typeTable.Add((UInt16)0x1219, "H6020");
            typeTable.Add((UInt16)0x121a, "H6420");
            typeTable.Add((UInt16)0x121b, "H6320");
            typeTable.Add((UInt16)0x121d, "H6520");
            typeTable.Add((UInt16)0x1205, "H0120");
            typeTable.Add((UInt16)0x1206, "H3120");
            typeTable.Add((UInt16)0x1207, "H3121");
            typeTable.Add((UInt16)0x1208, "H3123");
            typeTable.Add((UInt16)0x1209, "H3127");
            typeTable.Add((UInt16)0x120a, "H4221");
            typeTable.Add((UInt16)0x120b, "H0220");
            typeTable.Add((UInt16)0x120c, "H3220");
            typeTable.Add((UInt16)0x120d, "H3221");
            typeTable.Add((UInt16)0x120e, "H3223");
            typeTable.Add((UInt16)0x120f, "H3060");
            typeTable.Add((UInt16)0x1210, "H3061");
            typeTable.Add((UInt16)0x1211, "H3063");
            typeTable.Add((UInt16)0x121e, "H5321");
            typeTable.Add((UInt16)0x121f, "H5421");
            typeTable.Add((UInt16)0x1220, "H5521");
            typeTable.Add((UInt16)0x1221, "H6321");
            typeTable.Add((UInt16)0x1222, "H6421");
            typeTable.Add((UInt16)0x1223, "H6521");
            typeTable.Add((UInt16)0x1224, "H5021");
            typeTable.Add((UInt16)0x1012, "T1113");
            typeTable.Add((UInt16)0x1013, "T1210");
            typeTable.Add((UInt16)0x1014, "T1213");
            typeTable.Add((UInt16)0x1033, "PTSV110");
            typeTable.Add((UInt16)0x1034, "PTSV120");
            typeTable.Add((UInt16)0x1035, "PTSV130");
            typeTable.Add((UInt16)0x1037, "T3319");
            typeTable.Add((UInt16)0x1039, "T5340");
            typeTable.Add((UInt16)0x103a, "T5440");
            typeTable.Add((UInt16)0x103b, "T5540");
            typeTable.Add((UInt16)0x103c, "T6340");
            typeTable.Add((UInt16)0x103d, "T6440");
            typeTable.Add((UInt16)0x103e, "T6540");
            typeTable.Add((UInt16)0x103f, "T5341");
            typeTable.Add((UInt16)0x1040, "T5441");
            typeTable.Add((UInt16)0x1041, "T5541");
            typeTable.Add((UInt16)0x1042, "T6341");
            typeTable.Add((UInt16)0x1043, "T6441");
            typeTable.Add((UInt16)0x1044, "T6541");
            typeTable.Add((UInt16)0x1045, "T5140");
            typeTable.Add((UInt16)0x1046, "T5240");
            typeTable.Add((UInt16)0x1047, "T5141");
            typeTable.Add((UInt16)0x1048, "T5241");
            typeTable.Add((UInt16)0x1049, "T8148");
            typeTable.Add((UInt16)0x104a, "T8248");
            typeTable.Add((UInt16)0x104b, "T8348");
            typeTable.Add((UInt16)0x104c, "T8448");
            typeTable.Add((UInt16)0x104d, "T0610");
            typeTable.Add((UInt16)0x104e, "T4611");
            typeTable.Add((UInt16)0x104f, "T3610");
            typeTable.Add((UInt16)0x1050, "T3611");
            typeTable.Add((UInt16)0x1051, "T7610");
            typeTable.Add((UInt16)0x1052, "T7611");
            typeTable.Add((UInt16)0x1053, "T6640");
            typeTable.Add((UInt16)0x1054, "T5640");
                        

            typeTable.Add((UInt16)0x0028, "P8641");
            typeTable.Add((UInt16)0x0029, "P8652");
            typeTable.Add((UInt16)0x002a, "P8552");

            // --MULTILOGGER--
            typeTable.Add(MULTILOGGER_ID, "Multilogger");


            // These keys overlap keys of typeTableEth, but the two tables are separate code
            // spaces: GetName(0x0101) returns R0110, while GetEthName(0x0101) returns T3511.
            typeTable.Add((UInt16)0x0101, "R0110");
            typeTable.Add((UInt16)0x0102, "R0110E");
            typeTable.Add((UInt16)0x0103, "R0111");
            typeTable.Add((UInt16)0x0104, "R0121");
            typeTable.Add((UInt16)0x0105, "R0122");
            typeTable.Add((UInt16)0x0106, "R0141");
            typeTable.Add((UInt16)0x0107, "R0841");

            typeTable.Add((UInt16)0x0108, "R3120");
            typeTable.Add((UInt16)0x0109, "R3631");
            typeTable.Add((UInt16)0x010a, "R3541");

            typeTable.Add((UInt16)0x010b, "R6011");
            typeTable.Add((UInt16)0x010c, "R6021");

            typeTable.Add((UInt16)0x010d, "R5011");
            typeTable.Add((UInt16)0x010e, "R5021");

            typeTable.Add((UInt16)0x010f, "R3121");


            // The S run starts at 0x0201 because 0x0200 is already taken by the LAN adapter entry
            // added further down.
            typeTable.Add((UInt16)0x0201, "S0110");
            typeTable.Add((UInt16)0x0202, "S0110E");
            typeTable.Add((UInt16)0x0203, "S0111");
            typeTable.Add((UInt16)0x0204, "S0121");
            typeTable.Add((UInt16)0x0205, "S0122");
            typeTable.Add((UInt16)0x0206, "S0141");
            typeTable.Add((UInt16)0x0207, "S0841");

            typeTable.Add((UInt16)0x0208, "S3120");
            typeTable.Add((UInt16)0x0209, "S3631");
            typeTable.Add((UInt16)0x020a, "S3541");

            typeTable.Add((UInt16)0x020b, "S6011");
            typeTable.Add((UInt16)0x020c, "S6021");

            typeTable.Add((UInt16)0x020d, "S5011");
            typeTable.Add((UInt16)0x020e, "S5021");

            typeTable.Add((UInt16)0x020f, "S3121");
            typeTable.Add((UInt16)0x0210, "S7021");

            typeTable.Add((UInt16)0x0211, "S0110F");
            typeTable.Add((UInt16)0x0212, "S0111F");
            typeTable.Add((UInt16)0x0213, "S0541");
            typeTable.Add((UInt16)0x0214, "S0442");
            typeTable.Add((UInt16)0x0215, "S3532");
            typeTable.Add((UInt16)0x0216, "S7841");
            typeTable.Add((UInt16)0x0217, "S0842");

            typeTable.Add((UInt16)0x0218, "S3120E");

            typeTable.Add((UInt16)0x0219, "S5141");



            // Ethernet adapter
            typeTable.Add((UInt16)0x0200, "LAN adapter");

            // MS+
            typeTable.Add((UInt16)0x0300, "MS+");

            // MS5
            typeTable.Add((UInt16)0x0500, "MS5");

            // MS55
            typeTable.Add((UInt16)0x0655, "MS55");


            // MS6
            typeTable.Add((UInt16)0x0606, "MS6");


        }


        /// <summary>
        /// Values are typeTable keys, not names. A value missing from typeTable makes GetEthName
        /// return GetName's not-available text rather than its own.
        /// </summary>
        private Dictionary<UInt16, UInt16> typeTableEth;
        /// <summary>
        /// Several source codes may share one target, as the multilogger entries show, but each
        /// source code may appear only once.
        /// </summary>
        private void CreateTypeTableEth()
        {
            typeTableEth = new Dictionary<UInt16, UInt16>();
            typeTableEth.Add((UInt16)0x0101, (UInt16)0x100b); //T3511
            typeTableEth.Add((UInt16)0x0102, (UInt16)0x100a); //T4511
            typeTableEth.Add((UInt16)0x0103, (UInt16)0x1021); //T7511
            typeTableEth.Add((UInt16)0x0104, (UInt16)0x101c); //T2514
            typeTableEth.Add((UInt16)0x0108, (UInt16)0x1030); //T0510
            typeTableEth.Add((UInt16)0x0109, (UInt16)0x1031); //T3510
            typeTableEth.Add((UInt16)0x010a, (UInt16)0x1032); //T7510
            typeTableEth.Add((UInt16)0x010b, (UInt16)0x1230); //H4531
            typeTableEth.Add((UInt16)0x010c, (UInt16)0x1231); //H0530
            typeTableEth.Add((UInt16)0x010d, (UInt16)0x1232); //H3531
            typeTableEth.Add((UInt16)0x010e, (UInt16)0x1233); //H3530
            typeTableEth.Add((UInt16)0x010f, (UInt16)0x1234); //H7530
            typeTableEth.Add((UInt16)0x0110, (UInt16)0x1235); //H7531
            typeTableEth.Add((UInt16)0x0111, (UInt16)0x1241); //H3531R
            typeTableEth.Add((UInt16)0x0112, (UInt16)0x1242); //H4531R
            typeTableEth.Add((UInt16)0x0113, (UInt16)0x1243); //H7531R
            typeTableEth.Add((UInt16)0x0116, (UInt16)0x1217); //H5524
            typeTableEth.Add((UInt16)0x0117, (UInt16)0x121d); //H6520
            typeTableEth.Add((UInt16)0x0118, (UInt16)0x103b); //T5540
            typeTableEth.Add((UInt16)0x0119, (UInt16)0x103e); //T6540
            typeTableEth.Add((UInt16)0x011a, (UInt16)0x1041); //T5541
            typeTableEth.Add((UInt16)0x011b, (UInt16)0x1044); //T6541
            typeTableEth.Add((UInt16)0x011c, (UInt16)0x1220); //H5521
            typeTableEth.Add((UInt16)0x011d, (UInt16)0x1223); //H6521
            typeTableEth.Add((UInt16)0x011f, (UInt16)0x104d); //T0610
            typeTableEth.Add((UInt16)0x0120, (UInt16)0x104e); //T4611
            typeTableEth.Add((UInt16)0x0121, (UInt16)0x104f); //T3610
            typeTableEth.Add((UInt16)0x0122, (UInt16)0x1050); //T3611
            typeTableEth.Add((UInt16)0x0123, (UInt16)0x1051); //T7610
            typeTableEth.Add((UInt16)0x0124, (UInt16)0x1052); //T7611
            typeTableEth.Add((UInt16)0x0125, (UInt16)0x1053); //T6640
            typeTableEth.Add((UInt16)0x0126, (UInt16)0x1054); //T5640

            typeTableEth.Add((UInt16)0x0405, (UInt16)0x0005); //P8511
            typeTableEth.Add((UInt16)0x0406, (UInt16)0x0006); //P8541
            typeTableEth.Add((UInt16)0x0407, (UInt16)0x0007); //P8510
            typeTableEth.Add((UInt16)0x0414, (UInt16)0x0014); //P8610
            typeTableEth.Add((UInt16)0x0415, (UInt16)0x0015); //P8631
            typeTableEth.Add((UInt16)0x071e, (UInt16)0x1105); //P2520
            typeTableEth.Add((UInt16)0x0428, (UInt16)0x0028); //P8641
            typeTableEth.Add((UInt16)0x0429, (UInt16)0x0029); //P8652
            typeTableEth.Add((UInt16)0x042a, (UInt16)0x002a); //P8552

            // These codes map to themselves, so the same number gives the same name through
            // GetName and GetEthName.
            typeTableEth.Add((UInt16)0x0300, (UInt16)0x0300); //MS+
            typeTableEth.Add((UInt16)0x0500, (UInt16)0x0500); //MS5
            typeTableEth.Add((UInt16)0x0655, (UInt16)0x0655); //MS55
            typeTableEth.Add((UInt16)0x0606, (UInt16)0x0606); //MS6
            typeTableEth.Add((UInt16)0x0200, (UInt16)0x0200); //LAN adapter

            // --MULTILOGGER--
            typeTableEth.Add((UInt16)0x0800, MULTILOGGER_ID);
            // Codes 0x0800 to 0x0809 all collapse onto one entry, so each of them returns the same
            // name and sets the same localID.
            typeTableEth.Add((UInt16)0x0801, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0802, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0803, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0804, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0805, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0806, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0807, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0808, MULTILOGGER_ID);
            typeTableEth.Add((UInt16)0x0809, MULTILOGGER_ID);

        }

        /// <summary>
        /// Each instance builds and owns its own pair of tables.
        /// </summary>
        public DeviceTypes()
        {
            CreateTypeTable();
            CreateTypeTableEth();
        }


        /// <summary>
        /// Reads the XML file node by node. For each matching element with attributes, it parses
        /// the attribute named by FixXMLReaderKindIndex as hexadecimal, with no 0x prefix, and
        /// replaces the name only if that code is already in typeTable. The file can therefore
        /// rename entries but never add them. A missing attribute, non-hex text or a value above
        /// FFFF throws out of the method, leaving earlier replacements in place.
        /// </summary>
        public void LoadAlternative(string asourcefile) {   
            using (XmlTextReader textReader = new XmlTextReader(asourcefile)) {
                // The DTD is skipped, and with no resolver no external resources are fetched while
                // reading.
                textReader.DtdProcessing = DtdProcessing.Ignore;
                textReader.XmlResolver = null;
                XmlReader reader = textReader;
                bool read = reader.Read();
                while (read) {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(StrConst.FixXMLReaderName) && reader.HasAttributes) {
                        String kind =  reader[StrConst.FixXMLReaderKindIndex];
                        // Example: an attribute value of 1237 parses to 0x1237, whose name H0430
                        // would be replaced by the element's text.
                        UInt16 id = UInt16.Parse(kind, System.Globalization.NumberStyles.HexNumber);
                        if (typeTable.ContainsKey(id)) {
                            // ReadElementContentAsString already leaves the reader on the node after
                            // the element, so that node is examined without another Read. It throws
                            // if the element has child elements.
                            typeTable[id] = reader.ReadElementContentAsString();
                            continue;
                        }
                    }
                    // Reached for every other node, including matching elements whose code is
                    // unknown.
                    read = reader.Read();
                }
            }
        }

        /// <summary>
        /// A code not in the table gives the localized not-available text, never null or an
        /// exception.
        /// </summary>
        public String GetName(UInt16 aID)
        {
            if (typeTable.ContainsKey(aID))
            {
                return typeTable[aID];
            }
            return Resources.StrLocal.FixTypesDeviceNameNA;
        }

        /// <summary>
        /// The code is first translated through typeTableEth, then named through GetName. For
        /// example, 0x0800 sets localID to 0x8000 and returns Multilogger, or the name
        /// LoadAlternative put there. When the code is absent, localID keeps the value the caller
        /// passed in and a separate not-available text is returned.
        /// </summary>
        public String GetEthName(UInt16 aID, ref UInt16 localID)
        {
            if (typeTableEth.ContainsKey(aID))
            {
                localID = typeTableEth[aID];
                return GetName(localID);
            }
            return Resources.StrLocal.FixTypesDeviceEthNameNA;
        }
    }
}
