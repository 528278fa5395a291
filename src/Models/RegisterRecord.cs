using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace RalraRex.Models
{
    /// <summary>
    /// One register from the embedded register list, plus the raw bytes of its last successful
    /// read.
    /// </summary>
    public class RegisterRecord
    {
        private int m_SerNo;
        private string m_Name;
        private UInt16 m_RegAddress;
        private string m_DataType;
        private byte[] m_RegValueBytes;
        public int SerNo { get { return m_SerNo; } set { m_SerNo = value; } }
        public string Name { get { return m_Name; } set { m_Name = value; } }
        public UInt16 RegAddress { get { return m_RegAddress; } set { m_RegAddress = value; } }
        public string DataType { get { return m_DataType; } set { m_DataType = value; } }
        public byte[] ValueLastRead
        {
            get { return m_RegValueBytes; }
            private set { m_RegValueBytes = value; }
        }

        public RegisterRecord(int index, string strLine)
        {
            ParseLine(index, strLine);
        }
        /// <summary>
        /// Line format is address;name;type. Only the decimal address is trimmed, so the type must
        /// match an SMDataType constant exactly. Fewer than three fields throws
        /// IndexOutOfRangeException. SerNo is index + 1.
        /// </summary>
        public void ParseLine(int index, string strLine)
        {
            string[] words = strLine.Split(new char[] { ';' });
            SerNo = index + 1;
            RegAddress = UInt16.Parse(words[0].Trim());
            Name = words[1];
            DataType = words[2];
        }

        /// <summary>
        /// Unknown types get the same count as the 16-bit types.
        /// </summary>
        public int GetRegisterCountToRead()
        {
            int cnt = 0;
            switch (DataType)
            {
                case SMDataType.UNSIGNED_16:
                case SMDataType.SIGNED_16:
                    cnt = SMDataType.REG_CNT_INT16;
                    break;
                case SMDataType.UNSIGNED_32:
                case SMDataType.SIGNED_32:
                    cnt = SMDataType.REG_CNT_INT32;
                    break;
                case SMDataType.STRING:
                    cnt = SMDataType.REG_CNT_STRING;
                    break;
                default:
                    cnt = SMDataType.REG_CNT_INT16;
                    break;
            }
            return cnt;
        }

        /// <summary>
        /// Hex output of signed types is two's complement, so -1 prints as FFFF. STRING values are
        /// pair-swapped back, cut at the first NUL and trimmed, and give an empty string when hex
        /// is requested.
        /// </summary>
        public string GetValueByString(bool bHexRequired)
        {
            string op_String = "";

            switch (DataType)
            {
                case SMDataType.UNSIGNED_16:
                    UInt16 unsigned_16 = BinUtils.ByteArray_To_UINT16(ValueLastRead, 0, EnSerialByteOrder.MSB_FIRST);
                    op_String = unsigned_16.ToString((bHexRequired == true) ? "X4" : "");
                    break;
                case SMDataType.SIGNED_16:
                    Int16 signed_16 = BinUtils.ByteArray_To_INT16(ValueLastRead, 0, EnSerialByteOrder.MSB_FIRST);
                    op_String = signed_16.ToString((bHexRequired == true) ? "X4" : "");
                    break;
                case SMDataType.UNSIGNED_32:
                    UInt32 unsigned_32 = BinUtils.ByteArray_To_UINT32(ValueLastRead, 0, EnSerialByteOrder.MSB_FIRST);
                    op_String = unsigned_32.ToString((bHexRequired == true) ? "X8" : "");
                    break;
                case SMDataType.SIGNED_32:
                    Int32 signed_32 = BinUtils.ByteArray_To_INT32(ValueLastRead, 0, EnSerialByteOrder.MSB_FIRST);
                    op_String = signed_32.ToString((bHexRequired == true) ? "X8" : "");
                    break;
                case SMDataType.STRING:
                    byte[] flipped = RXPacketUtil.FlipByteArrayEvenOddIndexes(ValueLastRead);
                    op_String = BinUtils.String_From_Bytes(flipped, 0, flipped.Length);
                    op_String = op_String.Split(new char[] { '\x00' })[0];
                    op_String = op_String.Trim();
                    op_String = (bHexRequired == true) ? "" : op_String;
                    break;
                default:
                    op_String = "";
                    break;
            }
            return op_String;
        }

        /// <summary>
        /// Decodes the given buffer, not ValueLastRead. STRING and unknown types give NaN.
        /// </summary>
        public double GetValueByDouble(byte[] bytesRegs, bool bHexRequired)
        {
            double op_double = Double.NaN;

            switch (DataType)
            {
                case SMDataType.UNSIGNED_16:
                    {
                        UInt16 val_unsigned_16 = BinUtils.ByteArray_To_UINT16(bytesRegs, 0, EnSerialByteOrder.MSB_FIRST);
                        op_double = val_unsigned_16;
                        break;
                    }
                case SMDataType.SIGNED_16:
                    {
                        Int16 val_signed_16 = BinUtils.ByteArray_To_INT16(bytesRegs, 0, EnSerialByteOrder.MSB_FIRST);
                        op_double = val_signed_16;
                        break;
                    }
                case SMDataType.UNSIGNED_32:
                    {
                        UInt32 val_unsigned_32 = BinUtils.ByteArray_To_UINT32(bytesRegs, 0, EnSerialByteOrder.MSB_FIRST);
                        op_double = val_unsigned_32;
                        break;
                    }
                case SMDataType.SIGNED_32:
                    {
                        Int32 val_signed_32 = BinUtils.ByteArray_To_INT32(bytesRegs, 0, EnSerialByteOrder.MSB_FIRST);
                        op_double = val_signed_32;
                        break;
                    }
            }
            return op_double;
        }

        /// <summary>
        /// Returns big-endian bytes sized to the type, and two zero bytes for unknown types. Parse
        /// failures throw from the number parsers.
        /// </summary>
        public byte[] GetBytes(string strText, bool bIsHexFormat)
        {
            strText = strText.Trim();
            byte[] bytes = null;
            switch (m_DataType)
            {
                case SMDataType.UNSIGNED_16:
                    bytes = NumberUnsignedFromHexString(strText, 2, bIsHexFormat);
                    break;
                case SMDataType.SIGNED_16:
                    bytes = NumberSignedFromHexString(strText, 2, bIsHexFormat);
                    break;
                case SMDataType.UNSIGNED_32:
                    bytes = NumberUnsignedFromHexString(strText, 4, bIsHexFormat);
                    break;
                case SMDataType.SIGNED_32:
                    bytes = NumberSignedFromHexString(strText, 4, bIsHexFormat);
                    break;
                case SMDataType.STRING:
                    {
                        // Exactly 19 characters go into a 20-byte buffer whose spare bytes stay
                        // zero, so "ABC" becomes "ABC" plus 16 spaces. The pairs are then swapped
                        // into the order GetValueByString reverses. An encoding longer than 20
                        // bytes makes Array.Copy throw.
                        if (strText.Length > 19)
                            strText = strText.Substring(0, 19);
                        else
                            strText = strText.PadRight(19, ' ');

                        bytes = BinUtils.Bytes_From_String(strText);
                        byte[] bytes2 = new byte[20];
                        Array.Copy(bytes, bytes2, bytes.Length);
                        bytes = RXPacketUtil.FlipByteArrayEvenOddIndexes(bytes2);
                    }
                    break;
                default:
                    bytes = new byte[2];
                    break;
            }
            return bytes;
        }
        /// <summary>
        /// Hex input is left-padded with zeros, so "1F" becomes "001F", and HexNumber accepts no 0x
        /// prefix. Decimal input may carry a sign, but a negative or too large value throws
        /// OverflowException.
        /// </summary>
        private byte[] NumberUnsignedFromHexString(string str, int sizBytes, bool isHex)
        {
            byte[] bytesNew;
            if (sizBytes == 2)
            {
                if (isHex == true)
                {
                    str = (str.Length == 4) ? str : str.PadLeft(4, '0');
                    // assume str will be of hex format 
                    UInt16 u16 = UInt16.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    bytesNew = BinUtils.UINT16_To_ByteArray(u16, EnSerialByteOrder.MSB_FIRST);
                }
                else
                {
                    UInt16 u16 = UInt16.Parse(str, System.Globalization.NumberStyles.Integer);
                    bytesNew = BinUtils.UINT16_To_ByteArray(u16, EnSerialByteOrder.MSB_FIRST);
                }
            }
            else
            {
                if (isHex == true)
                {
                    str = (str.Length == 8) ? str : str.PadLeft(8, '0');
                    // assume str will be of hex format 
                    UInt32 u32 = UInt32.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    bytesNew = BinUtils.UINT32_To_ByteArray(u32, EnSerialByteOrder.MSB_FIRST);
                }
                else
                {
                    UInt32 u32 = UInt32.Parse(str, System.Globalization.NumberStyles.Integer);
                    bytesNew = BinUtils.UINT32_To_ByteArray(u32, EnSerialByteOrder.MSB_FIRST);
                }
            }
            return bytesNew;
        }
        /// <summary>
        /// Hex input is read as two's complement, so "FFFF" gives -1 for two bytes. Decimal input
        /// is range-checked against the signed type.
        /// </summary>
        private byte[] NumberSignedFromHexString(string str, int sizBytes, bool isHex)
        {
            byte[] bytesNew;
            if (sizBytes == 2)
            {
                if (isHex == true)
                {
                    str = (str.Length == 4) ? str : str.PadLeft(4, '0');
                    // assume str will be of hex format 
                    Int16 s16 = Int16.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    bytesNew = BinUtils.INT16_To_ByteArray(s16, EnSerialByteOrder.MSB_FIRST);
                }
                else
                {
                    Int16 s16 = Int16.Parse(str, System.Globalization.NumberStyles.Integer);
                    bytesNew = BinUtils.INT16_To_ByteArray(s16, EnSerialByteOrder.MSB_FIRST);
                }
            }
            else
            {
                if (isHex == true)
                {
                    str = (str.Length == 8) ? str : str.PadLeft(8, '0');
                    // assume str will be of hex format 
                    Int32 s32 = Int32.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    bytesNew = BinUtils.INT32_To_ByteArray(s32, EnSerialByteOrder.MSB_FIRST);
                }
                else
                {
                    Int32 s32 = Int32.Parse(str, System.Globalization.NumberStyles.Integer);
                    bytesNew = BinUtils.INT32_To_ByteArray(s32, EnSerialByteOrder.MSB_FIRST);
                }
            }
            return bytesNew;
        }

        /// <summary>
        /// Blank lines are skipped but still counted, so SerNo follows the file's line number and
        /// blank lines leave gaps.
        /// </summary>
        public static List<RegisterRecord> GetRecords()
        {
            List<RegisterRecord> list = new List<RegisterRecord>();
            string strContent = GetAssetFileContent("DalleNoRegisters_01a.dat");
            // Trimming after splitting on '\n' also strips the '\r' of CRLF line ends.
            string[] lines = strContent.Split(new char[] { '\n' });
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = lines[i].Trim();
                if (!String.IsNullOrEmpty(lines[i]))
                {
                    RegisterRecord r = new RegisterRecord(i, lines[i]);
                    list.Add(r);
                }
            }
            return list;
        }
        private static string GetAssetFileContent(string filename)
        {
            System.Reflection.Assembly assembly = typeof(RegisterRecord).GetTypeInfo().Assembly;
            // A missing resource gives a null stream, and the StreamReader constructor then throws
            // ArgumentNullException.
            Stream stream = assembly.GetManifestResourceStream("RalraRex.Assets." + filename);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            return text;
        }
        public byte[] PrepareCommandGetValue(byte modbusAdd)
        {
            return TXPacketUtil.GetBytes_ReadModBusRegisters(modbusAdd,
                RegAddress, (UInt16)GetRegisterCountToRead());
        }

        /// <summary>
        /// Register data starts at byte 5 of the response. ValueLastRead changes only on RESULT_OK,
        /// so a failure keeps the previous value. A response shorter than 5 + count*2 bytes throws.
        /// </summary>
        public async Task<SmResult> ReadValueFromDevice(SMDevice smdev, CancellationToken ct)
        {
            byte[] bytesCommand = PrepareCommandGetValue(smdev.ModbusAddress);
            (SmResult _res, byte[] bytesresp) = await smdev.CommComtext.WriteGetResponse(bytesCommand, ct);
            if (_res == SmResult.RESULT_OK)
            {
                ValueLastRead = new byte[GetRegisterCountToRead() * 2];
                Array.Copy(bytesresp, 5, ValueLastRead, 0, ValueLastRead.Length);
            }
            return _res;
        }

        public byte[] PrepareCommandWriteValue(byte modbusAdd, byte[] bytesNewVal)
        {
            return TXPacketUtil.GetBytes_WriteMultipleModbusRegisters(modbusAdd, RegAddress, bytesNewVal);
        }

        public async Task<SmResult> WriteValueToDevice(SMDevice smdev, string strValue, bool bIsHexFormatString, CancellationToken ct)
        {
            byte[] bytesVal = null;
            // An empty strValue passes null as the value bytes.
            if (!String.IsNullOrEmpty(strValue))
            {
                bytesVal = GetBytes(strValue, bIsHexFormatString);
                // Addresses 0 to 3 get one more pair swap, so a STRING there ends up in unswapped
                // order.
                if (RegAddress <= 3)
                {
                    bytesVal = RXPacketUtil.FlipByteArrayEvenOddIndexes(bytesVal);
                }
            }
            byte[] bytesCommand = PrepareCommandWriteValue(smdev.ModbusAddress, bytesVal);
            (SmResult _res, byte[] bytesResp) = await smdev.CommComtext.WriteGetResponse(bytesCommand, ct);
            return _res;
        }
    }
}
