using System;

namespace RalraRex.Models
{
    public class CRC16_Modbus
    {
        private static readonly UInt16[] CRCTable = BuildTable();

        /// <summary>
        /// Entry i is the register after shifting byte i through eight LSB-first steps with the
        /// reflected polynomial 0xA001, so one lookup per byte replaces the bit loop.
        /// </summary>
        private static UInt16[] BuildTable()
        {
            UInt16[] table = new UInt16[256];
            for (int i = 0; i < 256; i++)
            {
                UInt16 crc = (UInt16)i;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (UInt16)((crc >> 1) ^ 0xA001) : (UInt16)(crc >> 1);
                }
                table[i] = crc;
            }
            return table;
        }

        /// <summary>
        /// CRC-16/MODBUS of the first len bytes (the whole array when len is -1)
        /// </summary>
        public static UInt16 Get_CRC16_UseLookup(byte[] bytes, int len)
        {
            if (len == -1)
            {
                len = bytes.Length;
            }
            // Starts at 0xFFFF and is returned with no final XOR.
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc = (UInt16)((crc >> 8) ^ CRCTable[(crc ^ bytes[i]) & 0xFF]);
            }
            return crc;
        }
    }
}
