using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using static RemoteControl.Tests.SocatPair;

namespace RemoteControl.Tests
{
    public class RCModbusTests
    {
        /// <summary>
        /// Every test uses these settings, so the device answers to address 7.
        /// </summary>
        private static RCCOMInfo Info(int iComNum)
        {
            RCCOMInfo comInfo = new RCCOMInfo();
            comInfo.iComNum = iComNum;
            comInfo.HWAddress = "7";
            comInfo.BaudRate = 9600;
            comInfo.DataBits = 8;
            comInfo.Comparity = RCModbus.ComparityType.N;
            comInfo.ComStopbits = RCModbus.ComStopbitsType.ONE;
            return comInfo;
        }

        /// <summary>
        /// Read requests are answered with ToxValueshort.
        /// </summary>
        private static RCModbus Open(int iComNum, short sValue)
        {
            RCModbus modbus = new RCModbus();
            modbus.ToxValueshort = sValue;
            Assert.True(modbus.InitCOM(Info(iComNum)));
            return modbus;
        }

        /// <summary>
        /// RecvCOMData returns null while nothing has been parsed, so keep polling for up to 5
        /// seconds.
        /// </summary>
        private static RCCOMData Poll(RCModbus modbus)
        {
            DateTime endTime = DateTime.Now.AddSeconds(5);
            RCCOMData data;
            while ((data = modbus.RecvCOMData()) == null && DateTime.Now < endTime)
                ;
            Assert.NotNull(data);
            return data;
        }

        /// <summary>
        /// This must match the text format of CommandContent: "0x", two lowercase hex digits and a
        /// space for each byte.
        /// </summary>
        private static string Hex(byte[] byteSource)
        {
            return string.Concat(byteSource.Select(b => "0x" + b.ToString("x2") + " "));
        }

        [Fact]
        public void ReadRequestIsAnsweredWithToxValueshort()
        {
            using (SocatPair pair = new SocatPair(40))
            {
                // -2 is 0xFFFE, so the reply carries 0xFF 0xFE, high byte first.
                RCModbus modbus = Open(40, -2);
                Assert.True(modbus.ComIsOpen);
                byte[] request = WithCrc(7, 3, 0, 1, 0, 1);
                pair.Write(request);

                RCCOMData data = Poll(modbus);
                byte[] reply = WithCrc(7, 3, 2, 0xFF, 0xFE);
                Assert.Equal(RCModbus.RecvDataType.Normal, data.RecvDataType);
                Assert.Equal(RCNormal.NormalStyle.NormalRead, data.NormalCommand.NormalType);
                Assert.Equal("7", data.NormalCommand.AddressNum);
                Assert.Equal(Hex(request), data.NormalCommand.CommandContent);
                Assert.Equal(Hex(reply), data.NormalCommand.ReturnCommandContent);
                Assert.Equal(reply, pair.Received(reply.Length));
                modbus.ReleaseCOM();
            }
        }

        [Fact]
        public void WriteRequestIsAnswered()
        {
            using (SocatPair pair = new SocatPair(41))
            {
                RCModbus modbus = Open(41, 0);
                // Writing 106 to register 1 is accepted, while 105 is rejected in the fault cases.
                // The reply is 5 bytes: address, function, 0 and the CRC.
                pair.Write(WithCrc(7, 6, 0, 1, 0, 106));

                RCCOMData data = Poll(modbus);
                Assert.Equal(RCModbus.RecvDataType.Normal, data.RecvDataType);
                Assert.Equal(RCNormal.NormalStyle.NormalWrite, data.NormalCommand.NormalType);
                Assert.Equal(WithCrc(7, 6, 0), pair.Received(5));
                modbus.ReleaseCOM();
            }
        }

        [Fact]
        public void FaultsGetExceptionRepliesAndAnotherAddressNone()
        {
            // A request to address 8 gets no reply at all. The others get function | 0x80 with
            // code 1 for function 4, code 2 for register 35, and code 3 for a count of 2 or a
            // written value of 105.
            var cases = new (byte[] request, RCAbnormal.AbnormalStyle type, byte[] reply)[]
            {
                (WithCrc(8, 3, 0, 1, 0, 1), RCAbnormal.AbnormalStyle.ErrAddress, new byte[0]),
                (WithCrc(7, 4, 0, 1, 0, 1), RCAbnormal.AbnormalStyle.ErrCode, WithCrc(7, 0x84, 1)),
                (WithCrc(7, 3, 0, 35, 0, 1), RCAbnormal.AbnormalStyle.ErrRegisterAdd, WithCrc(7, 0x83, 2)),
                (WithCrc(7, 3, 0, 1, 0, 2), RCAbnormal.AbnormalStyle.ErrRegisterValue, WithCrc(7, 0x83, 3)),
                (WithCrc(7, 6, 0, 1, 0, 105), RCAbnormal.AbnormalStyle.ErrRegisterValue, WithCrc(7, 0x86, 3)),
            };
            using (SocatPair pair = new SocatPair(42))
            {
                RCModbus modbus = Open(42, 0);
                List<byte> replies = new List<byte>();
                foreach (var fault in cases)
                {
                    pair.Write(fault.request);
                    RCCOMData data = Poll(modbus);
                    Assert.Equal(RCModbus.RecvDataType.Abnormal, data.RecvDataType);
                    Assert.Equal(fault.type, data.AbnormalCommand.AbnormalType);
                    Assert.Equal(fault.request[0].ToString(), data.AbnormalCommand.AddressNum);
                    Assert.Equal(Hex(fault.request), data.AbnormalCommand.CommandContent);
                    Assert.Equal(Hex(fault.reply), data.AbnormalCommand.ReturnCommandContent);
                    replies.AddRange(fault.reply);
                    // Received returns every byte since the pair was opened, so compare against
                    // the running total. The empty reply for address 8 adds nothing.
                    Assert.Equal(replies.ToArray(), pair.Received(replies.Count));
                }
                modbus.ReleaseCOM();
            }
        }

        [Fact]
        public void EachRequestIsFoundOnceAfterNoiseInPiecesAndAcrossTheRingEnd()
        {
            using (SocatPair pair = new SocatPair(43))
            {
                RCModbus modbus = Open(43, 0x1234);
                byte[] reply = WithCrc(7, 3, 2, 0x12, 0x34);
                byte[] request = WithCrc(7, 3, 0, 0, 0, 1);
                // These three noise bytes look like the start of a request. The real request then
                // arrives in two writes with a pause between them, so the parser must
                // resynchronise and join the pieces.
                pair.Write(0x07, 0x03, 0x00);
                pair.Write(request[..5]);
                Thread.Sleep(100);
                pair.Write(request[5..]);
                Assert.Equal(Hex(request), Poll(modbus).NormalCommand.CommandContent);
                Assert.Equal(reply, pair.Received(reply.Length));

                //总线上发给8号设备的126个请求之后，下一个请求跨过1024字节的环形缓冲区末尾
                for (int iBatch = 0; iBatch < 9; iBatch++)
                {
                    // Each request is 8 bytes long. 11 earlier bytes plus 126 × 8 = 1008 bytes
                    // gives 1019, so the next request occupies bytes 1019 to 1026. i % 35 keeps
                    // the register below 35.
                    byte[][] batch = Enumerable.Range(iBatch * 14, 14)
                        .Select(i => WithCrc(8, 3, 0, (byte)(i % 35), 0, 1)).ToArray();
                    pair.Write(batch.SelectMany(b => b).ToArray());
                    foreach (byte[] batchRequest in batch)
                        Assert.Equal(Hex(batchRequest), Poll(modbus).AbnormalCommand.CommandContent);
                }
                for (byte iRegister = 1; iRegister <= 2; iRegister++)
                {
                    request = WithCrc(7, 3, 0, iRegister, 0, 1);
                    pair.Write(request);
                    Assert.Equal(Hex(request), Poll(modbus).NormalCommand.CommandContent);
                    // Replies so far are the first one plus one for each register read, which is
                    // iRegister + 1 replies.
                    pair.Received(reply.Length * (iRegister + 1));
                }

                // After a quiet pause there must be no further message and exactly three replies,
                // so each request was reported only once.
                Thread.Sleep(300);
                Assert.Null(modbus.RecvCOMData());
                Assert.Equal(Enumerable.Repeat(reply, 3).SelectMany(b => b).ToArray(), pair.Received(0));
                modbus.ReleaseCOM();
            }
        }

        [Fact]
        public void ReleaseCOMClosesThePortAndInitCOMServesAgainOnce()
        {
            using (SocatPair pair = new SocatPair(44))
            {
                RCModbus modbus = Open(44, 5);
                Assert.True(modbus.ReleaseCOM());
                Assert.False(modbus.ComIsOpen);
                // After the reopen, the single request must be answered only once.
                Assert.True(modbus.InitCOM(Info(44)));
                pair.Write(WithCrc(7, 3, 0, 1, 0, 1));

                Assert.Equal(RCNormal.NormalStyle.NormalRead, Poll(modbus).NormalCommand.NormalType);
                byte[] reply = WithCrc(7, 3, 2, 0, 5);
                Assert.Equal(reply, pair.Received(reply.Length));
                Thread.Sleep(300);
                Assert.Null(modbus.RecvCOMData());
                Assert.Equal(reply, pair.Received(0));
                modbus.ReleaseCOM();
            }
        }

        [Fact]
        public void InitCOMWithoutAPortFails()
        {
            RCModbus modbus = new RCModbus();
            // No socat pair exists for COM49, so the port cannot open.
            Assert.False(modbus.InitCOM(Info(49)));
            Assert.False(modbus.ComIsOpen);
        }
    }
}
