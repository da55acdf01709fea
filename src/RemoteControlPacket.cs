namespace RemoteControl
{
    /// <summary>
    /// Settings read by InitCOM. HWAddress must be decimal text because it is compared with
    /// Convert.ToInt32, and iComNum is appended to "COM".
    /// </summary>
    public class RCCOMInfo
    {
        private string MyHWAddress;
        private int MyComNum;
        private int MyBaudRate;
        private int MyDataBits;
        private RCModbus.ComparityType MyComparity;
        private RCModbus.ComStopbitsType MyComStopbits;

        public string HWAddress { get { return MyHWAddress; } set { MyHWAddress = value; } }
        public int iComNum { get { return MyComNum; } set { MyComNum = value; } }
        public int BaudRate { get { return MyBaudRate; } set { MyBaudRate = value; } }
        public int DataBits { get { return MyDataBits; } set { MyDataBits = value; } }
        public RCModbus.ComparityType Comparity { get { return MyComparity; } set { MyComparity = value; } }
        public RCModbus.ComStopbitsType ComStopbits { get { return MyComStopbits; } set { MyComStopbits = value; } }

        public RCCOMInfo()
        {
        }
        
    }
}
