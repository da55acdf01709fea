/*
 * Holds up to 100 commands of at most 128 bytes each in a fixed ring of preallocated RCCMDInfo
 * slots. Add copies bytes into the slot at CmdWriteIndex and moves that index on. Move copies the
 * slot at CmdProcIndex into a new record and frees the slot. Each slot's WorkPoint is what the two
 * sides check: Idle means the slot is free for Add, and Used means it is ready for Move. Both
 * indexes wrap from 99 back to 0.
 */
using System;

namespace RemoteControl
{
    class RCCMDBuffer
    {
        private const int MAX_PROCESS_COMMAND_NUM = 100;
        private RCCMDInfo[] MyCmdBuf;
        private int CmdWriteIndex = 0; 
        private int CmdProcIndex = 0;

        /// <summary>
        /// Every slot gets its own 128-byte array here, so Add and Move copy into existing storage
        /// rather than allocating per command.
        /// </summary>
        public RCCMDBuffer()
        {
            CmdWriteIndex = 0;
            CmdProcIndex = 0;
            MyCmdBuf = new RCCMDInfo[MAX_PROCESS_COMMAND_NUM];
            for (int i = 0; i < MAX_PROCESS_COMMAND_NUM; i++)
            {
                MyCmdBuf[i] = new RCCMDInfo();
            }
        }

        
        public void Init()
        {
            for (int i = 0; i < MAX_PROCESS_COMMAND_NUM; i++)
            {
                // Sets every slot back to Idle whatever it held, so any commands still waiting are
                // discarded; the two indexes keep their positions.
                Array.Clear(MyCmdBuf[i].Data, 0, MyCmdBuf[i].Data.Length);
                MyCmdBuf[i].DataSize = 0;
                MyCmdBuf[i].WorkPoint = RCCMDInfo.CommandState.Idle;
            }
        }

        /// <summary>
        //Data：串口硬件发送而需要处理的数据
        //DataSize：数据长度
        // <summary>
        public void Add(byte[] Data, int DataSize)
        {
            // Writes only into a free slot. When the ring is full the slot at the write index is
            // still Used, and the data is dropped with nothing reported. A DataSize above 128 or
            // above Data.Length makes Array.Copy throw.
            if (MyCmdBuf[CmdWriteIndex].WorkPoint == RCCMDInfo.CommandState.Idle)
            {
                MyCmdBuf[CmdWriteIndex].WorkPoint = RCCMDInfo.CommandState.Proc;
                Array.Copy(Data, MyCmdBuf[CmdWriteIndex].Data, DataSize);
                MyCmdBuf[CmdWriteIndex].DataSize = DataSize;
                MyCmdBuf[CmdWriteIndex].CreateTime = System.DateTime.Now;
                // Move takes only Used slots, so the slot becomes readable only after its bytes,
                // size and time are stored.
                MyCmdBuf[CmdWriteIndex].WorkPoint = RCCMDInfo.CommandState.Used;

                // For example, after a write to slot 99 the index becomes 100 and wraps to 0.
                CmdWriteIndex++;
                if (CmdWriteIndex == MAX_PROCESS_COMMAND_NUM)
                    CmdWriteIndex = 0;
            }

        }

        /// <summary>
        //Data：串口硬件发送而需要处理的数据缓冲区结构体
        // <summary>
        public void Add(RCCMDInfo NewCmd)
        {
            if (MyCmdBuf[CmdWriteIndex].WorkPoint == RCCMDInfo.CommandState.Idle)
            {
                MyCmdBuf[CmdWriteIndex].WorkPoint = RCCMDInfo.CommandState.Proc;
                Array.Copy(NewCmd.Data, MyCmdBuf[CmdWriteIndex].Data, NewCmd.DataSize);
                MyCmdBuf[CmdWriteIndex].DataSize = NewCmd.DataSize;
                // Unlike the byte overload, this keeps the incoming record's own CreateTime
                // instead of the current time.
                MyCmdBuf[CmdWriteIndex].CreateTime = NewCmd.CreateTime;
                MyCmdBuf[CmdWriteIndex].WorkPoint = RCCMDInfo.CommandState.Used;

                CmdWriteIndex++;
                if (CmdWriteIndex == MAX_PROCESS_COMMAND_NUM)
                    CmdWriteIndex = 0;
                // Dispose has an empty body, so this call does not alter NewCmd.
                NewCmd.Dispose();
            }
        }

        
        public RCCMDInfo Move()
        {
            RCCMDInfo tmpBuf = null;
            // Returns null when the read slot is not Used, which is the case when nothing is
            // waiting.
            if (MyCmdBuf[CmdProcIndex].WorkPoint == RCCMDInfo.CommandState.Used)
            {
                tmpBuf = new RCCMDInfo();
                Array.Copy(MyCmdBuf[CmdProcIndex].Data, tmpBuf.Data, MyCmdBuf[CmdProcIndex].DataSize);
                tmpBuf.DataSize = MyCmdBuf[CmdProcIndex].DataSize;
                // The returned copy keeps WorkPoint Used, while the slot itself goes back to Idle
                // below.
                tmpBuf.WorkPoint = MyCmdBuf[CmdProcIndex].WorkPoint;
                tmpBuf.CreateTime = MyCmdBuf[CmdProcIndex].CreateTime;
                // Only the first DataSize bytes are zeroed, which are the bytes Add copied into
                // this slot.
                Array.Clear(MyCmdBuf[CmdProcIndex].Data, 0, MyCmdBuf[CmdProcIndex].DataSize);
                MyCmdBuf[CmdProcIndex].CreateTime = Convert.ToDateTime("1900-01-01 00:00:00");
                MyCmdBuf[CmdProcIndex].DataSize = 0;
                MyCmdBuf[CmdProcIndex].WorkPoint = RCCMDInfo.CommandState.Idle;

                CmdProcIndex++;
                if (CmdProcIndex == MAX_PROCESS_COMMAND_NUM)
                    CmdProcIndex = 0;
            }            
            return tmpBuf;
        }


        /// <summary>
        /// Capacity of one slot in bytes (128), the largest DataSize Add can copy.
        /// </summary>
        public int MaxCommandSize
        {
            get { return RCCMDInfo.MAX_COMMAND_BUFFER_SIZE; }
        }


    }
}
