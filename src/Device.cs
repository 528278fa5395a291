/*
 * Represents one drive reached through an ICommInterface and turns typed register reads and writes
 * into request frames for it. Each typed accessor packs or unpacks big-endian 16-bit words and
 * ends in SendReadCmdGetResponse or SendWriteCmdGetResponse. Those helpers build the frame through
 * TXPacketUtil with the device's ModbusAddress and wait for the reply under a fresh Timeout_MS
 * token. The higher-level helpers for outputs, encoder, homing, regulator, ramp, target, events
 * and recorder map their arguments onto fixed register offsets and go through Set16, Set32 or
 * SetMultipe16. Most failures come back as an SmResult rather than as an exception.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Plugin.BLE;

namespace RalraRex.Models
{
    public class SMDevice
    {
        public const string SCAN_PREFIX_TOCHECK = "S";
        public const ushort VER_PARAMETERS = 0x0103;
        string m_SerialNumber;
        string m_Description;
        string m_ModelName;
        string m_FirmwareRevision;
        string m_HardwareRevision;
        /// <summary>
        /// Device address placed as the first byte of every request frame built in the send
        /// helpers.
        /// </summary>
        byte m_ModbusAddress;
        /// <summary>
        /// Static, so a single value is shared across all SMDevice instances.
        /// </summary>
        public static SMDevice LastConnectedDevice;
        public string SerialNumber 
        {
            get => m_SerialNumber;
            set => m_SerialNumber = value;
        }
        public string Description {
            get => m_Description;
            set => m_Description = value;
       
        }
        public string ModelName {
            get => m_ModelName;
            set => m_ModelName = value;
        }
        public string FirmwareRevision {
            get => m_FirmwareRevision;
            set => m_FirmwareRevision = value;
        }
        public string HardwareRevision {
            get => m_HardwareRevision;
            set => m_HardwareRevision = value;
        }
        public byte ModbusAddress {
            get => m_ModbusAddress;
            set => m_ModbusAddress = value;
        }
        /// <summary>
        /// Milliseconds allowed for each request/response exchange. Each send helper creates a new
        /// cancellation source from it, so a change affects only later calls.
        /// </summary>
        private int m_Timeoutms = 200;
        public int Timeout_MS {
            get => m_Timeoutms;
            set => m_Timeoutms = value;
        }
        /// <summary>
        /// Transport used by both send helpers. It is set only in the constructor and checked with
        /// IsConnected before each exchange.
        /// </summary>
        public ICommInterface CommComtext { get; private set; }
        /// <summary>
        /// Stores the serial and the transport, then fills Description from the advertisement
        /// bytes; a null advertisement yields an empty Description.
        /// </summary>
        public SMDevice(string strSerial, byte[] bytesAdvertisement, ICommInterface ic)
        {
            SerialNumber = strSerial;
            CommComtext = ic;
            ParseDescription(bytesAdvertisement);
            

        }
        /// <summary>
        /// Decodes the whole advertisement payload as UTF-8 text. Null input or any exception
        /// leaves Description as an empty string rather than null.
        /// </summary>
        public void ParseDescription(byte[] bytesAdvertisement)
        {
            try
            {
                if (bytesAdvertisement != null && bytesAdvertisement.Length >= 0)
                {
                    Description = Encoding.UTF8.GetString(bytesAdvertisement, 0, bytesAdvertisement.Length);
                }
                else
                {
                    Description = "";
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ParseDescription: " + ex.ToString());
                Description = "";
            }
        }

        /// <summary>
        /// target address to get
        /// </summary>
        public static byte GetFirstValidAddress(byte[] addressesArray, int startIndex, int validLength)
        {
            // Returns the 1-based position, counted from startIndex, of the first nonzero byte;
            // validLength is an exclusive end index, not a count. Example: array {0,0,7,0} with
            // startIndex 0 and validLength 4 advances counter through 1, 2, 3 and returns 3.
            // Returns 0 when every checked byte is zero or when startIndex >= validLength.
            byte retAdd = 0;
            byte counter = 1;
            for (int i = startIndex; i < validLength; i++)
            {
                if (addressesArray[i] != 0)
                {
                    retAdd = counter;
                    break;
                }
                counter++;
            }
            
            return retAdd;
        }
        /// <summary>
        /// Reads REG_CNT_INT16 registers and decodes the first two payload bytes big-endian. On any
        /// non-OK result the value stays 0, and exceptions from the transport or the decoding
        /// become RESULT_ERROR.
        /// </summary>
        public async Task<(SmResult, UInt16)> Get16(int reg)
        {
            UInt16 data = 0;
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, SMDataType.REG_CNT_INT16);
                if (result == SmResult.RESULT_OK)
                {
                    data = BinUtils.ByteArray_To_UINT16(arrData, 0, EnSerialByteOrder.MSB_FIRST);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SmGet16: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, data);
        }

        /// <summary>
        /// Same exchange as Get16, but the bytes are decoded as signed, so a payload of FF FE
        /// yields -2 instead of 65534.
        /// </summary>
        public async Task<(SmResult, Int16)> Get16s(int reg)
        {
            Int16 data = 0;
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, SMDataType.REG_CNT_INT16);
                if (result == SmResult.RESULT_OK)
                {
                    data = BinUtils.ByteArray_To_INT16(arrData, 0, EnSerialByteOrder.MSB_FIRST);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in SmGet16s: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, data);
        }

        /// <summary>
        /// Reads nr consecutive registers in one request and splits the payload into big-endian
        /// words, with register reg in element 0. Example: nr 2 with payload 00 05 01 00 gives {5,
        /// 256}. data stays null unless the read succeeds.
        /// </summary>
        public async Task<(SmResult, UInt16[])> GetMultipe16(int reg, int nr)
        {
            UInt16[] data = null;
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, (UInt16)nr);
                if (result == SmResult.RESULT_OK)
                {
                    data = new ushort[nr];
                    for (int i = 0; i < nr; i++)
                    {
                        data[i] = BinUtils.ByteArray_To_UINT16(arrData, i * 2, EnSerialByteOrder.MSB_FIRST);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SmGetMultipe16: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, data);
        }

        /// <summary>
        /// Packs the first nr elements of data big-endian into 2*nr bytes and writes them from reg
        /// in one frame. Example: {0x1234, 0x0001} becomes 12 34 00 01. If data holds fewer than nr
        /// elements, the indexing throws and the catch returns RESULT_ERROR.
        /// </summary>
        public async Task<SmResult> SetMultipe16(int reg, UInt16[] data, int nr)
        {
            SmResult result;
            try
            {
                byte[] arrData = new byte[nr * 2];
                for (int i = 0; i < nr; i++)
                {
                    BinUtils.Insert_UINT16_InByteArray(data[i], arrData, i * 2, EnSerialByteOrder.MSB_FIRST);
                }
               
                result = await SendWriteCmdGetResponse(reg, (UInt16)nr, arrData);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SetMultipe16: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return result;
        }
        /// <summary>
        /// Reads REG_CNT_INT32 registers and decodes four bytes big-endian, so the register at reg
        /// supplies the high word. Example: words 0x0001 and 0x1170 give 70000.
        /// </summary>
        public async Task<(SmResult, UInt32)> Get32(int reg)
        {
            UInt32 data = 0;
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, SMDataType.REG_CNT_INT32);
                if (result == SmResult.RESULT_OK)
                {
                    data = BinUtils.ByteArray_To_UINT32(arrData, 0, EnSerialByteOrder.MSB_FIRST);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SmGet32: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, data);
        }

        /// <summary>
        /// Signed counterpart of Get32: words 0xFFFF and 0xFFFE give -2.
        /// </summary>
        public async Task<(SmResult, Int32)> Get32s(int reg)
        {
            Int32 data = 0;
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, SMDataType.REG_CNT_INT32);
                if (result == SmResult.RESULT_OK)
                {
                    data = BinUtils.ByteArray_To_INT32(arrData, 0, EnSerialByteOrder.MSB_FIRST);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SmGet32s: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, data);
        }

        /// <summary>
        /// Undoes the byte flip that SetString applies, decodes the payload, keeps only the text
        /// before the first NUL and trims it. A value written by SetString therefore reads back
        /// without its space padding.
        /// </summary>
        public async Task<(SmResult, String)> GetString(int reg)
        {
            String strReturn = "";
            SmResult result;
            try
            {
                byte[] arrData;
                (result, arrData) = await SendReadCmdGetResponse(reg, SMDataType.REG_CNT_STRING);
                if (result == SmResult.RESULT_OK)
                {
                    arrData = RXPacketUtil.FlipByteArrayEvenOddIndexes(arrData);
                    strReturn = BinUtils.String_From_Bytes(arrData, 0, arrData.Length);
                    string[] strArrSplit = strReturn.Split((char)0);
                    strReturn = strArrSplit[0];
                    strReturn = strReturn.Trim();

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SmGetString: " + ex.ToString());
                result = SmResult.RESULT_ERROR;
            }
            return (result, strReturn);
        }

        /// <summary>
        /// The value is encoded big-endian before the try, then written as REG_CNT_INT16 registers
        /// at reg. The transport's result is returned unchanged.
        /// </summary>
        public async Task<SmResult> Set16(int reg, UInt16 data)
        {
            SmResult returnVal;
            byte[] dataArr = BinUtils.UINT16_To_ByteArray(data, EnSerialByteOrder.MSB_FIRST);
            try
            {
                returnVal = await SendWriteCmdGetResponse(reg, SMDataType.REG_CNT_INT16, dataArr);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in SmSet16: " + ex.ToString());
                returnVal = SmResult.RESULT_ERROR;
            }
            return returnVal;
        }

        /// <summary>
        /// Writes four big-endian bytes, so the register at reg receives the high word, matching
        /// how Get32 decodes.
        /// </summary>
        public async Task<SmResult> Set32(int reg, UInt32 data)
        {
            SmResult error;
            byte[] dataArr = BinUtils.UINT32_To_ByteArray(data, EnSerialByteOrder.MSB_FIRST);
            try
            {
                error = await SendWriteCmdGetResponse(reg, SMDataType.REG_CNT_INT32, dataArr);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in SmSet32: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        /// <summary>
        /// Forces the text to exactly 19 characters by cutting it or right-padding it with spaces.
        /// Its bytes are copied into a 20-byte buffer whose unfilled bytes stay zero, which leaves
        /// the NUL that GetString splits on. The buffer then passes through the same flip helper
        /// GetString uses on read. A null strText, or text that encodes to more than 20 bytes,
        /// throws before the try and reaches the caller.
        /// </summary>
        public async Task<SmResult> SetString(int reg, string strText)
        {
            if (strText.Length > 19)
            {
                strText = strText.Substring(0, 19);
            }
            else
            {
                strText = strText.PadRight(19, ' ');
            }
            SmResult error;
            byte[] arrData = BinUtils.Bytes_From_String(strText);
            byte[] arrDataTemp = new byte[20];
            Array.Copy(arrData, arrDataTemp, arrData.Length);
            arrData = RXPacketUtil.FlipByteArrayEvenOddIndexes(arrDataTemp);
            try
            {
                error = await SendWriteCmdGetResponse(reg, SMDataType.REG_CNT_STRING, arrData);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in SmSetString: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        //*************************
        //*** RegularFunctionsNoEEP
        //*************************

        public async Task<SmResult> OutputControl(int nr, int settings)
        {
            // nr is a zero-based offset from REG_OUTPUT_CONTROL1, so nr 0 configures the first
            // output. settings are cut to 16 bits; for example OUTPUT_ACTIVE_HIGH |
            // OUTPUT_PULSE_SHORT sends 0x11.
            SmResult error;
            try
            {
                error = await Set16((int)Registers.REG_OUTPUT_CONTROL1 + nr, (ushort)settings);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in SmOutputControl: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        /// <summary>
        /// Writes the output value to REG_OUTPUT1 + nr, using the same zero-based numbering as
        /// OutputControl.
        /// </summary>
        public async Task<SmResult> Output(int nr, int data)
        {
            SmResult error;
            try
            {
                error = await Set16((int)Registers.REG_OUTPUT1 + nr, (ushort)data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Output: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        public async Task<SmResult> EncoderControl(int type, int filter, int direction)
        {
            SmResult error;
            ushort encoder;
            // type fills bits 0-3, filter bits 4-7 and direction bit 8 upward. Nothing masks the
            // fields, so an oversized value spills into its neighbour. Example: ENCODER_STEPDIR 1,
            // ENCODER_FILTER_MID 3 and ENCODER_DIR_NEG 1 give 0x131.
            encoder = (ushort)((uint)type | (uint)(filter << 4) | (uint)(direction << 8));
            try
            {
                error = await Set16((int)Registers.REG_ENCODER_CONTROL, encoder);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in EncoderControl: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        public async Task<SmResult> HomeSequence(int nr, int condition, int direction, int polarity, int filter, int speed)
        {
            SmResult error;
            ushort homeConfig;
            // Packs condition into bits 0-5, direction into bit 6, polarity into bit 7, filter
            // into bits 8-11 and speed into bits 12-15, all unmasked. Example: HOME_COND_IN1 2,
            // HOME_DIR_NEG 1, HOME_POL_HIGH 1, HOME_FILTER_MID 7 and speed 3 give 0x37C2, written
            // to REG_HOME_SEQ1 + nr.
            homeConfig = (ushort)((uint)condition | (uint)(direction << 6) | (uint)(polarity << 7) | (uint)(filter << 8) | (uint)(speed << 12));
            try
            {
                error = await Set16((int)Registers.REG_HOME_SEQ1 + nr, homeConfig);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in HomeSequence: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        /// <summary>
        /// Writes five consecutive registers from REG_HOME_OFFSET in the order offset, speed, acc,
        /// torque, doneMode. Each value is cut to its low 16 bits, so an offset of -1 is sent as
        /// 0xFFFF.
        /// </summary>
        public async Task<SmResult> HomeParameters(int offset, int speed, int acc, int torque, int doneMode)
        {
            SmResult error;
            ushort[] arrData = new ushort[5];
            arrData[0] = (ushort)(offset & 0xFFFF);
            arrData[1] = (ushort)(speed & 0xFFFF);
            arrData[2] = (ushort)(acc & 0xFFFF);
            arrData[3] = (ushort)(torque & 0xFFFF);
            arrData[4] = (ushort)(doneMode & 0xFFFF);
            try
            {
                error = await SetMultipe16((int)Registers.REG_HOME_OFFSET, arrData, arrData.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in HomeParameters: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        public async Task<SmResult> Home()
        {
            SmResult error;
            try
            {
                // Homing is started by writing RegMode.Homing, value 70, into the mode register.
                error = await Set16((int)Registers.REG_MODE, (ushort)RegMode.Homing);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Home: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        //Advanced
        //SmRegulator: Set Kp, Ki, Kd limit and time delay
        public async Task<SmResult> Regulator(int Kp, int Ki, int Kd, int limit, int delay)
        {
            // Kp, Ki, Kd, limit and delay go out as five consecutive registers from REG_REG_KP in
            // one frame. The casts keep only the low 16 bits of each value.
            SmResult error;
            ushort[] arrRegulator = new ushort[5];
            arrRegulator[0] = (ushort)Kp;
            arrRegulator[1] = (ushort)Ki;
            arrRegulator[2] = (ushort)Kd;
            arrRegulator[3] = (ushort)limit;
            arrRegulator[4] = (ushort)delay;
            try
            {
                error = await SetMultipe16((int)Registers.REG_REG_KP, arrRegulator, arrRegulator.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Regulator: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        //SmFeedforward: Set friction and inertia
        public async Task<SmResult> Feedforward(int friction, int inertia)
        {
            // friction goes to REG_REG_FRICTION and inertia to the next register, in a single
            // write.
            SmResult error;
            ushort[] arrFeed = new ushort[2];
            arrFeed[0] = (ushort)friction;
            arrFeed[1] = (ushort)inertia;
            try
            {
                error = await SetMultipe16((int)Registers.REG_REG_FRICTION, arrFeed, arrFeed.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Feedforward: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        //SmRamp: Set Speed, Acceleration, Deceleration and Jerk 
        public async Task<SmResult> Ramp(int speed, int acc, int dec, int jerk)
        {
            // Writes five registers from REG_RAMP_SPEED_MAX: speed, a zero word, then acc, dec and
            // jerk. The second word is always written as zero, and no argument reaches it.
            SmResult error;
            ushort[] arrRamp = new ushort[5];
            arrRamp[0] = (ushort)speed;
            arrRamp[1] = 0;//32 Bit
            arrRamp[2] = (ushort)acc;
            arrRamp[3] = (ushort)dec;
            arrRamp[4] = (ushort)jerk;
            try
            {
                error = await SetMultipe16((int)Registers.REG_RAMP_SPEED_MAX, arrRamp, arrRamp.Length);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in Ramp: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        public async Task<SmResult> Mode(int mode)
        {
            // Writes any value to REG_MODE without checking it against RegMode; for example,
            // passing RegMode.SpeedRamp sends 31.
            SmResult error;
            try
            {
                error = await Set16((int)Registers.REG_MODE, (ushort)mode);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in Mode: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        //SmTargetsource: set target Source and Handshake
        public async Task<SmResult> TargetSource(int source)
        {
            // Writes source to REG_TARGET_SELECT, cut to 16 bits.
            SmResult error;
            try
            {
                error = await Set16((int)Registers.REG_TARGET_SELECT, (ushort)source);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TargetSource: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        //set target value
        public async Task<SmResult> Target(int value)
        {
            // Sends the target as a 32-bit register pair at REG_TARGET_INPUT. The cast keeps the
            // bit pattern, so -1 goes out as 0xFFFFFFFF, high word first.
            SmResult error;
            try
            {
                error = await Set32((int)Registers.REG_TARGET_INPUT, (UInt32)value);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TargetSource: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }
        //SmTargetsettings: Set Mul Div Offset Min Max Hysteris Filter 
        public async Task<SmResult> TargetSettings(int mul, int div, int offset, int min, int max, int hysteresis, int filter)
        {
            // Builds nine words for one write from REG_TARGET_MUL. min and max each take two
            // registers, high word first as in Set32. Example: min 70000 (0x00011170) becomes
            // 0x0001 then 0x1170. min -2 becomes 0xFFFF then 0xFFFE, because >> keeps the sign.
            SmResult error;
            ushort[] arrData = new ushort[9];
            //Multiplikator
            arrData[0] = (ushort)mul;
            //Divisor
            arrData[1] = (ushort)div;
            //Offset
            arrData[2] = (ushort)offset;
            //Min
            arrData[3] = (ushort)(min >> 16);
            arrData[4] = (ushort)(min & 0xFFFF);
            //Max
            arrData[5] = (ushort)(max >> 16);
            arrData[6] = (ushort)(max & 0xFFFF);
            //Hysteresis
            arrData[7] = (ushort)hysteresis;
            //Filter
            arrData[8] = (ushort)filter;
            try
            {
                error = await SetMultipe16((int)Registers.REG_TARGET_MUL, arrData, arrData.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in TargetSettings: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        //*************************
        //*** SMEvent
        //*************************

        public async Task<SmResult> SmEventTrig(int nr, int type, int filter, int operation, int reg, int lit)
        {
            // get sm event configuration register to update with type, filter and operation, as this might have been partially configured already
            (SmResult error, ushort data) = await Get16((int)Registers.REG_EVENT1_CONTROL + nr);
            // If reading the control register fails, nothing is written and the read's result is
            // returned.
            if (error == SmResult.RESULT_OK)
            {
                // update configuration register for new trigger setting
                // clear trigger type, filter and operation only
                data &= 0xF000;
                // Keeps only the top nibble, which holds the action operation set by
                // SmEventAction. operation goes into bits 0-3, filter into bits 4-7 and type into
                // bits 8-11. Example: a stored value of 0x5123 with EVENT_OP_EQUAL 1, filter 2 and
                // EVENT_TRIG_EDGE 1 becomes 0x5121.
                data |= (ushort)((uint)operation | (uint)(filter << 4) | (uint)(type << 8));
                // All three writes are attempted even if one fails, and their results are merged
                // into error with bitwise OR.
                error = await Set16((int)Registers.REG_EVENT1_CONTROL + nr, data);

                // set register and register literal that the trigger observes (measured value or constant value)
                error |= await Set16((int)Registers.REG_EVENT1_TRGREG + nr, (ushort)reg);
                error |= await Set16((int)Registers.REG_EVENT1_TRGDATA + nr, (ushort)lit);
            }
            return error;
        }

        /// <summary>
        /// Counterpart of SmEventTrig for the same event slot nr. It rewrites only the top four
        /// bits of the shared control register, so trigger and action can be configured in either
        /// order without erasing each other.
        /// </summary>
        public async Task<SmResult> SmEventAction(int nr, int operation, int reg, int lit, int dest)
        {
            // get sm event configuration register to update with type, filter and operation, as this might have been partially configured already
            (SmResult error, ushort data) = await Get16((int)Registers.REG_EVENT1_CONTROL + nr);
            if (error == SmResult.RESULT_OK)
            {
                // update configuration register for the new action settings
                // clear action operation only
                data &= 0x0FFF;
                // Example: a stored value of 0x0121 with EVENT_OP_ADD 11 becomes 0xB121. An
                // operation above 15 loses its high bits in the ushort cast.
                data |= (ushort)(operation << 12);
                error = await Set16((int)Registers.REG_EVENT1_CONTROL + nr, data);

                // set the register as counter (or destination of operation), the register or constant literal (source of operation) and the destination register (for some operations)
                error |= await Set16((int)Registers.REG_EVENT1_SRCREG + nr, (ushort)reg);
                error |= await Set16((int)Registers.REG_EVENT1_SRCDATA + nr, (ushort)lit);
                error |= await Set16((int)Registers.REG_EVENT1_DSTREG + nr, (ushort)dest);
            }
            return error;
        }

        //*************************
        //*** Recorder
        //*************************

        public async Task<SmResult> RecSettings(int period, int preceding, int ch1, int ch2, int ch3, int ch4)
        {
            // Writes seven registers from REG_REC_PERIOD in one frame: period, preceding, a zero
            // word, then the four channel source registers, each cut to 16 bits.
            SmResult error;
            // set the configuration of measurement period and max count of samples as well as the precendeing samples and the trigger source register for all four channels
            ushort[] arrConfig = new ushort[7];
            arrConfig[0] = (ushort)(period & 0xFFFF);
            arrConfig[1] = (ushort)(preceding & 0xFFFF);
            arrConfig[2] = 0;
            arrConfig[3] = (ushort)(ch1 & 0xFFFF);
            arrConfig[4] = (ushort)(ch2 & 0xFFFF);
            arrConfig[5] = (ushort)(ch3 & 0xFFFF);
            arrConfig[6] = (ushort)(ch4 & 0xFFFF);
            try
            {
                error = await SetMultipe16((int)Registers.REG_REC_PERIOD, arrConfig, arrConfig.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in RecSettings: " + ex.ToString());
                error = SmResult.RESULT_ERROR;
            }
            return error;
        }

        /// <summary>
        /// REG_REC_TRIGGER is written before REG_REC_STATE, so the trigger source is in place when
        /// the state write starts or arms the run. Both writes are attempted and their results are
        /// ORed.
        /// </summary>
        public async Task<SmResult> RecStart(int mode, int trigger)
        {
            // set the recording trigger source, ie. the external trigger for start
            SmResult error = await Set16((int)Registers.REG_REC_TRIGGER, (ushort)(trigger & 0xFFFF));

            // set the recording run mode (if enabled) to start the measurement instantly or wait for trigger (if enabled)
            error |= await Set16((int)Registers.REG_REC_STATE, (ushort)(mode & 0xFFFF));
            return error;
        }

        /// <summary>
        /// Returns the raw REG_REC_STATE word without splitting it into state and sample count.
        /// </summary>
        public async Task<(SmResult, UInt16)> RecStatus()
        {
            // get the measurement status and the actual sample count of measured data
            (SmResult error, ushort status) = await Get16((int)Registers.REG_REC_STATE);
            return (error, status);
        }

        /// <summary>
        /// Reads a channel's buffer as 25 blocks of 20 registers, up to 500 values. Block i of
        /// channel c starts at REG_REC_MEM_CH1 + c*1000 + i*20, so block 3 of channel 1 is at base
        /// + 1060. A failed block is skipped, which shortens the array and shifts later samples
        /// down, and its result is ORed into error.
        /// </summary>
        public async Task<(SmResult , ushort []) >RecGet(int channel)
        {
            SmResult error = SmResult.RESULT_OK;
            ushort[] arrData =new ushort[0] ;
            for (int i = 0; i < 25; i++)
            {
                // get measured data values of the selected channel, 20 values per read
                (SmResult res1, ushort[] arrDataTemp) = await GetMultipe16((int)Registers.REG_REC_MEM_CH1 + (channel * 1000) + (i * 20), 20);
                error |= res1;

                if (arrDataTemp != null)
                {
                    arrData = ExtensionMethods.AppendUInt16(arrData, arrDataTemp);
                }
            }
            return (error,arrData);
        }

        //*************************
        //*** Private Helper Functions
        //*************************

        public async Task<(SmResult, byte[])> SendReadCmdGetResponse(int reg, UInt16 cntRegs)
        {
            //build bytes
            byte[] data = new byte[0];
            // The token's timer starts here, so Timeout_MS covers the connection check and the
            // whole write-and-wait. A new source per call keeps one request's timeout separate
            // from another's.
            var ct = new CancellationTokenSource(Timeout_MS).Token;//cancellation timeout
            SmResult result;

            // The 1-based reg and the register count go into the frame; TXPacketUtil subtracts one
            // to form the wire address.
            var bytesWr = TXPacketUtil.GetBytes_ReadModBusRegisters(this.ModbusAddress, (ushort)reg, cntRegs);
            if (CommComtext.IsConnected())
            {
                (SmResult resultMod, byte[] byteResponse) = await CommComtext.WriteGetResponse(bytesWr, ct);//wait until response has been sent properly
                // On success, the payload is cntRegs*2 bytes starting at offset 5 of the response.
                // A shorter response makes Array.Copy throw, and the typed getters catch that as
                // RESULT_ERROR.
                if (resultMod == SmResult.RESULT_OK)
                {
                	//copy relevant bytes to return data
                    data = new byte[cntRegs * 2];
                    Array.Copy(byteResponse, 5, data, 0, data.Length);
                    result = SmResult.RESULT_OK;
                }
                else
                {
                    result = SmResult.RESULT_ERROR;
                }

            }
            else
            {
                // When the transport is not connected, no frame is sent and data stays an empty
                // array.
                result = SmResult.RESULT_NOT_OPEN;
            }

            return (result, data);

        }

        /// <summary>
        /// The register count in the frame comes from data.Length / 2 inside TXPacketUtil. The
        /// response bytes are ignored, and only the transport's SmResult is returned.
        /// </summary>
        public async Task<SmResult> SendWriteCmdGetResponse(int reg, UInt16 cntRegs, byte[] data)
        {
            //build bytes
            var ct = new CancellationTokenSource(Timeout_MS).Token;//cancellation timeout
            SmResult result;

            var bytesWr = TXPacketUtil.GetBytes_WriteMultipleModbusRegisters(this.ModbusAddress, (ushort)reg, data);
            if (CommComtext.IsConnected())
            {
                var (res, arrRead)= await CommComtext.WriteGetResponse(bytesWr, ct);//wait until response has been sent properly
                result = res;
            }
            else
            {
                // No frame is sent while the transport is closed.
                result = SmResult.RESULT_NOT_OPEN;
            }

            return result;

        }
    }
}
