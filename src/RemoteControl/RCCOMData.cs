/*
 * Bundles one received frame's classification with a normal and an abnormal command description.
 * Both are created in the constructor, so neither field is null afterwards; RecvDataType starts as
 * No.
 */
using System.IO.Ports;

namespace RemoteControl
{
    public class RCCOMData
    {
        private RCModbus.RecvDataType iType = RCModbus.RecvDataType.No;
        public RCModbus.RecvDataType RecvDataType
        {
            get { return iType; }
            set { iType = value; }
        }

        public RCNormal NormalCommand;
        public RCAbnormal AbnormalCommand;

        //类构造函数
        public RCCOMData()
        {
            NormalCommand = new RCNormal();
            AbnormalCommand = new RCAbnormal();
        }
        //类析构函数
        ~RCCOMData()
        {
            NormalCommand = null;
            AbnormalCommand = null;
        }

        public void Dispose()
        {
        }
    }

   
    
}
