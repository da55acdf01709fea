using Xunit;

namespace RemoteControl.Tests
{
    public class RCDataBufferTests
    {
        [Fact]
        public void MoveGivesTheAddedDataInOrderThenNull()
        {
            RCDataBuffer buffer = new RCDataBuffer();
            buffer.Add(new byte[] { 1, 2, 3 }, 3);
            buffer.Add(new byte[] { 4, 5 }, 2);
            Assert.Equal(2, buffer.ItemCount);

            RCDataInfo first = buffer.Move();
            Assert.Equal(3, first.DataSize);
            // Only the first DataSize bytes of Data are checked.
            Assert.Equal(new byte[] { 1, 2, 3 }, first.Data[..3]);
            Assert.Equal(1, buffer.ItemCount);
            Assert.Equal(new byte[] { 4, 5 }, buffer.Move().Data[..2]);
            Assert.Equal(0, buffer.ItemCount);
            // An empty buffer gives null rather than throwing.
            Assert.Null(buffer.Move());
        }
    }
}
