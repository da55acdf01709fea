using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;
using static RemoteControl.Tests.SocatPair;

namespace RemoteControl.Tests
{
    public class ExampleTests
    {
        private static string ReadLine(Process example)
        {
            Task<string> line = example.StandardOutput.ReadLineAsync();
            // The 10-second wait makes a silent process fail the test instead of hanging it.
            Assert.True(line.Wait(10000));
            return line.Result;
        }

        [Fact]
        public void ExampleAnswersAReadAndEndsWhenItsInputCloses()
        {
            using (SocatPair pair = new SocatPair(47))
            {
                // The arguments mean port 47, device address 7 and read value 300; 300 is 0x012C,
                // which the reply carries high byte first as 0x01 0x2C.
                ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "Example.dll 47 7 300");
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;
                using (Process example = Process.Start(startInfo))
                {
                    try
                    {
                        Assert.Equal("COM47 opened; press Enter to stop", ReadLine(example));
                        pair.Write(WithCrc(7, 3, 0, 1, 0, 1));
                        Assert.StartsWith("Normal NormalRead address 7 ", ReadLine(example));
                        Assert.Equal(WithCrc(7, 3, 2, 0x01, 0x2c), pair.Received(7));

                        // The example waits for Enter, so closing its input must make it exit.
                        example.StandardInput.Close();
                        Assert.True(example.WaitForExit(5000));
                    }
                    finally
                    {
                        // Kill the example on failure so it doesn't keep holding COM47.
                        if (!example.HasExited)
                            example.Kill();
                    }
                }
            }
        }
    }
}
