/*
 * Keeps up to 100 assembled data frames of at most 40 bytes in a ring of preallocated RCDataInfo
 * slots, and counts how many are waiting. Add copies a frame into the slot at WriteIndex, marks it
 * Used and raises MyItemCount. Move copies the slot at ProcIndex into a fresh record, returns the
 * slot to Idle and lowers the count. A full ring shows up as the write slot still being Used, and
 * the frame is then dropped. The byte-array Add logs copy failures to a file through RCWriteLog
 * rather than throwing.
 */
using System;

namespace RemoteControl
{
    public class RCDataBuffer
    {
        private const int MAX_PROCESS_DATA_NUM = 100; //最多缓冲区结点数目
        private RCDataInfo[] MyDataBuf; //数据缓冲区，数组
        private RCWriteLog MyLog = new RCWriteLog(); //自定义LOG类变量

        private int WriteIndex = 0;  //数据接收时的索引计数
        private int ProcIndex = 0; //数据取走时的索引计数器
        /// <summary>
        /// Changed only by Add and Move; Init leaves it as it is.
        /// </summary>
        private int MyItemCount = 0; //已存数据的结点数
        //类构造函数
        public RCDataBuffer()
        {
            WriteIndex = 0;
            ProcIndex = 0;

            //实例化数据缓冲存储空间及其每一个点
            MyDataBuf = new RCDataInfo[MAX_PROCESS_DATA_NUM];
            for (int i = 0; i < MAX_PROCESS_DATA_NUM; i++)
            {
                MyDataBuf[i] = new RCDataInfo();
            }
            // Sets every slot to Idle with size 0, which Add requires before it will write into a
            // slot.
            Init(); //调用初始化每个点数据
        }

        //类析构函数
        ~RCDataBuffer()
        {
            //显式地将类中缓冲区数据空间即其每一个点设置为空
            MyDataBuf = null;
        }


        //缓冲池初始化
        public void Init()
        {
            //循环初始化缓冲区的每一个点中存储的数据为初始值
            for (int i = 0; i < MAX_PROCESS_DATA_NUM; i++)
            {
                // Resets the content, size and state of every slot; WriteIndex, ProcIndex and
                // MyItemCount are not touched.
                Array.Clear(MyDataBuf[i].Data, 0, MyDataBuf[i].Data.Length);
                MyDataBuf[i].DataSize = 0;
                MyDataBuf[i].WorkPoint = RCDataInfo.DataState.Idle;
            }
        }

        /// <summary>
        /// 方式1：把汇编成功后的数据保存到缓冲池中
        /// </summary>
        /// <param name="Data">汇编成功的数据</param>
        /// <param name="DataSize">数据长度</param>
        public void Add(byte[] Data, int DataSize)
        {
            try
            {
                // Skips the frame without notice when the write slot is not Idle, which happens
                // once all 100 slots are waiting to be moved.
                if (MyDataBuf[WriteIndex].WorkPoint == RCDataInfo.DataState.Idle)
                {
                    MyDataBuf[WriteIndex].WorkPoint = RCDataInfo.DataState.Proc;
                    // A null Data, or a DataSize that is negative, over 40 or over Data.Length,
                    // throws here and lands in the catch below.
                    Array.Copy(Data, MyDataBuf[WriteIndex].Data, DataSize);
                    MyDataBuf[WriteIndex].DataSize = DataSize;
                    MyDataBuf[WriteIndex].CreateTime = System.DateTime.Now;
                    MyDataBuf[WriteIndex].WorkPoint = RCDataInfo.DataState.Used;

                    WriteIndex++;
                    if (WriteIndex == MAX_PROCESS_DATA_NUM)
                        WriteIndex = 0;
                    MyItemCount++;
                }
            }
            catch (Exception e)
            {
                // Returns the half-written slot from Proc to Idle so the next Add can use it;
                // WriteIndex and MyItemCount were not advanced, because the throw came before
                // them.
                MyDataBuf[WriteIndex].WorkPoint = RCDataInfo.DataState.Idle;
                string msg = e.Message;                
                // The status that comes back in msg is not read here.
                MyLog.writeLog("Add", e.Message, out msg);
            }

        }

        /// <summary>
        /// 方式2：把通过相应函数获得的数据保存到缓冲池中
        /// </summary>
        /// <param name="NewData">存储数据的数据结构类型</param>
        public void Add(RCDataInfo NewData)
        {
            // Same steps as the byte overload but without the catch, so exceptions from Array.Copy
            // reach the caller; the record's own CreateTime is kept.
            if (MyDataBuf[WriteIndex].WorkPoint == RCDataInfo.DataState.Idle)
            {
                MyDataBuf[WriteIndex].WorkPoint = RCDataInfo.DataState.Proc;
                Array.Copy(NewData.Data, MyDataBuf[WriteIndex].Data, NewData.DataSize);
                MyDataBuf[WriteIndex].DataSize = NewData.DataSize;
                MyDataBuf[WriteIndex].CreateTime = NewData.CreateTime;
                MyDataBuf[WriteIndex].WorkPoint = RCDataInfo.DataState.Used;

                WriteIndex++;
                if (WriteIndex == MAX_PROCESS_DATA_NUM)
                    WriteIndex = 0;
                // Dispose has an empty body and does not alter NewData.
                NewData.Dispose();
                MyItemCount++;
            }
        }

        /// <summary>
        /// 自动取走缓冲池中的数据
        /// </summary>
        /// <returns></returns>
        public RCDataInfo Move()
        {
            RCDataInfo tmpBuf = null;
            // Returns null when the read slot is not Used, meaning no frame is waiting.
            if (MyDataBuf[ProcIndex].WorkPoint == RCDataInfo.DataState.Used)
            {
                tmpBuf = new RCDataInfo();
                Array.Copy(MyDataBuf[ProcIndex].Data, tmpBuf.Data, MyDataBuf[ProcIndex].DataSize);
                tmpBuf.DataSize = MyDataBuf[ProcIndex].DataSize;
                // The copy keeps state Used; only the ring slot is set back to Idle.
                tmpBuf.WorkPoint = MyDataBuf[ProcIndex].WorkPoint;
                tmpBuf.CreateTime = MyDataBuf[ProcIndex].CreateTime;
                Array.Clear(MyDataBuf[ProcIndex].Data, 0, MyDataBuf[ProcIndex].DataSize);
                // Sets the timestamp to a fixed sentinel value so a freed slot carries no old
                // time.
                MyDataBuf[ProcIndex].CreateTime = Convert.ToDateTime("1900-01-01 00:00:00");
                MyDataBuf[ProcIndex].DataSize = 0;
                MyDataBuf[ProcIndex].WorkPoint = RCDataInfo.DataState.Idle;

                ProcIndex++;
                if (ProcIndex == MAX_PROCESS_DATA_NUM)
                    ProcIndex = 0;
                // For example, with 3 frames stored, one Move leaves ItemCount at 2 and ProcIndex
                // one slot further on, wrapping from 99 to 0.
                MyItemCount--;
            }

            return tmpBuf;
        }

        /// <summary>
        /// 每个结点数据的最大长度，共40字节
        /// </summary>
        public int MaxDataBuffSize
        {
            // 40 bytes per slot, the upper bound for DataSize in Add.
            get { return RCDataInfo.MAX_DATA_BUFFER_SIZE; }
        }

        /// <summary>
        /// 数据缓冲区已存储有效数据的结点记数
        /// </summary>
        public int ItemCount
        {
            get { return MyItemCount; }
        }
    }
}
