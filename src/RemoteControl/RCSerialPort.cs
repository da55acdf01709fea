/*
 * Extends SerialPort with a stored hardware address and a way to send commands written as
 * space-separated hex text. SendContinueCMD turns the text into bytes and writes them only when
 * the port is open. The finalizer closes an open port and logs any exception through RCWriteLog.
 */
using System;
using System.IO.Ports;

namespace RemoteControl
{
    public class RCSerialPort : SerialPort
    {
        private string MyHWAdd; //硬件地址
        private RCWriteLog MyLog = new RCWriteLog(); //自定义日志类变量

        //类构造函数
        public RCSerialPort()
            : base()
        {

        }
        //类析构函数
        ~RCSerialPort()
        {
            try
            {
                // Close and Dispose run only for an open port. Errors are logged here because an
                // exception that escapes a finalizer ends the process.
                if (this != null && this.IsOpen)
                {
                    this.Close();
                    this.Dispose();
                }
            }
            catch (Exception e)
            {                
                string msg = e.Message;
                MyLog.writeLog("RCSerialPort", e.Message, out msg);
            }
        }

        /// <summary>
        /// 实现存储硬件设备地址的属性
        /// </summary>
        public string HWAddressNum
        {
            get { return MyHWAdd; }
            set { MyHWAdd = value; }
        }

        //16进制格式转换为相应的字节，这些字节可以通过串口发送出去
        private static byte[] HexStringToBinary(string hexstring)
        {
            // Each token between single spaces becomes one byte read as base 16, so "01 03 0A"
            // gives 0x01, 0x03 and 0x0A; a token that is not valid hex makes Convert.ToByte throw.
            char[] ca = new char[]{' '};
            string[] abyte=hexstring.Split(ca);
            byte[] bytbuffer = new byte[abyte.Length];
            for(int i = 0; i < bytbuffer.Length; i++)
            {
                bytbuffer[i] = Convert.ToByte(abyte[i],16);
            }
            return bytbuffer;
        }
        
        //发送有效的命令到串口
        public int SendContinueCMD(string strCMD)
        {
            int retLength=0;
            //strCMD的长度大于0且相应的串口已经打开。
            if (strCMD.Length > 0 && IsOpen)
            {
                byte[] data = HexStringToBinary(strCMD);
                this.Write(data, 0, data.Length);
                retLength = data.Length;
             }
            // Returns the number of bytes written, or 0 when the text is empty or the port is
            // closed.
            return retLength;
        }        
    }
}
