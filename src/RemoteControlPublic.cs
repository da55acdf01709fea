using System;
using System.Text;
using System.Runtime.InteropServices;

namespace RemoteControl
{
    public class RCPublic
    {
        byte _fillChar = 0x00;

        /// <summary>
        /// 把字节数组转化成结构体
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="strcutType"></param>
        /// <returns></returns>
        public object BytesToStruct(byte[] bytes, Type strcutType)
        {
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {

                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);

            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 把结构体转换为字节数组
        /// </summary>
        /// <param name="structObj"></param>
        /// <returns></returns>
        public byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {

                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;

            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Encodes with Encoding.Default, then cuts or pads to len with _fillChar; for example "AB"
        /// with len 4 gives 41 42 00 00. A null string is treated as empty.
        /// </summary>
        public byte[] StringToBytes(string str, int len)
        {
            byte[] bytes = new byte[len];
            if (string.IsNullOrEmpty(str))
            {
                str = string.Empty;
            }

            byte[] byStr = System.Text.Encoding.Default.GetBytes(str);
            for (int i = 0; i < len; i++)
            {
                bytes[i] = i < byStr.Length ? byStr[i] : _fillChar;
            }
            return bytes;
        }

        /// <summary>
        /// 把Intptr转换为byte[]
        /// </summary>
        /// <param name="dataBuf"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public byte[] ConvertToBytes(IntPtr dataBuf, int length)
        {
            byte[] dataByte = new byte[length];
            Marshal.Copy(dataBuf, dataByte, 0, length);
            return dataByte;
        }

        /// <summary>
        /// 返回byte数组的异或值
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public byte ByteXOR(byte[] bytes)
        {
            // Null or empty input returns 255; {0x0F,0x03} gives 0x0C.
            if (bytes == null || bytes.Length == 0)
                return Convert.ToByte("255");
            byte b = 0;
            for (int k = 0; k < bytes.Length; k++)
            {
                b ^= bytes[k];
            }
            return b;
        }

        /// <summary>
        /// 更新位
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public byte set_bit(byte data, int index, bool flag)
        {
            if (index > 8 || index < 1) throw new ArgumentOutOfRangeException();
            int index_bit = (index) < 2 ? (index) : (2 << (index - 2));
            return flag ? (byte)(data | index_bit) : (byte)(data & ~index_bit);
        }

        /// <summary>
        /// 获得位
        /// </summary>
        /// <param name="input"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetbitValue(byte input, int index)
        {
            int value = index > 0 ? (input >> (index - 1)) : input;
            return value = value & 0x01;
        }

        /// <summary>
        /// CRC16校验
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] CRC16_C(byte[] data)
        {
            byte crcl = 0xff;
            byte crch = 0xff;
            byte xorValue1 = 0x01;
            byte xorValue2 = 0xA0;
            byte Temp_crcl, Temp_crch;
            foreach (var bdata in data)
            {
                crcl ^= bdata;
                for (int i = 0; i <= 7; i++)
                {
                    Temp_crcl = crcl;
                    Temp_crch = crch;
                    // Shifts the 16-bit value right one bit, carrying bit 0 of the high byte into
                    // bit 7 of the low byte.
                    crch = (byte)(crch >> 1);
                    crcl = (byte)(crcl >> 1);

                    if ((Temp_crch & 0x01) == 0x01)
                        crcl = (byte)(crcl | 0x80);

                    if ((Temp_crcl & 0x01) == 0x01)
                    {
                        crch = (byte)(crch ^ xorValue2);
                        crcl = (byte)(crcl ^ xorValue1);
                    }
                }
            }

            byte[] byt = new byte[2];
            byt[0] = crcl;
            byt[1] = crch;
            return byt;
        }

        /// <summary>
        /// 把有符号十进制短整数转换为2字节字节数组，并且高低位交换
        /// </summary>
        /// <param name="sChange"></param>
        /// <returns></returns>
        public byte[] ChangeShort16(short sChange)
        {
            try
            {
                byte[] byteDate = BitConverter.GetBytes(sChange);
                // On a little-endian host this yields high byte first: 300 gives 0x01 0x2C.
                Array.Reverse(byteDate);
                return byteDate;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 无符号短整数转换为2字节字节数组，并且高低位交换
        /// </summary>
        /// <param name="sChange"></param>
        /// <returns></returns>
        public byte[] ChangeShort16(ushort sChange)
        {
            try
            {
                byte[] byteDate = BitConverter.GetBytes(sChange);
                Array.Reverse(byteDate);
                return byteDate;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 把有符号十进制整数转换为4字节字节数组，并且高低位交换
        /// </summary>
        /// <param name="sChange"></param>
        /// <returns></returns>
        public byte[] ChangeShort32(int sChange)
        {
            try
            {
                byte[] byteDate = BitConverter.GetBytes(sChange);
                Array.Reverse(byteDate);
                return byteDate;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 将2字节字节数组转换为有符号短整数，倒序
        /// </summary>
        /// <param name="byteTmp"></param>
        /// <returns></returns>
        public Int32 ChangeByteToInt16(byte[] byteTmp)
        {
            try
            {
                // Reverses the caller's array in place; {0xFF,0xFE} gives -2.
                Array.Reverse(byteTmp);
                return BitConverter.ToInt16(byteTmp, 0);
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 将2字节字节数组转换为无符号整数，倒序
        /// </summary>
        /// <param name="byteTmp"></param>
        /// <returns></returns>
        public Int32 ChangeByteToUInt16(byte[] byteTmp)
        {
            try
            {
                // Reverses the caller's array in place: {0x00,0x22} gives 34 and leaves
                // {0x22,0x00} behind.
                Array.Reverse(byteTmp);
                return BitConverter.ToUInt16(byteTmp, 0);
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// 将4字节字节数组转换为有符号整数，倒序
        /// </summary>
        /// <param name="byteTmp"></param>
        /// <returns></returns>
        public Int32 ChangeByteToInt32(byte[] byteTmp)
        {
            try
            {
                Array.Reverse(byteTmp);
                return BitConverter.ToInt32(byteTmp, 0);
            }
            finally
            {
                GC.Collect();
            }
        }

        public int toInt(byte[] bRefArr)
        {
            int iOutcome = 0;
            if (bRefArr.Length >= 2)
                iOutcome = Convert.ToInt16(bRefArr[0]) + Convert.ToInt16(bRefArr[1]);
            return iOutcome;
        }

        public byte[] Change10To16(byte[] byteSource)
        {
            byte[] byteTmp = new byte[byteSource.Length];
            for (int i = 0; i < byteSource.Length; i++)
                byteTmp[i] = Convert.ToByte(byteSource[i].ToString("x"));
            return byteTmp;
        }
    }
}
