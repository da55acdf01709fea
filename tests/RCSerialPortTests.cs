using Xunit;

namespace RemoteControl.Tests
{
    public class RCSerialPortTests
    {
        [Fact]
        public void SendContinueCMDSendsTheHexBytes()
        {
            using (SocatPair pair = new SocatPair(46))
            using (RCSerialPort port = new RCSerialPort())
            {
                port.PortName = "COM46";
                port.Open();
                // The string is space-separated hex, and the result is the number of bytes sent.
                Assert.Equal(4, port.SendContinueCMD("01 03 0a ff"));
                Assert.Equal(new byte[] { 0x01, 0x03, 0x0a, 0xff }, pair.Received(4));
                // An empty string sends nothing. The sleep then checks that no stray byte arrives.
                Assert.Equal(0, port.SendContinueCMD(""));
                System.Threading.Thread.Sleep(200);
                Assert.Equal(4, pair.Received(0).Length);
            }
        }
    }
}
