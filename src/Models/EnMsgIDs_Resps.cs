using System;

namespace RalraRex.Models
{
    public class EnMsgIDs_Resps
    {
        public static readonly EnMsgIDs_Resps MsgID_ReadModbusRegs = new EnMsgIDs_Resps(200);
        public static readonly EnMsgIDs_Resps MsgID_WriteSingleModbusReg = new EnMsgIDs_Resps(201);
        public static readonly EnMsgIDs_Resps MsgID_WriteMulipleModbusRegs = new EnMsgIDs_Resps(202);
        public static readonly EnMsgIDs_Resps MsgID_GetModbusAddresses = new EnMsgIDs_Resps(203);

        private readonly int value;

        private EnMsgIDs_Resps(int value)
        {
            this.value = value;
        }

        public int getValue()
        {
            return value;
        }

        /// <summary>
        /// A frame is valid when byte 0 equals the response ID and the last byte matches
        /// TXPacketUtil.GetCheckSum. A null or empty frame, or a null en, throws inside the try and
        /// yields false rather than an exception.
        /// </summary>
        public static bool isFrameValid(EnMsgIDs_Resps en, byte[] framebytes)
        {
            bool bOut = false;

            try
            {
                if (framebytes != null && en.getValue() == framebytes[0]
                    && framebytes[framebytes.Length - 1] == TXPacketUtil.GetCheckSum(framebytes, 0, (framebytes.Length - 2)))
                {
                    bOut = true;
                }
            }
            catch (Exception)
            {
            }
            return bOut;
        }
        /// <summary>
        /// Same check as isFrameValid, but takes the raw command byte instead of a typed ID.
        /// </summary>
        public static bool IsFrameValid(byte cmdcode, byte[] framebytes)
        {
            bool bOut = false;

            try
            {
                if (framebytes != null && cmdcode == framebytes[0]
                    && framebytes[framebytes.Length - 1] == TXPacketUtil.GetCheckSum(framebytes, 0, (framebytes.Length - 2)))
                {
                    bOut = true;
                }
            }
            catch (Exception)
            {
            }
            return bOut;
        }

        /// <summary>
        /// Unknown codes return null; check before using the result.
        /// </summary>
        public static EnMsgIDs_Resps fromInteger(int x)
        {
            switch (x)
            {
                //Framing
                case 200:
                    return MsgID_ReadModbusRegs;
                case 201:
                    return MsgID_WriteSingleModbusReg;
                case 202:
                    return MsgID_WriteMulipleModbusRegs;
                case 203:
                    return MsgID_GetModbusAddresses;
                default:
                    return null;
            }

        }
        /// <summary>
        /// Unlike isFrameValid, a null en throws here. An unknown ID returns 0. extrabytes counts
        /// only for the read response, e.g. extrabytes 6 gives 14.
        /// </summary>
        public static int getMsgLenExcludingSYNCs(EnMsgIDs_Resps en, int extrabytes)
        {
            if (en.getValue() == EnMsgIDs_Resps.MsgID_ReadModbusRegs.getValue())
            {//REsponse for read modbus registers
                return (8 + extrabytes);
            }
            else if (en.getValue() == EnMsgIDs_Resps.MsgID_WriteSingleModbusReg.getValue())
            {//Response for write single modbus register
                return 11;
            }
            else if (en.getValue() == EnMsgIDs_Resps.MsgID_WriteMulipleModbusRegs.getValue())
            {//Response for write multiple modbus registers
                return 3;
            }
            else if (en.getValue() == EnMsgIDs_Resps.MsgID_GetModbusAddresses.getValue())
            {//Response for get modbus addresses
                return 129;
            }
            return 0;
        }

}
}
