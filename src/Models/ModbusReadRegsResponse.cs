using System;

namespace RalraRex.Models
{
    public class ModbusReadRegsResponse
    { //Reference: http://www.simplymodbus.ca/FC03.htm
        public const byte FUNC_CODE = 0x03;
        private byte m_DevAddress;
        private byte m_RegCount;
        private UInt16[] m_RegValues;
        private UInt16 m_RxCRC;
        public ModbusReadRegsResponse()
        {
            // RegCount is still 0 here, so RegValues starts empty.
            RegValues = new UInt16[RegCount * 2];
        }
        public Byte DevAddress { get { return m_DevAddress; } set { m_DevAddress = value; } }
        public Byte RegCount { get { return m_RegCount; } set { m_RegCount = value; } }
        public UInt16[] RegValues { get { return m_RegValues; } set { m_RegValues = value; } }
        public UInt16 RxCRC { get { return m_RxCRC; } set { m_RxCRC = value; } }

        public bool ParseBLEFrame(byte[] bytesBLEFrame)
        {
            bool parseStatus = false;
            if (EnMsgIDs_Resps.isFrameValid(EnMsgIDs_Resps.MsgID_ReadModbusRegs, bytesBLEFrame)
                && bytesBLEFrame[3] == FUNC_CODE)
            {
                // Layout read here: address at 2, function code at 3, byte count at 4, data from
                // 5, then a big-endian CRC at Length-3 covering bytes 2 to Length-4. For a 13-byte
                // frame that is bytes 2..9, with the CRC at 10..11.
                UInt16 rxCRC = BinUtils.ByteArray_To_UINT16(bytesBLEFrame, bytesBLEFrame.Length - 3, EnSerialByteOrder.MSB_FIRST);
                byte[] bytesForCRCCalculation = new byte[bytesBLEFrame.Length - 5];
                Array.Copy(bytesBLEFrame, 2, bytesForCRCCalculation, 0, bytesBLEFrame.Length - 5);
                UInt16 calcCRC16 = CRC16_Modbus.Get_CRC16_UseLookup(bytesForCRCCalculation, -1);
                if (calcCRC16 == rxCRC)
                {
                    DevAddress = bytesBLEFrame[2];
                    // Halving the byte count gives the register count. The array is twice that
                    // size and only the first RegCount entries are filled.
                    RegCount = (byte)(bytesBLEFrame[4] / 2);
                    RegValues = new UInt16[RegCount * 2];
                    for (int i = 0; i < RegCount; i++)
                        RegValues[i] = BinUtils.ByteArray_To_UINT16(bytesBLEFrame, 5 + i * 2, EnSerialByteOrder.MSB_FIRST);
                    m_RxCRC = rxCRC;
                    parseStatus = true;
                }
            }
            return parseStatus;
        }
    }
}
