/*
 * Builds outgoing byte frames for the device. Each request starts with a message ID byte and
 * carries a Modbus-style block of address, function code, big-endian register fields and a CRC16.
 * It ends with an additive checksum over the whole array. GetPacketWithEncapsulation then wraps a
 * frame between SOH and EOT with DLE escaping, before TxPacketAsync writes it to a BLE
 * characteristic.
 */
using System;
using System.Collections.Generic;
namespace RalraRex.Models
{
    using System.Linq;
    using Plugin.BLE.Abstractions.Contracts;
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.BLE;

    public class TXPacketUtil
    {
        private static readonly string TAG = "TXPacketUtil";

        /// <summary>
        /// Sum of all bytes modulo 256. Callers pass the whole frame while its last slot is still
        /// zero, so the slot being filled does not affect the sum. Example: {0x10, 0xF5, 0x20, 0}
        /// gives 0x125, kept as 0x25.
        /// </summary>
        public static byte GetCheckSum(byte[] bytes)
        {
            int iSum = 0;

            // do the math
            for (int i = 0; i < bytes.Length; i++)
            {
                iSum = iSum + bytes[i];
            }

            return (byte)(iSum & 0xff);
        }
        /// <summary>
        /// Same sum over an inclusive range, so the byte at endindex is added too.
        /// </summary>
        public static byte GetCheckSum(byte[] bytes, int startindex, int endindex)
        {
            int iSum = 0;

            // do the math
            for (int i = startindex; i <= endindex; i++)
            {
                iSum = iSum + bytes[i];
            }

            return (byte)(iSum & 0xff);
        }

        /// <summary>
        /// Any data byte equal to SOH, EOT or DLE is preceded by a DLE, so the receiver cannot
        /// mistake it for a frame boundary. Example: data {0x41, DLE} becomes SOH, 0x41, DLE, DLE,
        /// EOT. The output is two bytes longer than the input, plus one byte per escaped byte.
        /// </summary>
        public static byte[] GetPacketWithEncapsulation(byte[] bytes)
        {
            var sendbytes = new List<byte> {};

            // Header
            sendbytes.Add(FrameDetector.SOH);

            // Data        
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == FrameDetector.SOH || bytes[i] == FrameDetector.EOT || bytes[i] == FrameDetector.DLE)
                {
                    sendbytes.Add(FrameDetector.DLE);
                }
                sendbytes.Add(bytes[i]);
            }

            // Footer
            sendbytes.Add(FrameDetector.EOT);

            return sendbytes.ToArray();
        }

        /// <summary>
        /// Returns whatever the characteristic's WriteAsync reports, and ct can cancel the write.
        /// </summary>
        public static async Task<bool> TxPacketAsync(byte[] cmdbytes, ICharacteristic c,CancellationToken ct)
        {
            byte[] bytes = GetPacketWithEncapsulation(cmdbytes);
            return await c.WriteAsync(bytes,ct);
        }

        /// <summary>
        /// Layout: the ID byte, the 8-byte helper block from index 1, and the checksum in the last
        /// byte. The length from getMsgLenExcludingSYNCs must leave room for all ten bytes.
        /// </summary>
        public static byte[] GetBytes_ReadModBusRegisters(byte modbusAdd, ushort startReg, ushort count)
        {
            byte[] bytesCmd = new byte[EnMsgIDs_Cmds.getMsgLenExcludingSYNCs(EnMsgIDs_Cmds.MsgID_ReadModbusRegs,0)];
            bytesCmd[0] = (byte)EnMsgIDs_Cmds.MsgID_ReadModbusRegs.getValue();

            //build helper Data
            byte[] helperModbus = GetBytes_Helper_Modbus_RegReadWrite(modbusAdd, ModbusReadRegsResponse.FUNC_CODE, startReg, count);

            Array.Copy(helperModbus, 0, bytesCmd, 1,helperModbus.Length);
            bytesCmd[bytesCmd.Length - 1] = TXPacketUtil.GetCheckSum(bytesCmd);
            return bytesCmd;
        }

        public static byte[] GetBytes_WriteModbusRegister(byte modbusAdd, ushort regAddr, UInt16 regValue)
        {
            byte[] bytesCmd = new byte[EnMsgIDs_Cmds.getMsgLenExcludingSYNCs(EnMsgIDs_Cmds.MsgID_WriteSingleModbusReg,0)];
            bytesCmd[0] = (byte)EnMsgIDs_Cmds.MsgID_WriteSingleModbusReg.getValue();

            //build helper Data
            byte[] helperModbus = GetBytes_Helper_Modbus_RegReadWrite(modbusAdd, ModbusWriteRegResponse.FUNC_CODE, regAddr, regValue);

            Array.Copy(helperModbus, 0, bytesCmd, 1, helperModbus.Length);
            bytesCmd[bytesCmd.Length - 1] = TXPacketUtil.GetCheckSum(bytesCmd);
            return bytesCmd;
        }

        /// <summary>
        /// Uses the standard Modbus Write Multiple Registers function code 16, and the message
        /// length grows with byteValues.Length.
        /// </summary>
        public static byte[] GetBytes_WriteMultipleModbusRegisters(byte modbusAdd, ushort regStartAddr, byte[] byteValues)
        {
            byte[] bytesCmd = new byte[EnMsgIDs_Cmds.getMsgLenExcludingSYNCs(EnMsgIDs_Cmds.MsgID_WriteMultipleModbusRegs, byteValues.Length)];
            bytesCmd[0] = (byte)EnMsgIDs_Cmds.MsgID_WriteMultipleModbusRegs.getValue();

            //build helper Data
            byte[] helperModbus = GetBytes_Helper_Modbus_WriteMulti(modbusAdd, 16, regStartAddr, byteValues);

            Array.Copy(helperModbus, 0, bytesCmd, 1, helperModbus.Length);
            bytesCmd[bytesCmd.Length - 1] = TXPacketUtil.GetCheckSum(bytesCmd);
            return bytesCmd;
        }



        /// <summary>
        /// 8-byte block: address, function code, reg minus 1, the value or count big-endian, then
        /// the CRC of the first six bytes. Register numbers are therefore 1-based: register 10 goes
        /// out as 00 09.
        /// </summary>
        public static byte[] GetBytes_Helper_Modbus_RegReadWrite(byte modbusAdd, byte funcCode, ushort regAddr, UInt16 regValue)
        {
            byte[] byteModbusHelper = new byte[8];

            byteModbusHelper[0] = modbusAdd;
            byteModbusHelper[1] = funcCode;

            byte[] regAddr_Bytes = BinUtils.UINT16_To_ByteArray((ushort)(regAddr-1), EnSerialByteOrder.MSB_FIRST);
            Array.Copy(regAddr_Bytes, 0, byteModbusHelper, 2, regAddr_Bytes.Length);

            byte[] regValue_Bytes = BinUtils.UINT16_To_ByteArray(regValue, EnSerialByteOrder.MSB_FIRST);
            Array.Copy(regValue_Bytes, 0, byteModbusHelper, 4, regValue_Bytes.Length);

            byte[] CRCBytes = BinUtils.UINT16_To_ByteArray(CRC16_Modbus.Get_CRC16_UseLookup(byteModbusHelper, 6), EnSerialByteOrder.MSB_FIRST);
            CRCBytes = RXPacketUtil.FlipByteArrayEvenOddIndexes(CRCBytes);

            Array.Copy(CRCBytes, 0, byteModbusHelper, 6, CRCBytes.Length);
            return byteModbusHelper;
        }

        /// <summary>
        /// Layout: address, function code, start register minus 1, a register count of
        /// byteVals.Length / 2, a byte count, the data, then the CRC over everything before it.
        /// Example: four data bytes give a 13-byte block with count 00 02, byte count 4, and the
        /// CRC at indexes 11 and 12.
        /// </summary>
        public static byte[] GetBytes_Helper_Modbus_WriteMulti(byte modbusAdd, byte funcCode, ushort startAddr, byte[] byteVals)
        {
            byte[] byteModbusHelper = new byte[7 + byteVals.Length + 2];

            byteModbusHelper[0] = modbusAdd;
            byteModbusHelper[1] = funcCode;
            byte[] regAddr = BinUtils.UINT16_To_ByteArray((ushort)(startAddr-1), EnSerialByteOrder.MSB_FIRST);
            byte[] arrNrOfRegs = BinUtils.UINT16_To_ByteArray((ushort)(byteVals.Length/2), EnSerialByteOrder.MSB_FIRST);

            Array.Copy(regAddr, 0, byteModbusHelper, 2, regAddr.Length);
            Array.Copy(arrNrOfRegs, 0, byteModbusHelper, 4, arrNrOfRegs.Length);

            byteModbusHelper[6] = (byte)byteVals.Length;
            Array.Copy(byteVals, 0, byteModbusHelper, 7, byteVals.Length);

            byte[] CRCBytes = BinUtils.UINT16_To_ByteArray(CRC16_Modbus.Get_CRC16_UseLookup(byteModbusHelper, 7 + byteVals.Length), EnSerialByteOrder.MSB_FIRST);
            CRCBytes = RXPacketUtil.FlipByteArrayEvenOddIndexes(CRCBytes);

            Array.Copy(CRCBytes, 0, byteModbusHelper, 7 + byteVals.Length, CRCBytes.Length);
            return byteModbusHelper;
            
        }

        /// <summary>
        /// Unlike the other builders, this one has no helper block or checksum: it is just the
        /// message ID byte, repeated as the start and end byte.
        /// </summary>
        public static byte[] GetBytes_GetModbusAddresses()
        {
            byte[] bytesCmd = new byte[2];//start and end SYNC byte
            bytesCmd[0] = (byte)EnMsgIDs_Cmds.MsgID_GetModbusAddresses.getValue();
            bytesCmd[1] = bytesCmd[0];//endbyte
            return bytesCmd;
        }
    }
}
