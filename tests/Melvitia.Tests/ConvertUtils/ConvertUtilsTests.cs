using System.Net;
using Melvitia.Utils.ConvertUtils;
using Xunit;

namespace Melvitia.Tests.ConvertUtils
{
    public class ConvertUtilsTests
    {
        [Fact]
        public void BcdWritesAndReadsHighPairFirst()
        {
            var b = new byte[4];
            Numerics.IntToBcd(12345678, b, 0, 4);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, b);
            Assert.Equal(12345678, Numerics.BcdToInt(b, 0, 4));
            Numerics.IntToBcd(1234, b, 1, 3);
            Assert.Equal(new byte[] { 0x12, 0x00, 0x12, 0x34 }, b);
            Assert.Equal(1234, Numerics.BcdToInt(b, 1, 3));
            Assert.Equal(12345678, Numerics.BcdToInt(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0, 4));
            Assert.Equal(12345678, Numerics.BcdSnToInt(new byte[] { 0, 0x12, 0x34, 0x56, 0x78 }, 1));
            Assert.Equal(1234, Numerics.BcdToInt((ushort)0x1234));
        }

        [Fact]
        public void BcdRefusesTooFewBytesAndNonDecimalDigits()
        {
            Assert.Throws<ArgumentException>(() => Numerics.IntToBcd(12345, new byte[2], 0, 2));
            Assert.Throws<ArgumentException>(() => Numerics.BcdToInt((byte)0x1A));
            Assert.Throws<ArgumentOutOfRangeException>(() => Numerics.IntToBcd(-1, new byte[4], 0, 4));
        }

        [Fact]
        public void MspFloatRoundTripsAndDecodesStates()
        {
            var b = new byte[4];
            Numerics.FloatToMSPBytes(-2.25f, b, 0);
            Assert.Equal(new byte[] { 0x90, 0x81, 0x00, 0x00 }, b);
            Assert.Equal(MSPFloatStateEnum.value, Numerics.MSPBytesToFloat(b, 0, out float v, out _));
            Assert.Equal(-2.25f, v);

            Assert.Equal(MSPFloatStateEnum.error, Numerics.MSPBytesToFloat(new byte[] { 0x01, 0xFF, 0x39, 0x00 }, 0, out _, out uint detail));
            Assert.Equal(57u, detail);
            Assert.Equal(MSPFloatStateEnum.positiveINF, Numerics.MSPBytesToFloat(new byte[] { 0x7F, 0xFF, 0xFF, 0xFF }, 0).State);
            Assert.Equal(MSPFloatStateEnum.negativeINF, Numerics.MSPBytesToFloat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0).State);
            Assert.Equal(MSPFloatStateEnum.naN, Numerics.MSPBytesToFloat(new byte[] { 0x05, 0xFF, 0, 0 }, 0).State);
        }

        [Theory]
        [InlineData(new byte[] { 0x00, 0x00, 0xC0, 0x3F }, FloatStateEnum.value, 0u)]
        [InlineData(new byte[] { 0xFF, 0xFF, 0x7F, 0xFF }, FloatStateEnum.positiveINF, 0u)]
        [InlineData(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, FloatStateEnum.negativeINF, 0u)]
        [InlineData(new byte[] { 0x39, 0x00, 0x81, 0xFF }, FloatStateEnum.error, 57u)]
        [InlineData(new byte[] { 0x00, 0x00, 0x05, 0xFF }, FloatStateEnum.mark, 5u)]
        public void DeviceFloatStatesComeFromTheTopBytes(byte[] bytes, FloatStateEnum state, uint detail)
        {
            Assert.Equal(state, Numerics.BytesToFloat(bytes, 0, out float value, out uint d));
            Assert.Equal(detail, d);
            if (state == FloatStateEnum.value) Assert.Equal(1.5f, value);
        }

        [Fact]
        public void DeviceDateTimesCountSecondsFrom2000()
        {
            var t = new DateTime(2024, 5, 6, 7, 8, 9);
            var b = new byte[4];
            DateTimeUtils.DateTimeToMSPBytes(t, b, 0);
            Assert.Equal(new byte[] { 0xCB, 0x2D, 0x59, 0x3E }, b);
            Assert.Equal(t, DateTimeUtils.MSPBytesToDateTime(b, 0));
            DateTimeUtils.DateTimeToBytes(t, b, 0);
            Assert.Equal(new byte[] { 0x59, 0x3E, 0xCB, 0x2D }, b);
            Assert.Equal(t, DateTimeUtils.BytesToDateTime(b, 0));
            Assert.Equal(TimeSpan.FromSeconds(-1), DateTimeUtils.BytesToTimeSpan(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0));
            DateTimeUtils.TimeSpanToBytes(TimeSpan.FromMinutes(90), b, 0);
            Assert.Equal(new byte[] { 0x18, 0x15, 0, 0 }, b);
        }

        [Fact]
        public async Task DeviceTimerReportsDeviceTimeOffsetFromPcTime()
        {
            var offset = TimeSpan.FromHours(-3);
            using var timer = new DeviceDateTimeTimer(DateTime.Now + offset, DateTime.Now);
            var got = new TaskCompletionSource<DateTime>();
            timer.NewTimeEvent += (s, e) => got.TrySetResult(e.Time);
            timer.Start();
            var time = await got.Task.WaitAsync(TimeSpan.FromSeconds(3));
            Assert.InRange((time - DateTime.Now - offset).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void BitsAreReadAndSetByIndex()
        {
            Assert.True(Numerics.GetBit(0x80000000u, 31));
            Assert.False(Numerics.GetBit((byte)0x04, 1));
            byte b = 0;
            Numerics.SetBit(ref b, 3);
            Assert.Equal(8, b);
            uint u = 0xFFFFFFFF;
            Numerics.SetBit(ref u, 31, false);
            Assert.Equal(0x7FFFFFFFu, u);
            Assert.Throws<ArgumentOutOfRangeException>(() => Numerics.GetBit((byte)1, 8));
        }

        [Fact]
        public void NetMasksCountHostBitsAndGiveBroadcasts()
        {
            Assert.Equal(12, Numerics.NetMaskIPToHostByte("255.255.240.0"));
            Assert.Equal("255.255.255.0", Numerics.NetMaskHostByteToIPString(8));
            Assert.Equal(IPAddress.Parse("255.255.255.255"), Numerics.NetMaskHostByteToIP(0));
            Assert.Equal("10.1.15.255", Numerics.BroadcastAddress("10.1.2.3", "255.255.240.0"));
            Assert.Equal("", Numerics.BroadcastAddress("10.1.2", "255.255.240.0"));
            Assert.True(Numerics.IsLocalhostAddress("127.0.0.5"));
        }

        [Fact]
        public void PressureConvertsThroughUnitFactors()
        {
            Assert.Equal(1.0, MultiloggerConvertPressure.ConvertPressure(0, 1, 10), 6);
            Assert.Equal(1000.0, MultiloggerConvertPressure.ConvertPressure(6, 0, 14.50377), 2);
            Assert.Throws<IndexOutOfRangeException>(() => MultiloggerConvertPressure.ConvertPressure(8, 0, 1));
        }
    }
}
