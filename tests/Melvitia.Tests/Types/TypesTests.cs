/*
 * Pins the behaviour of the device-type tables, the firmware and float value types, date ranges,
 * and the application constants read from an ini file. The device tests query a fresh DeviceTypes
 * by code, and the value tests build values from bytes or text and read them back. The constants
 * test writes an ini file beside the running executable, builds a subclass whose constructor calls
 * LoadInitFile, and deletes the file afterwards.
 */
using Melvitia.Types;
using Melvitia.Utils.ConvertUtils;
using Xunit;

namespace Melvitia.Tests.Types
{
    public class TypesTests
    {
        [Fact]
        public void DeviceNamesByTypeCodeAndByEthernetCode()
        {
            var types = new DeviceTypes();
            Assert.Equal("T3511", types.GetName(0x100B));
            // A code missing from the table gives a fixed fallback name, not an error.
            Assert.Equal("Unknown device", types.GetName(0xFFFF));
            ushort id = 7;
            // Besides returning the name, GetEthName writes the matching type id through the ref
            // argument.
            Assert.Equal("Multilogger", types.GetEthName(0x0805, ref id));
            Assert.Equal(DeviceTypes.MULTILOGGER_ID, id);
            Assert.Equal("Alien device", types.GetEthName(0x9999, ref id));
            Assert.Equal(DeviceTypes.MULTILOGGER_ID, id);
        }

        [Fact]
        public void AlternativeNamesRenameKnownCodesEvenWhenElementsAdjoin()
        {
            var path = Path.GetTempFileName();
            // The elements touch with no whitespace, and kind codes are hex in either case. FFFF
            // is a code the table lacks, so its name here is not applied.
            File.WriteAllText(path, "<Devices><Device Kind=\"100B\">A</Device><Device Kind=\"100a\">B</Device><Device Kind=\"FFFF\">C</Device></Devices>");
            var types = new DeviceTypes();
            types.LoadAlternative(path);
            Assert.Equal("A", types.GetName(0x100B));
            Assert.Equal("B", types.GetName(0x100A));
            Assert.Equal("Unknown device", types.GetName(0xFFFF));
        }

        [Fact]
        public void FirmwareParsesWithEitherSeparatorAndRefusesOtherShapes()
        {
            var fw = new FirmwareType();
            // Dots and dashes may be mixed, but four parts are needed, so the three-part text
            // below throws.
            fw.SetData("1.2-3.4");
            Assert.Equal("1-2-3-4", fw.ToString());
            // From five bytes, only the first four are kept.
            Assert.Equal("8-5-0-0", new FirmwareType(new byte[] { 8, 5, 0, 0, 9 }).Binding);
            Assert.Throws<Exception>(() => fw.SetData("1.2.3"));
        }

        [Fact]
        public void FourByteEqualityComparesEveryByte()
        {
            var a = new FirmwareType(new byte[] { 1, 2, 3, 4 });
            Assert.True(a == new FirmwareType(new byte[] { 1, 2, 3, 4 }));
            Assert.True(a != new FirmwareType(new byte[] { 9, 2, 3, 4 }));
            Assert.True(a != new FirmwareType(new byte[] { 1, 2, 3, 9 }));
            Assert.False(a == null);
            // Equals is pinned apart from the operators: it reports false here, though == reports
            // true for the same bytes.
            Assert.False(a.Equals(new FirmwareType(new byte[] { 1, 2, 3, 4 })));
        }

        [Fact]
        public void FloatAndStateKeepsDetailCodesForErrorAndMark()
        {
            Assert.Equal("1.5", new FloatAndState(new byte[] { 0, 0, 0xC0, 0x3F }).ToString());
            var error = new FloatAndState(new byte[] { 0x0C, 0, 0x81, 0xFF });
            Assert.Equal(FloatStateEnum.error, error.State);
            Assert.Equal("error 12", error.ToString());
            Assert.Equal("N/A", new FloatAndState(new byte[] { 0x39, 0, 0x81, 0xFF }).ToString());
            Assert.Equal("mark 5", new FloatAndState(new byte[] { 0, 0, 5, 0xFF }).ToString());
            Assert.Equal(FloatStateEnum.value, new FloatAndState(2.5f).State);
            // An offset of 3 in a six-byte array leaves 3 bytes, one short of the four-byte arrays
            // read above.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FloatAndState(new byte[6], 3));
        }

        [Fact]
        public void MspFloatDecodesValueAndState()
        {
            var f = new MSPFloat(new byte[] { 0x40, 0x7F, 0, 0 });
            Assert.Equal(MSPFloatStateEnum.value, f.State);
            Assert.Equal(0.75f, f.Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => new MSPFloat(new byte[5]));
        }

        [Fact]
        public void DateTimeRangeIsInclusiveAndTestsOnlyTheOtherEnds()
        {
            var year = new DateTimeRange(new DateTime(2020, 1, 1), new DateTime(2020, 12, 31));
            // The end is inclusive: the range's last day counts, and the day after does not.
            Assert.True(year.IsInRange(new DateTime(2020, 12, 31)));
            Assert.False(year.IsInRange(new DateTime(2021, 1, 1)));
            // This range starts before the year yet counts, while the next one ends after it and
            // does not, so the other range's start is not held to this one's start.
            Assert.True(year.IsInRange(new DateTimeRange(new DateTime(2019, 1, 1), new DateTime(2020, 6, 1))));
            Assert.False(year.IsInRange(new DateTimeRange(new DateTime(2019, 1, 1), new DateTime(2021, 1, 1))));
        }
    }
}

namespace Melvitia.Tests.Types
{
    public class AppConstsTests
    {
        // AppConsts is abstract: its callers supply the application name through a subclass.
        private class LoggerStudioConsts : AppConsts
        {
            /// <summary>
            /// The names are set before LoadInitFile, and the second half of the test shows they
            /// are what remains after a failed read.
            /// </summary>
            public LoggerStudioConsts()
            {
                AppName = "Logger Studio";
                AppNameLong = "Melvitia Logger Studio";
                LoadInitFile();
            }
        }

        [Fact]
        public void IniFileBesideTheExecutableSetsIdentityAndAFailedReadResetsAll()
        {
            // The same rule as LoadInitFile: the process path up to its last dot, then "ini".
            string exe = System.Diagnostics.Process.GetCurrentProcess().MainModule!.FileName;
            // Adding one to LastIndexOf keeps the dot, so a path ending in name.exe gives
            // name.ini.
            string ini = exe.Substring(0, exe.LastIndexOf('.') + 1) + "ini";
            try
            {
                File.WriteAllLines(ini, new[] { "; ignored", "[label]", "company=Acme", "companylong=Acme Instruments Ltd.",
                    "appname=Studio", "custid=12" });
                var c = new LoggerStudioConsts();
                // appname sets both the short and the long name, replacing the values the
                // constructor set.
                Assert.Equal(("Acme", "Acme Instruments Ltd.", "Studio", "Studio", (byte)12, false),
                    (c.Company, c.CompanyLong, c.AppName, c.AppNameLong, c.CustId, c.IsMelvitia));
                Assert.EndsWith(Path.Combine("Acme", "Studio"), c.DefaultDataFolder);
                Assert.True(Directory.Exists(c.AppDataFolder));
                Assert.Equal(new byte[] { 8, 5, 0, 0 }, c.SupportedFWx);

                // The last line has no equals sign, so the read fails. Although appname was read
                // before it, every value falls back to its default or to the constructor's names.
                File.WriteAllLines(ini, new[] { "[label]", "appname=Studio", "company Acme" });
                c = new LoggerStudioConsts();
                Assert.Equal(("Orbitek", "Logger Studio", "Melvitia Logger Studio", (byte)0, true),
                    (c.Company, c.AppName, c.AppNameLong, c.CustId, c.IsMelvitia));
            }
            finally
            {
                // Deleting in finally keeps the file from outliving a failed assertion and being
                // read by later runs.
                File.Delete(ini);
            }
        }
    }
}
