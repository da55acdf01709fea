/*
 * One data frame record: a 40-byte payload, the number of valid bytes, a slot state and a creation
 * time. RCDataBuffer uses it both as its ring slot and as the copy that Move hands out.
 */
using System;
using System.IO.Ports;

namespace RemoteControl
{
    public class RCDataInfo
    {
        public const int MAX_DATA_BUFFER_SIZE = 40;

        /// <summary>
        /// RCDataBuffer steps a slot from Idle to Proc to Used while writing, and Move sets it back
        /// to Idle.
        /// </summary>
        public enum DataState //数据缓冲区的状态
        {
            Idle, //空闲，串口接收数据缓冲区与此有关
            Proc, //数据处理中
            Used  //占用
        };

        private byte[] MyData;
        private int MyDataSize;
        private DataState MyDataState;
        private DateTime MyCreateTime;
                
       //构造函数
        public RCDataInfo()
        {
            MyData = new byte[MAX_DATA_BUFFER_SIZE];
        }

        //析构函数
        ~RCDataInfo()
        {
            MyData = null;  
        }

        //实现缓冲区数据的存储类型实例化对象
        public byte[] Data
        {
            get { return MyData; }
            set { MyData = value; }
        }
        //实现缓冲区数据的长度的属性类型实例化对象
        public int DataSize
        {
            get { return MyDataSize; }
            set { MyDataSize = value; }
        }
        //实现缓冲区数据的状态的属性类型实例化对象
        public DataState WorkPoint
        {
            get { return MyDataState; }
            set { MyDataState = value; }
        }
        //实现缓冲区数据的创建时间实例化对象的属性
        public DateTime CreateTime
        {
            get { return MyCreateTime; }
            set { MyCreateTime = value; }
        }

        /// <summary>
        /// Empty body, so calling it leaves the record unchanged.
        /// </summary>
        public void Dispose()
        {
        }
        
    }

}
