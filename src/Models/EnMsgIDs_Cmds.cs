namespace RalraRex.Models
{
    /// <summary>
    /// Typed enum with a private constructor, so these four instances are the only command IDs that
    /// exist.
    /// </summary>
    public class EnMsgIDs_Cmds
    {
        public static readonly EnMsgIDs_Cmds MsgID_ReadModbusRegs = new EnMsgIDs_Cmds(200);
        public static readonly EnMsgIDs_Cmds MsgID_WriteSingleModbusReg = new EnMsgIDs_Cmds(201);
        public static readonly EnMsgIDs_Cmds MsgID_WriteMultipleModbusRegs = new EnMsgIDs_Cmds(202);
        public static readonly EnMsgIDs_Cmds MsgID_GetModbusAddresses = new EnMsgIDs_Cmds(203);

        private readonly int value;

        private EnMsgIDs_Cmds(int value)
        {
            this.value = value;
        }

        public int getValue()
        {
            return value;
        }

        /// <summary>
        /// Unknown codes return null, so callers must check the result before passing it to
        /// getMsgLenExcludingSYNCs.
        /// </summary>
        public static EnMsgIDs_Cmds fromInteger(int x)
        {
            switch (x)
            {
                //Framing
                case 200:
                    return MsgID_ReadModbusRegs;
                case 201:
                    return MsgID_WriteSingleModbusReg;
                case 202:
                    return MsgID_WriteMultipleModbusRegs;
                case 203:
                    return MsgID_GetModbusAddresses;
                default:
                    return null;
            }

        }

        /// <summary>
        /// A null en throws here. An unknown ID gives 0. extrabytes is used only for the
        /// write-multiple command.
        /// </summary>
        public static int getMsgLenExcludingSYNCs(EnMsgIDs_Cmds en, int extrabytes)
        {
            if (en.getValue() == EnMsgIDs_Cmds.MsgID_ReadModbusRegs.getValue())
            {//Command for Read Modbus Registers
                return 10;//NStandard message size
            }
            else if (en.getValue() == EnMsgIDs_Cmds.MsgID_WriteSingleModbusReg.getValue())
            {//Command for write single modbus register
                return 10;//NStandard message size
            }
            else if (en.getValue() == EnMsgIDs_Cmds.MsgID_WriteMultipleModbusRegs.getValue())
            {//Command for write multiple modbus registers
                // Fixed part plus variable payload, e.g. extrabytes 4 gives 15.
                return (11 + extrabytes);
            }
            else if (en.getValue() == EnMsgIDs_Cmds.MsgID_GetModbusAddresses.getValue())
            {//Command for getting modbus addresses
                return 2;
            }
            return 0;
        }

    }

}
