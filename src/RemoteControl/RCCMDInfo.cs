/*
 * One command record: a fixed 128-byte payload, the count of valid bytes in it, a three-state slot
 * flag and a creation time. RCCMDBuffer uses it both as its ring slot and as the copy that Move
 * returns.
 */
using System;
using System.IO.Ports;

namespace RemoteControl
{
    class RCCMDInfo
    {
        public const int MAX_COMMAND_BUFFER_SIZE = 128; //一次命令数据的最多长度

        /// <summary>
        /// In Add, RCCMDBuffer moves a slot from Idle to Proc to Used, and Move sets it back to
        /// Idle.
        /// </summary>
        public enum CommandState //命令数据缓冲区的状态
        {
            Idle, //空闲，串口接收数据缓冲区与此有关
            Proc, //处理中
            Used //占用
        };

        private byte[] MyData; //缓冲区命令数据
        private int MyDataSize; //缓冲区数据长度
        private CommandState MyCmdState; //缓冲区状态
        private DateTime MyCreateTime; //命令被建立的时间

        //类构造函数
        public RCCMDInfo()
        {
            MyData = new byte[MAX_COMMAND_BUFFER_SIZE];
        }
        //类析构函数
        ~RCCMDInfo()
        {
            MyData = null;
        }

        //可读写，命令数据的存储访问属性
        public byte[] Data
        {
            get{ return MyData;} 
            set{ MyData = value;}
        }
        //可读写，命令数据的长度的存储访问属性
        public int DataSize
        {
            get { return MyDataSize; }
            set { MyDataSize = value; }
        }
        //可读写，命令数据的缓冲区状态的存储访问属性
        public CommandState WorkPoint
        {
            get { return MyCmdState; }
            set { MyCmdState = value; }
        }
        //可读写，命令数据的建立的时间的存储访问属性
        public DateTime CreateTime
        {
            get { return MyCreateTime; }
            set { MyCreateTime = value; }
        }

        /// <summary>
        /// Empty body, so calling it has no effect on the record.
        /// </summary>
        public void Dispose()
        {
        }
                
    }   

   
}
