/*
 * Opens a serial port from command-line settings with fixed 9600 baud, 8 data bits, no parity and
 * one stop bit, then polls the RCModbus object and prints each received exchange. Console input is
 * read on a background task, so the main thread can keep polling and stop once that task
 * completes. The port is released after the loop.
 */
using System;
using System.Threading.Tasks;
using RemoteControl;

namespace RemoteControlExample
{
    class Program
    {
        /// <summary>
        /// 用法：Example <COM号> <设备地址> <读寄存器时应答的值>
        /// </summary>
        static void Main(string[] args)
        {
            RCModbus MyModbus = new RCModbus();
            RCCOMInfo MyComInfo = new RCCOMInfo();
            // Convert.ToInt32 and Convert.ToInt16 throw on non-numeric or out-of-range text, so a
            // register reply above 32767 fails.
            MyComInfo.iComNum = Convert.ToInt32(args[0]);
            MyComInfo.HWAddress = args[1];
            MyComInfo.BaudRate = 9600;
            MyComInfo.DataBits = 8;
            MyComInfo.Comparity = RCModbus.ComparityType.N;
            MyComInfo.ComStopbits = RCModbus.ComStopbitsType.ONE;
            MyModbus.ToxValueshort = Convert.ToInt16(args[2]);

            if (!MyModbus.InitCOM(MyComInfo))
            {
                Console.WriteLine("COM" + args[0] + " did not open");
                return;
            }
            Console.WriteLine("COM" + args[0] + " opened; press Enter to stop");

            //回车或输入结束时停止
            Task<string> MyEnter = Task.Run(() => Console.ReadLine());
            while (!MyEnter.IsCompleted)
            {
                RCCOMData MyData = MyModbus.RecvCOMData();
                // Null means nothing was returned this pass, so nothing is printed.
                if (MyData == null)
                    continue;
                // Normal results are stored in NormalCommand and all others in AbnormalCommand.
                if (MyData.RecvDataType == RCModbus.RecvDataType.Normal)
                    Console.WriteLine("{0} {1} address {2} request {3}reply {4}", MyData.RecvDataType,
                        MyData.NormalCommand.NormalType, MyData.NormalCommand.AddressNum,
                        MyData.NormalCommand.CommandContent, MyData.NormalCommand.ReturnCommandContent);
                else
                    Console.WriteLine("{0} {1} address {2} request {3}reply {4}", MyData.RecvDataType,
                        MyData.AbnormalCommand.AbnormalType, MyData.AbnormalCommand.AddressNum,
                        MyData.AbnormalCommand.CommandContent, MyData.AbnormalCommand.ReturnCommandContent);
            }
            // Reached only after the port opened.
            MyModbus.ReleaseCOM();
        }
    }
}
