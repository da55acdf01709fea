/*
 * Two plain data holders that describe a Modbus-style exchange as text. RCNormal marks a request
 * as a read or a write. RCAbnormal names which part of a request is wrong, from the device address
 * to the CRC16 check. Each holds the device address, the request text and the expected reply text,
 * and RCCOMData carries one of each. No parsing or checking happens here; every property just
 * stores and returns what it is given, so all strings start out null.
 */
using System.IO.Ports;

namespace RemoteControl
{
    public class RCAbnormal
    {
        /// <summary>
        /// One value for each part of a request that can be wrong: device address, function code,
        /// register address, register value and CRC16 check.
        /// </summary>
        public enum AbnormalStyle
        {
            ErrAddress,
            ErrCode,
            ErrRegisterAdd,
            ErrRegisterValue,
            ErrCRC16
        }

        private string MyAddress; //指令中包含的地址
        private AbnormalStyle MyErrType; //异常类型
        private string MyCommandContent; //请求指令的内容
        private string MyReturnCommandContent; //正确的应答指令内容

        public string AddressNum
        {
            get { return MyAddress; }
            set { MyAddress = value; }
        }

        public AbnormalStyle AbnormalType
        {
            get { return MyErrType; }
            set { MyErrType = value; }
        }

        public string CommandContent
        {
            get { return MyCommandContent; }
            set { MyCommandContent = value; }
        }

        public string ReturnCommandContent
        {
            get { return MyReturnCommandContent; }
            set { MyReturnCommandContent = value; }
        }
    }

    public class RCNormal
    {
        public enum NormalStyle
        {
            NormalRead,
            NormalWrite
        }

        private string MyAddress; //指令中包含的设备地址
        private NormalStyle MyNormalType; //指令类型，读和写
        private string MyCommandContent; //请求指令的内容
        private string MyReturnCommandContent; //正确的应答指令内容

        public string AddressNum
        {
            get { return MyAddress; }
            set { MyAddress = value; }
        }

        public NormalStyle NormalType
        {
            get { return MyNormalType; }
            set { MyNormalType = value; }
        }

        public string CommandContent
        {
            get { return MyCommandContent; }
            set { MyCommandContent = value; }
        }

        public string ReturnCommandContent
        {
            get { return MyReturnCommandContent; }
            set { MyReturnCommandContent = value; }
        }
    }
}
