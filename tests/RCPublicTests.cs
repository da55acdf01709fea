using System.Runtime.InteropServices;
using Xunit;

namespace RemoteControl.Tests
{
    public class RCPublicTests
    {
        /// <summary>
        /// Pack = 1 removes padding, giving 1 + 2 + 4 = 7 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SmallStruct
        {
            public byte Code;
            public short Value;
            public int Count;
        }

        private RCPublic MyPublic = new RCPublic();

        [Fact]
        public void CRC16_CGivesTheModbusCrcLowByteFirst()
        {
            // The frame 01 03 00 00 00 0A has CRC 0xCDC5, which is sent low byte first as C5 CD.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, MyPublic.CRC16_C(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }));
        }

        [Fact]
        public void ShortsGoHighByteFirstAndBack()
        {
            // -2 is 0xFFFE, taken high byte first in both directions.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, MyPublic.ChangeShort16((short)-2));
            Assert.Equal(-2, MyPublic.ChangeByteToInt16(new byte[] { 0xFF, 0xFE }));
        }

        [Fact]
        public void BitsOneAndEight()
        {
            // Bits are numbered from 1, so bit 1 is 0x01 and bit 8 is 0x80.
            Assert.Equal(0x81, MyPublic.set_bit(MyPublic.set_bit(0, 1, true), 8, true));
            Assert.Equal(0x80, MyPublic.set_bit(0x81, 1, false));
            Assert.Equal(1, MyPublic.GetbitValue(0x80, 8));
            Assert.Equal(0, MyPublic.GetbitValue(0x80, 1));
        }

        [Fact]
        public void StructsRoundTripThroughBytes()
        {
            SmallStruct small = new SmallStruct { Code = 7, Value = -300, Count = 123456 };
            byte[] bytes = MyPublic.StructToBytes(small);
            Assert.Equal(7, bytes.Length);
            Assert.Equal(small, (SmallStruct)MyPublic.BytesToStruct(bytes, typeof(SmallStruct)));
        }
    }
}
