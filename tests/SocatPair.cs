using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RemoteControl.Tests
{
    /// <summary>
    /// socat的伪终端对代替串口线：库打开COM&lt;n&gt;，测试在master&lt;n&gt;这一端扮演Modbus主站
    /// </summary>
    class SocatPair : IDisposable
    {
        private Process MySocat;
        private FileStream MyMaster;
        private List<byte> MyReceived = new List<byte>();
        private int MyComNum;

        public SocatPair(int iComNum)
        {
            MyComNum = iComNum;
            // raw,echo=0 passes bytes through unchanged and echoes nothing back to the writer.
            MySocat = Process.Start("socat", "pty,link=COM" + iComNum + ",raw,echo=0 pty,link=master" + iComNum + ",raw,echo=0");
            DateTime endTime = DateTime.Now.AddSeconds(5);
            // socat creates the links asynchronously. If they never appear, opening the master end
            // below throws.
            while (!(File.Exists("COM" + iComNum) && File.Exists("master" + iComNum)) && DateTime.Now < endTime)
                Thread.Sleep(10);
            // A buffer size of 0 leaves the stream unbuffered, so each Write reaches the pty at
            // once. The split-request test depends on this.
            MyMaster = new FileStream("master" + iComNum, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 0);
            // A background thread so the reader never keeps the test process alive.
            new Thread(ReadMaster) { IsBackground = true }.Start();
        }

        private void ReadMaster()
        {
            byte[] byteRead = new byte[256];
            int iCount;
            try
            {
                while ((iCount = MyMaster.Read(byteRead, 0, byteRead.Length)) > 0)
                    lock (MyReceived)
                        MyReceived.AddRange(byteRead[..iCount]);
            }
            catch (Exception)
            {
                //socat结束后读取失败
            }
        }

        /// <summary>
        /// 主站发送字节
        /// </summary>
        public void Write(params byte[] byteSend)
        {
            MyMaster.Write(byteSend, 0, byteSend.Length);
        }

        /// <summary>
        /// 等到主站收到至少iCount个字节（最多5秒），返回收到的全部字节
        /// </summary>
        public byte[] Received(int iCount)
        {
            DateTime endTime = DateTime.Now.AddSeconds(5);
            while (true)
            {
                lock (MyReceived)
                    if (MyReceived.Count >= iCount || DateTime.Now > endTime)
                        return MyReceived.ToArray();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Killing socat first makes the reader thread's blocked Read fail and end.
            MySocat.Kill();
            MySocat.WaitForExit();
            MyMaster.Dispose();
            // Stale links would let a later pair with the same number skip the wait for socat.
            File.Delete("COM" + MyComNum);
            File.Delete("master" + MyComNum);
        }

        /// <summary>
        /// 按Modbus定义（多项式0xA001，初值0xFFFF，低字节在前）在后面加上CRC16
        /// </summary>
        public static byte[] WithCrc(params byte[] byteBody)
        {
            // With the body 01 03 00 00 00 0A, the appended bytes are C5 CD.
            int iCrc = 0xFFFF;
            foreach (byte b in byteBody)
            {
                iCrc ^= b;
                for (int i = 0; i < 8; i++)
                    iCrc = (iCrc & 1) == 1 ? (iCrc >> 1) ^ 0xA001 : iCrc >> 1;
            }
            byte[] byteFrame = new byte[byteBody.Length + 2];
            byteBody.CopyTo(byteFrame, 0);
            byteFrame[byteBody.Length] = (byte)(iCrc & 0xFF);
            byteFrame[byteBody.Length + 1] = (byte)(iCrc >> 8);
            return byteFrame;
        }
    }
}
