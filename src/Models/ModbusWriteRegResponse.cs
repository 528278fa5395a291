using System;

namespace RalraRex.Models
{
    public class ModbusWriteRegResponse
    {
        public const byte FUNC_CODE = 0x06;
        private byte m_DevAddress;
        private UInt16 m_RegAddress;
        private UInt16 m_RegValue;
        private UInt16 m_RxCRC;

        public Byte DevAddress { get { return m_DevAddress; } set { m_DevAddress = value; } }
        public UInt16 RegAddress { get { return m_RegAddress; } set { m_RegAddress = value; } }
        public UInt16 RegValue { get { return m_RegValue; } set { m_RegValue = value; } }
        public UInt16 RxCRC { get { return m_RxCRC; } set { m_RxCRC = value; } }

        /// <summary>
        /// Layout by index: 0 ID, 2 device address, 3 function code, 4-5 register, 6-7 value, then
        /// CRC MSB first, then the checksum byte. For an 11-byte frame, the CRC covers bytes 2-7
        /// and sits at bytes 8-9.
        /// </summary>
        public bool ParseBLEFrame(byte[] bytesBLEFrame)
        {
            bool parseStatus = false;
            // Byte 3 is read only after the frame check passes.
            if (EnMsgIDs_Resps.isFrameValid(EnMsgIDs_Resps.MsgID_WriteSingleModbusReg, bytesBLEFrame)
                && bytesBLEFrame[3] == FUNC_CODE)
            {
                UInt16 rxCRC = BinUtils.ByteArray_To_UINT16(bytesBLEFrame, bytesBLEFrame.Length - 3, EnSerialByteOrder.MSB_FIRST);
                byte[] bytesForCRCCalculation = new byte[bytesBLEFrame.Length - 5];
                Array.Copy(bytesBLEFrame, 2, bytesForCRCCalculation, 0, bytesBLEFrame.Length - 5);
                UInt16 calcCRC16 = CRC16_Modbus.Get_CRC16_UseLookup(bytesForCRCCalculation, -1);
                // Properties are set only on a CRC match; on failure they keep their previous
                // values.
                if (calcCRC16 == rxCRC)
                {
                    DevAddress = bytesBLEFrame[2];
                    RegAddress = BinUtils.ByteArray_To_UINT16(bytesBLEFrame, 4, EnSerialByteOrder.MSB_FIRST);
                    RegValue = BinUtils.ByteArray_To_UINT16(bytesBLEFrame, 6, EnSerialByteOrder.MSB_FIRST);
                    RxCRC = rxCRC;
                    parseStatus = true;
                }
            }
            return parseStatus;
        }
    }
}
