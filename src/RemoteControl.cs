using System;
using System.IO.Ports;
using System.Timers;
using System.Threading;

namespace RemoteControl
{
    /// <summary>
    /// Serial slave that listens for fixed 8-byte frames. Received bytes go into the ring
    /// MyRecvAll, ProcessRecvData moves frames with a matching CRC into MyLegalDataBuf, RecvCOMData
    /// checks one queued frame and queues a reply in MyCommandBuffer, and SendCommand writes the
    /// queued replies to the port.
    /// </summary>
    public class RCModbus
    {
        #region Attributes

        private RCWriteLog MyLog = new RCWriteLog();
        private RCPublic MyPublic = new RCPublic();

        /// <summary>
        /// Ring size for MyRecvAll; both ring indices wrap to 0 when they reach this value.
        /// </summary>
        private const int iRecvAllSize = 1024;
        private RCSerialPort MyComSerialPort;
        private RCCMDBuffer MyCommandBuffer;
        private RCDataBuffer MyLegalDataBuf;
        private byte[] MyRecvAll;
        /// <summary>
        /// Only MyComSerialPort_DataReceived advances iWritePoint and only ProcessRecvData advances
        /// iProcessPoint; when the two are equal ComparePoint sees no pending bytes.
        /// </summary>
        private int iWritePoint = 0;
        private int iProcessPoint = 0;
        private TimeSpan MySysSpan;
        private bool blSendResult = true;
        private System.Timers.Timer MySendCmdTimer;
        private int iSendClock = 0;
        private int iSendTimeOut = 0;
        private Thread MySendThread;
        private Thread MyProDataThread;
        private bool blSendThread = false;
        private bool blProThread = false;
        private ushort MyUintMin = 0;
        /// <summary>
        /// With these defaults, register addresses 0 to 34 inclusive pass CheckRegisterRange.
        /// </summary>
        private ushort MyUintMax = 34;
        private short MyshortToxValue = 0;

        #endregion

        #region Construct Methods

        public RCModbus()
        {
            MyRecvAll = new byte[iRecvAllSize];
            // A 5 ms pause, used before each RecvCOMData pass and between scans in
            // ProcessRecvData.
            MySysSpan = new TimeSpan(0,0,0,0,5);
            iWritePoint = 0;
            iProcessPoint = 0;
        }

        #endregion
				
        #region Destruct Methods

        ~RCModbus()
        {
            MyCommandBuffer=null;
            MyLegalDataBuf=null;
            MySendCmdTimer=null;
            MyRecvAll = null;
            MyLog = null;
            MyComSerialPort = null;
        }
				
        #endregion

        public ushort RegisterMin
        {
            get { return MyUintMin; }
            set
            {
                try
                {
                    MyUintMin = value;
                }
                catch
                {
                    MyUintMin = 0;
                }
            }
        }

        public ushort RegisterMax
        {
            get { return MyUintMax; }
            set
            {
                try
                {
                    MyUintMax = value;
                }
                catch
                {
                    MyUintMax = 34;
                }
            }
        }

        public short ToxValueshort
        {
            get { return MyshortToxValue; }
            set { MyshortToxValue = value; }
        }

        /// <summary>
        /// InitCOM maps these values onto System.IO.Ports Parity and StopBits as the trailing
        /// comments show.
        /// </summary>
        public enum ComparityType
        {
            N,//SerialPort.Parity.None
            ODD,//SerialPort.Parity.Odd
            EVEN,//SerialPort.Parity.Even
        }

        public enum ComStopbitsType
        {
            ONE,//SerialPort.StopBits.One
            TWO,//SerialPort.StopBits.Two
        }

        /// <summary>
        /// No means nothing usable was received, Normal a valid read (3) or write (6), and Abnormal
        /// a frame that was rejected.
        /// </summary>
        public enum RecvDataType
        { 
            No,
            Normal,
            Abnormal
        }

        #region ModbusNetCard
        /// <summary>
        /// 初始化串口
        /// </summary>
        /// <param name="comInfo"></param>
        /// <returns></returns>
        public bool InitCOM(RCCOMInfo comInfo)
        {
            // A new port object is made on each call, and the handler is attached before Open so
            // that no early bytes are missed.
            MyComSerialPort = new RCSerialPort();
            MyComSerialPort.DataReceived += new SerialDataReceivedEventHandler(MyComSerialPort_DataReceived);

            string sError;
            // New queues and a new ring drop any frames or replies left from an earlier session;
            // on failure the port is never opened.
            if (!InitBuffers())
                return false;

            if (MyComSerialPort.IsOpen)
                MyComSerialPort.Close();

            MyComSerialPort.HWAddressNum = comInfo.HWAddress;
            // For example, iComNum 3 gives "COM3".
            MyComSerialPort.PortName = "COM" + comInfo.iComNum.ToString();
            MyComSerialPort.BaudRate = comInfo.BaudRate;
            MyComSerialPort.DataBits = comInfo.DataBits;

            // A value outside the enum leaves Parity as the port already had it; the same applies
            // to StopBits below.
            if (comInfo.Comparity == ComparityType.N)
            {
                MyComSerialPort.Parity = Parity.None;
            }
            else if (comInfo.Comparity == ComparityType.ODD)
            {
                MyComSerialPort.Parity = Parity.Odd;
            }
            else if (comInfo.Comparity == ComparityType.EVEN)
            {
                MyComSerialPort.Parity = Parity.Even;
            }

            if (comInfo.ComStopbits == ComStopbitsType.ONE)
            {
                MyComSerialPort.StopBits = StopBits.One;
            }
            else if (comInfo.ComStopbits == ComStopbitsType.TWO)
            {
                MyComSerialPort.StopBits = StopBits.Two;
            }

            // DataReceived is raised once at least one byte is waiting.
            MyComSerialPort.ReceivedBytesThreshold = 1;
            // The ring was just reallocated, so scanning restarts at offset 0.
            iWritePoint = 0;
            iProcessPoint = 0;

            if (!MyComSerialPort.IsOpen)
            {
                try
                {
                    MyComSerialPort.Open();
                    // The threads start only after Open succeeds; if Open throws, no thread is
                    // running and false is returned.
                    CreateAllThread();
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                    MyLog.writeLog("InitCOM", ex.Message, out sError);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 释放资源，关闭串口
        /// </summary>
        /// <returns></returns>
        public bool ReleaseCOM()
        {
            try
            {
                if (MyComSerialPort.IsOpen)
                {
                    // Threads are joined before the buffers are discarded and the port closed, so
                    // SendCommand cannot write to a closed port.
                    StopAllThread();
                    MyComSerialPort.DiscardInBuffer();
                    MyComSerialPort.DiscardOutBuffer();
                    try
                    {
                        MyComSerialPort.Close();
                        MyComSerialPort.Dispose();
                    }
                    catch (Exception ex)
                    {
                        string sErr = ex.Message;
                        MyLog.writeLog("ReleaseCOM-释放SerialPort", ex.Message, out sErr);
                        return false;
                    }

                    try
                    {
                        // Buffers are cleared only after the port is closed; if the close fails
                        // they stay allocated.
                        DisposeAllBuffers();
                    }
                    catch (Exception ex)
                    {
                        string sErr = ex.Message;
                        MyLog.writeLog("ReleaseCOM-清空缓存", ex.Message, out sErr);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                string sErr = ex.Message;
                MyLog.writeLog("ReleaseCOM", ex.Message, out sErr);
                return false;
            }
        }

        /// <summary>
        /// 串口监听状态是否开闭
        /// </summary>
        /// <returns></returns>
        public bool ComIsOpen
        {
            get
            {
                if (MyComSerialPort == null)
                    return false;
                return MyComSerialPort.IsOpen;
            }
        }

        /// <summary>
        /// 接收缓冲中的指令
        /// </summary>
        /// <returns></returns>
        public RCCOMData RecvCOMData()
        {
            byte[] byteTmp;
            RCCOMData iRCComData = new RCCOMData();
            RCDataInfo MyRecvDataInfo = new RCDataInfo();
            try
            {

                if (MyComSerialPort == null || !(MyComSerialPort.IsOpen))
                    return null;
                if (MyRecvAll == null)
                    return null;

                while (true)
                {
                    Thread.Sleep(MySysSpan);

                    #region 对缓冲区接收到的数据进行处理
                    MyRecvDataInfo = MyLegalDataBuf.Move();
                    if (MyRecvDataInfo == null)
                    {
                        return null;
                    }

                    #region 地址号校验
                    // A wrong address is reported as Abnormal but gets no reply, so that frames
                    // meant for other addresses stay unanswered.
                    if (!CheckAddressNum(MyRecvDataInfo))
                    {
                        iRCComData.RecvDataType = RecvDataType.Abnormal;
                        iRCComData.AbnormalCommand.AbnormalType = RCAbnormal.AbnormalStyle.ErrAddress;
                        // The address is kept as decimal text, for example 0x11 becomes "17".
                        iRCComData.AbnormalCommand.AddressNum = MyRecvDataInfo.Data[0].ToString();
                        GetRecvCommandContent(1, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize);
                        iRCComData.AbnormalCommand.ReturnCommandContent = "";
                        return iRCComData;
                    }
                    #endregion

                    #region 功能码校验
                    if (!CheckCode(MyRecvDataInfo))
                    {
                        if (ProcessReturnCommand(1, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize))
                            return iRCComData;
                        else
                            return null;
                    }
                    #endregion

                    #region 寄存器地址校验
                    // The conversion reverses byteTmp in place, so both bytes are loaded again
                    // before the value check below.
                    byteTmp = new byte[2];
                    byteTmp[0] = MyRecvDataInfo.Data[2];
                    byteTmp[1] = MyRecvDataInfo.Data[3];
                    if (!CheckRegisterRange(byteTmp))
                    {
                        if (ProcessReturnCommand(2, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize))
                            return iRCComData;
                        else
                            return null;
                    }
                    #endregion

                    #region 寄存器数据校验
                    byteTmp[0] = MyRecvDataInfo.Data[4];
                    byteTmp[1] = MyRecvDataInfo.Data[5];
                    // For function 3 the value must be 1 and for function 6 it must be 106.
                    if (!CheckRegisterValue(byteTmp, MyRecvDataInfo.Data[1]))
                    {
                        if (ProcessReturnCommand(3, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize))
                            return iRCComData;
                        else
                            return null;
                    }
                    #endregion

                    #region CRC16校验
                    // ProcessRecvData already matched this CRC; a failure here gives Abnormal with
                    // no reply.
                    if (!CheckCRC16(MyRecvDataInfo.Data))
                    {
                        iRCComData.RecvDataType = RecvDataType.Abnormal;
                        iRCComData.AbnormalCommand.AbnormalType = RCAbnormal.AbnormalStyle.ErrCRC16;
                        iRCComData.AbnormalCommand.AddressNum = MyRecvDataInfo.Data[0].ToString();
                        GetRecvCommandContent(1, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize);
                        iRCComData.AbnormalCommand.ReturnCommandContent = "";//暂不反馈
                        return iRCComData;
                    }
                    #endregion

                    //数据和指令都合法
                    #region 是否读下位机
                    if (MyRecvDataInfo.Data[1] == 3)
                    {
                        if (ProcessReturnCommand(4, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize))
                            return iRCComData;
                        else
                            return null;
                    }
                    #endregion

                    #region 是否写下位机
                    if (MyRecvDataInfo.Data[1] == 6)
                    {
                        if (ProcessReturnCommand(5, ref iRCComData, MyRecvDataInfo.Data, MyRecvDataInfo.DataSize))
                            return iRCComData;
                        else
                            return null;
                    }
                    #endregion

                    #endregion

                    //没有收到指令
                    iRCComData.RecvDataType = RecvDataType.No;
                    return iRCComData;
                }
            }
            catch (Exception ex)
            {
                string sErr = ex.Message;
                MyLog.writeLog("RecvCOMData", ex.Message, out sErr);
                return null;
            }
            finally
            {
                MyRecvDataInfo = null;
                byteTmp = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// 获得接收的字节内容
        /// </summary>
        /// <param name="iType">0正常指令，1其他情况</param>
        /// <param name="MyRCComData"></param>
        /// <param name="byteSource"></param>
        /// <param name="iSize"></param>
        private void GetRecvCommandContent(int iType,ref RCCOMData MyRCComData, byte[] byteSource, int iSize)
        {
            int iTmp;
            if (MyRCComData == null || byteSource == null)
                return;

            if (iType==0)
            {
                MyRCComData.NormalCommand.CommandContent = "";
                for (iTmp = 0; iTmp < iSize; iTmp++)
                    MyRCComData.NormalCommand.CommandContent = 
                        MyRCComData.NormalCommand.CommandContent +
                        "0x" + byteSource[iTmp].ToString("x").PadLeft(2, '0') + " "; 
            }
            else
            {
                MyRCComData.AbnormalCommand.CommandContent = "";
                for (iTmp = 0; iTmp < iSize; iTmp++)
                    MyRCComData.AbnormalCommand.CommandContent =
                        MyRCComData.AbnormalCommand.CommandContent +
                        "0x" + byteSource[iTmp].ToString("x").PadLeft(2, '0') + " ";
            }
        }

        /// <summary>
        /// 获得返回命令的内容
        /// </summary>
        /// <param name="iType"></param>
        /// <param name="MyRCComData"></param>
        /// <param name="byteSource"></param>
        private void GetReturnCommandContent(int iType, ref RCCOMData MyRCComData, byte[] byteSource)
        {
            int iTmp;
            if (MyRCComData == null || byteSource == null)
                return;

            if (iType == 0)
            {
                MyRCComData.NormalCommand.ReturnCommandContent = "";
                for (iTmp = 0; iTmp < byteSource.Length; iTmp++)
                    MyRCComData.NormalCommand.ReturnCommandContent = 
                        MyRCComData.NormalCommand.ReturnCommandContent +
                        "0x" + byteSource[iTmp].ToString("x").PadLeft(2, '0') + " "; 
            }
            else
            {
                MyRCComData.AbnormalCommand.ReturnCommandContent = "";
                for (iTmp = 0; iTmp < byteSource.Length; iTmp++)
                    MyRCComData.AbnormalCommand.ReturnCommandContent =
                        MyRCComData.AbnormalCommand.ReturnCommandContent +
                        "0x" + byteSource[iTmp].ToString("x").PadLeft(2, '0') + " ";
            }
        }

        
        /// <summary>
        /// 检查指令里的地址号是否合法
        /// </summary>
        /// <param name="ckDataInfo"></param>
        /// <returns></returns>
        private bool CheckAddressNum(RCDataInfo ckDataInfo)
        {
            if (ckDataInfo == null )
                return false;
            if (MyComSerialPort.HWAddressNum.Trim() == "")
                return false;
            if (Convert.ToInt32(MyComSerialPort.HWAddressNum.Trim()) != ckDataInfo.Data[0])
                return false;
            return true;
        }

        /// <summary>
        /// 检查指令里的功能码是否合法
        /// </summary>
        /// <param name="ckDataInfo"></param>
        /// <returns></returns>
        private bool CheckCode(RCDataInfo ckDataInfo)
        {
            if (ckDataInfo == null)
                return false;
            if (ckDataInfo.Data[1] != 3 && ckDataInfo.Data[1] != 6)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查指令里的寄存器地址是否合法
        /// </summary>
        /// <param name="byteProcess"></param>
        /// <returns></returns>
        private bool CheckRegisterRange(byte[] byteProcess)
        {
            int iValue;
            if (byteProcess == null || byteProcess.Length != 2)
                return false;

            iValue = MyPublic.ChangeByteToUInt16(byteProcess);
            if (iValue < RegisterMin || iValue > RegisterMax)
                return false;

            return true;
        }

        /// <summary>
        /// 检查指令里的寄存器数据是否合法，固定为1
        /// </summary>
        /// <param name="byteProcess"></param>
        /// <returns></returns>
        private bool CheckRegisterValue(byte[] byteProcess)
        {
            if (byteProcess == null || byteProcess.Length != 2)
                return false;

            if (MyPublic.ChangeByteToUInt16(byteProcess) != 1)
                return false;

            return true;
        }
        /// <summary>
        /// 检查指令里的寄存器数据是否合法，
        /// 如果说3，固定为1，如果是6，固定为106
        /// </summary>
        /// <param name="byteProcess"></param>
        /// <param name="iType"></param>
        /// <returns></returns>
        private bool CheckRegisterValue(byte[] byteProcess,int iType)
        {
            if (byteProcess == null || byteProcess.Length != 2)
                return false;
            if (iType == 3)//只包含2个字节的寄存器数据
            {
                if (MyPublic.ChangeByteToUInt16(byteProcess) != 1)
                    return false;
            }
            else if (iType == 6)//读写寄存器值
            {
                if (MyPublic.ChangeByteToUInt16(byteProcess) != 106) 
                    return false;
            }
            return true;
        }

        /// <summary>
        /// CRC16校验
        /// </summary>
        /// <param name="byteProcess"></param>
        /// <returns></returns>
        private bool CheckCRC16(byte[] byteProcess)
        {
            byte[] byteCK = new byte[6];
            byte[] byteOri = new byte[2];
            byte[] byteNew = new byte[2];
            try
            {
                int iLoop;
                if (byteProcess == null || byteProcess.Length < 8)
                    return false;

                for (iLoop = 0; iLoop < 6; iLoop++)
                    byteCK[iLoop] = byteProcess[iLoop];
                byteOri[0] = byteProcess[6];
                byteOri[1] = byteProcess[7];
                byteNew = MyPublic.CRC16_C(byteCK);
                if (byteNew == null || byteNew[0] != byteOri[0] || byteNew[1] != byteOri[1])
                {
                    return false;
                }
                return true;
            }
            finally
            {
                byteNew = null;
                byteOri = null;
                byteCK = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Builds a reply and queues it. iType 1 to 3 gives [address, 0x80+code, exception code,
        /// CRC low, CRC high]; 4 gives [address, 3, 2, value high, value low, CRC low, CRC high]; 5
        /// gives [address, 6, 0, CRC low, CRC high]. Any other iType queues nothing and returns
        /// false.
        /// </summary>
        private bool ProcessReturnCommand(int iType,ref RCCOMData MyRCComData, byte[] byteSource, int iSize)
        {
            byte[] byteTmp, byteResult, byteReturn;
            try
            {

                if (MyRCComData == null || byteSource == null)
                    return false;

                //生成返回数据
                if (iType == 4)
                {
                    byteTmp = new byte[5];
                    byteResult = new byte[2];
                    byteReturn = new byte[7];
                }
                else
                {
                    byteTmp = new byte[3];
                    byteResult = new byte[2];
                    byteReturn = new byte[5];
                }

                byteTmp[0] = byteSource[0];
                // NormalCommand.AddressNum is set even when the frame turns out to be abnormal.
                MyRCComData.NormalCommand.AddressNum = byteSource[0].ToString();
                switch (iType)
                {
                    case 1:
                    case 2:
                    case 3:
                        MyRCComData.RecvDataType = RecvDataType.Abnormal;
                        MyRCComData.AbnormalCommand.AddressNum = byteSource[0].ToString();
                        GetRecvCommandContent(1, ref MyRCComData, byteSource, iSize);
                        // For example, a rejected code 3 is echoed as 0x83.
                        byteTmp[1] = (byte)(0x80 + byteSource[1]);
                        break;
                    default:
                        MyRCComData.RecvDataType = RecvDataType.Normal;
                        GetRecvCommandContent(0, ref MyRCComData, byteSource, iSize);
                        byteTmp[1] = byteSource[1];
                        break;
                }

                if (iType == 1)
                {
                    MyRCComData.AbnormalCommand.AbnormalType = RCAbnormal.AbnormalStyle.ErrCode;
                    byteTmp[2] = 1;//命令错误反馈信息
                }
                else if (iType == 2)
                {
                    MyRCComData.AbnormalCommand.AbnormalType = RCAbnormal.AbnormalStyle.ErrRegisterAdd;
                    byteTmp[2] = 2;//寄存器地址错误反馈信息
                }
                else if (iType == 3)
                {
                    MyRCComData.AbnormalCommand.AbnormalType = RCAbnormal.AbnormalStyle.ErrRegisterValue;
                    byteTmp[2] = 3;//寄存器数据错误反馈信息
                }
                else if (iType == 4)
                {
                    MyRCComData.NormalCommand.NormalType = RCNormal.NormalStyle.NormalRead;
                    byteTmp[2] = 2;//正常读数据反馈信息，数据字节数
                    // The value is sent high byte first, so 300 goes out as 0x01 0x2C.
                    Array.Copy(MyPublic.ChangeShort16(ToxValueshort),0,byteTmp,3,2);//把实验值给byteTmp
                }
                else if (iType == 5)
                {
                    MyRCComData.NormalCommand.NormalType = RCNormal.NormalStyle.NormalWrite;
                    byteTmp[2] = 0;//正常写数据反馈信息，写值才反馈
                }
                else
                    return false;

                //计算差错控制部分
                byteResult = MyPublic.CRC16_C(byteTmp);
                if (byteResult == null)
                    return false;

                //合并获得返回命令
                if (iType == 4)
                {
                    Array.Copy(byteTmp, 0, byteReturn, 0, 5);
                    Array.Copy(byteResult, 0, byteReturn, 5, 2);
                }
                else
                {
                    Array.Copy(byteTmp, 0, byteReturn, 0, 3);
                    Array.Copy(byteResult, 0, byteReturn, 3, 2);
                }

                if ((iType == 4) || (iType == 5))
                    GetReturnCommandContent(0, ref MyRCComData, byteReturn);
                else
                    GetReturnCommandContent(1, ref MyRCComData, byteReturn);

                // The reply is only queued here; SendCommand writes it to the port.
                MyCommandBuffer.Add(byteReturn, byteReturn.Length);
                return true;
            }
            finally
            {
                byteReturn = null;
                byteResult = null;
                byteTmp = null;
                GC.Collect();
            }

        }

        /// <summary>
        /// 发送指令
        /// </summary>
        /// <param name="buffCommand"></param>
        /// <returns></returns>
        private bool SendInfo(byte[] buffCommand)
        {
            string errStr;
            try
            {
                if (MySendCmdTimer == null)
                    MySendCmdTimer = new System.Timers.Timer();
                else if (MySendCmdTimer.Enabled)
                    return false;

                //启动定时器
                iSendClock = 0;
                iSendTimeOut = 5;
                blSendResult = true;

                MySendCmdTimer.Elapsed += new ElapsedEventHandler(MySendCmdTimer_Elapsed);
                MySendCmdTimer.Interval = 100;
                MySendCmdTimer.Enabled = true;
                MySendCmdTimer.Start();

                if (MyCommandBuffer == null)
                    return false;

                MyCommandBuffer.Add(buffCommand, buffCommand.Length);

                MySendCmdTimer.Enabled = false;
                MySendCmdTimer.Stop();
                if (!blSendResult)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                errStr = ex.Message;
                MyLog.writeLog("SendInfo", ex.Message, out errStr);
                return false;
            }
        }

        private void MySendCmdTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (iSendClock >= iSendTimeOut)
            {
                blSendResult = false;
                MySendCmdTimer.Enabled = false;
                MySendCmdTimer.Stop();
                iSendClock = 0;
            }
            else
            {
                iSendClock++;
            }
        }
        #endregion

        #region 端口接收数据事件
        /// <summary>
        /// 接收数据的过程就是缓冲池不停的获得数据的过程，直到被取走。
        /// 具体过程是将接收的数据按照规定的数目放在内存中，然后在规定的时间内将
        /// 其取走
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyComSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte ch = 0;
            int iReadCount, iTmp;
            string ex;
            try
            {
                // The ring is allocated again if DisposeAllBuffers ran while bytes were still
                // arriving.
                if (MyRecvAll == null)
                    MyRecvAll = new byte[iRecvAllSize];

                iReadCount = MyComSerialPort.BytesToRead;
                for (iTmp = 0; iTmp <= iReadCount - 1; iTmp++)
                {
                    ch = (byte)MyComSerialPort.ReadByte();
                    MyRecvAll[iWritePoint] = ch;
                    iWritePoint++;
                    if (iWritePoint == iRecvAllSize)
                        iWritePoint = 0;
                }
            }
            catch (Exception ex1)
            {
                ex = ex1.Message;
                MyLog.writeLog("ComSerialPort_DataReceived", ex1.Message, out ex);
            }
            finally
            {
                GC.Collect();
            }
        }
        #endregion

        #region 线程区
        /// <summary>
        /// Each flag is set before its thread starts so that the loop condition is already true.
        /// The threads are foreground threads, so they keep the process alive until StopAllThread
        /// is called.
        /// </summary>
        private void CreateAllThread()
        {
            try
            {
                blSendThread = true;
                MySendThread = new Thread(SendCommand);
                MySendThread.Start();

                blProThread = true;
                MyProDataThread = new Thread(ProcessRecvData);
                MyProDataThread.Start();
            }
            catch (Exception ex)
            {
                string strEx = ex.Message;
                MyLog.writeLog("CreateAllThread", ex.Message, out  strEx);
            }
        }

        /// <summary>
        /// Flags are cleared before Join; the loops wake within about 1 ms (send) and 50 ms (scan),
        /// so Join returns soon after.
        /// </summary>
        private void StopAllThread()
        {
            blSendThread = false;
            blProThread = false;
            MySendThread.Join();
            MyProDataThread.Join();
        }

        /// <summary>
        /// 发送指令线程，如果缓冲池里有指令，则发送命令
        /// </summary>
        private void SendCommand()
        {
            string errStr;
            RCCMDInfo MyCommand;
            try
            {
                while (blSendThread)
                {
                    if (blSendThread)
                    {
                        if (MyCommandBuffer != null)
                        {
                            MyCommand = MyCommandBuffer.Move();
                            if (MyCommand != null)
                            {
                                MyComSerialPort.Write(MyCommand.Data, 0, MyCommand.DataSize);
                            }
                        }
                        Thread.Sleep(1);
                    }
                    else
                        Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                errStr = ex.Message;
                MyLog.writeLog("SendCommand", ex.Message, out errStr);
            }
        }

        /// <summary>
        /// 生成合法数据线程
        /// 处理临界区：iWritePoint、iProcessPoint
        /// </summary>
        private void ProcessRecvData()
        {
            try
            {
                TimeSpan tsWaitReceiveData = new TimeSpan(0,0,0,0,50);
                while (blProThread)
                {
                    if (!ComparePoint())//缓冲区数据校验,失败等待
                    {
                        Thread.Sleep(tsWaitReceiveData);
                        continue;
                    }

                    //缓冲区里写入和读取的位置平移，否则读取合法数据一直失败
                    if (CheckLegalCommand())
                    {
                        iProcessPoint = iProcessPoint + 8; //添加一个合法数据
                        if (iProcessPoint >= iRecvAllSize)
                            iProcessPoint = Math.Abs(iRecvAllSize - iProcessPoint);
                    }
                    else
                    {
                        iProcessPoint = iProcessPoint + 1;//平移一个位置
                        if (iProcessPoint >= iRecvAllSize)
                            iProcessPoint = 0;
                    }

                    Thread.Sleep(MySysSpan);
                }
            }
            catch (Exception ex)
            {
                string strEx = ex.Message;
                MyLog.writeLog("ProcessRecvData", ex.Message, out  strEx);
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// True when at least 8 bytes are unscanned. For example, write 3 and process 1020 gives
        /// 1024 - 1020 + 3 = 7, which is false; equal indices are always false.
        /// </summary>
        private bool ComparePoint()
        {
            if (iWritePoint > iProcessPoint && iWritePoint - iProcessPoint >= 8)
            {
                return true;
            }
            else if (iWritePoint < iProcessPoint && iRecvAllSize - iProcessPoint + iWritePoint >= 8)
            {
                return true;
            }
            return false;
        }
        #region ModbusProTool
        /// <summary>
        /// 缓冲区接收到的原始数据进行合法性检查，合法数据移出缓冲区，放入到缓冲区队列中
        /// </summary>
        /// <returns></returns>
        private bool CheckLegalCommand()
        {
            byte[] byt10Tmp,byteCK,byteChange,byteC8Tmp;
            string errStr;
            try
            {
                byt10Tmp = new byte[6];
                byteCK = new byte[2];
                byteChange = new byte[2];

                if (MyRecvAll == null)
                    return false;

                if (iRecvAllSize - iProcessPoint >= 8)//写入数据没有越过边界，则直接保存
                {
                    Array.Copy(MyRecvAll, iProcessPoint, byt10Tmp, 0, 6);
                    Array.Copy(MyRecvAll, iProcessPoint + 6, byteChange, 0, 2);
                }
                else//写入数据越过边界，则重新获得数据
                {
                    // With 7 bytes left, the CRC straddles the end (1023 and 0); with 6 left, it
                    // sits at 0 and 1.
                    if (iRecvAllSize - iProcessPoint >= 6)
                    {
                        Array.Copy(MyRecvAll, iProcessPoint, byt10Tmp, 0, 6);
                    }
                    else
                    {
                        Array.Copy(MyRecvAll, iProcessPoint, byt10Tmp, 0, iRecvAllSize - iProcessPoint);
                        Array.Copy(MyRecvAll, 0, byt10Tmp, iRecvAllSize - iProcessPoint, 6-(iRecvAllSize - iProcessPoint));
                    }
                    if (iRecvAllSize - iProcessPoint == 7)
                    {
                        Array.Copy(MyRecvAll, iRecvAllSize - 1, byteChange, 0, 1);
                        Array.Copy(MyRecvAll, 0, byteChange, 1, 1);
                    }
                    else
                    {
                        // With fewer than 6 bytes left, the CRC starts at 6 minus that count; at
                        // 1020, 4 bytes remain, so the frame bytes are 1020 to 1023 then 0 and 1,
                        // and the CRC is at 2 and 3.
                        Array.Copy(MyRecvAll, 6-(iRecvAllSize - iProcessPoint), byteChange, 0, 2);
                    }
                }
                byteCK = MyPublic.CRC16_C(byt10Tmp);//计算出前6位差错控制部分
                //获得的接收数据中的差错控制部分进行比较，若两者相同，则向缓冲池里添加新的数据
                if (byteCK != null && byteChange != null && byteCK[0] == byteChange[0] && byteCK[1] == byteChange[1])
                {
                    byteC8Tmp = new byte[8];
                    if (iRecvAllSize - iProcessPoint >= 8)
                        Array.Copy(MyRecvAll, iProcessPoint, byteC8Tmp, 0, 8);
                    else
                    {
                        Array.Copy(MyRecvAll, iProcessPoint, byteC8Tmp, 0, iRecvAllSize - iProcessPoint);
                        Array.Copy(MyRecvAll, 0, byteC8Tmp, iRecvAllSize - iProcessPoint,8 - (iRecvAllSize - iProcessPoint));
                    }

                    MyLegalDataBuf.Add(byteC8Tmp,byteC8Tmp.Length);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                errStr = ex.Message;
                MyLog.writeLog("CheckLegalCommand", ex.Message, out errStr);
                return false;
            }
        }
        #endregion

        #endregion

        #region 公用类
        /// <summary>
        /// Replaces both queues, which drops any frames or replies still waiting.
        /// </summary>
        private bool InitBuffers()
        {
            try
            {
                MyCommandBuffer = new RCCMDBuffer();
                MyLegalDataBuf = new RCDataBuffer();
                MyRecvAll = null;
                MyRecvAll = new byte[iRecvAllSize];
                return true;
            }
            catch (Exception Ex)
            {
                string errStr = Ex.Message;
                MyLog.writeLog("InitBuffers", Ex.Message, out errStr);
                DisposeAllBuffers();
                return false;
            }
        }

        /// <summary>
        /// After this, RecvCOMData returns null until InitCOM runs again.
        /// </summary>
        private void DisposeAllBuffers()
        {
            MyLegalDataBuf=null;
            MyRecvAll = null;
            MyCommandBuffer=null;
        }
        #endregion

    }
}
