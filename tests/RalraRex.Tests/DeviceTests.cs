using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalraRex.Models;
using RalraRex.Services;
using Xunit;
using static RalraRex.Tests.Phone;

namespace RalraRex.Tests
{
    public class DeviceTests
    {
        const SmResult OK = SmResult.RESULT_OK;

        static async Task<SMDevice> Connected()
        {
            // The new scan is not awaited, so the test goes on to look the motor up while the scan
            // runs.
            await BLECommService.Instance.StopScanning();
            _ = BLECommService.Instance.StartScanning();
            var device = BLECommService.Instance.GetDeviceByName("SM-API");
            Assert.True(await device.CommComtext.Connect());
            // The tests' motor answers at Modbus address 5; other addresses are refused.
            device.ModbusAddress = 5;
            return device;
        }

        /// <summary>
        /// Register numbers count from 1, so register 1100 is the motor's Registers[1099].
        /// </summary>
        static int Register(int number) => Phone.Register("SM-API", number);

        static async Task<T> Within<T>(Task<T> task)
        {
            // Fails after 5 s instead of hanging the test run when a call never completes.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }

        [Fact]
        public async Task ReadsAndWritesTypedRegisters()
        {
            var device = await Connected();

            Assert.Equal(OK, await device.Set16(1100, 0xBEEF));
            Assert.Equal(0xBEEF, Register(1100));
            Assert.Equal((OK, (ushort)0xBEEF), await device.Get16(1100));
            // 0xBEEF read as signed 16 bits is 48879 - 65536 = -16657.
            Assert.Equal((OK, (short)-16657), await device.Get16s(1100));

            Assert.Equal(OK, await device.Set32(1102, 0x12345678));
            // A 32-bit value puts its high word in the first register: 0x1234 in 1102, 0x5678 in
            // 1103.
            Assert.Equal((0x1234, 0x5678), (Register(1102), Register(1103)));
            Assert.Equal((OK, 0x12345678u), await device.Get32(1102));
            // unchecked((uint)-5) is 0xFFFFFFFB; Get32s must give back -5.
            Assert.Equal(OK, await device.Set32(1104, unchecked((uint)-5)));
            Assert.Equal((OK, -5), await device.Get32s(1104));

            Assert.Equal(OK, await device.SetString(1110, "Motor A"));
            // Two characters per register, the first in the low byte: 'M' (0x4D) | 'o' (0x6F) << 8
            // = 0x6F4D.
            Assert.Equal('M' | 'o' << 8, Register(1110));
            Assert.Equal((OK, "Motor A"), await device.GetString(1110));

            Assert.Equal(OK, await device.SetMultipe16(1120, new ushort[] { 1, 2, 3 }, 3));
            var (result, values) = await device.GetMultipe16(1120, 3);
            Assert.Equal(OK, result);
            Assert.Equal(new ushort[] { 1, 2, 3 }, values);
        }

        [Fact]
        public async Task NotConnectedAndRefusedRequestsAreReported()
        {
            var device = await Connected();
            // Address 9 is refused, so the calls give RESULT_ERROR and register 1130 keeps 0.
            device.ModbusAddress = 9;
            Assert.Equal(SmResult.RESULT_ERROR, (await device.Get16(2)).Item1);
            Assert.Equal(SmResult.RESULT_ERROR, await device.Set16(1130, 1));
            Assert.Equal(0, Register(1130));

            // The right address again, so RESULT_NOT_OPEN comes from the disconnection alone.
            device.ModbusAddress = 5;
            await device.CommComtext.Disconnect();
            Assert.Equal(SmResult.RESULT_NOT_OPEN, (await device.Get16(2)).Item1);
            Assert.Equal(SmResult.RESULT_NOT_OPEN, await device.Set16(1130, 1));

            var record = new RegisterRecord(0, "2;REG_VER_FIRMWARE;uns16"); // the motor no longer answers
            // The token cancels after 300 ms; Within only guards against the read never ending.
            Assert.Equal(SmResult.RESULT_BLE_RX_TIMEOUT, await Within(record.ReadValueFromDevice(device, new CancellationTokenSource(300).Token)));
            ICommInterface unopened = new CommBLE(Guid.Empty, Motor("SM-API")); // the send throws
            var (sent, _) = await Within(unopened.WriteGetResponse(TXPacketUtil.GetBytes_GetModbusAddresses(), new CancellationTokenSource(300).Token));
            // A send that throws is reported as a transmit timeout.
            Assert.Equal(SmResult.RESULT_BLE_TX_TIMEOUT, sent);
        }

        [Fact]
        public async Task SettingsLandInTheirRegisters()
        {
            var device = await Connected();
            int[] Registers(int first, int count) => Enumerable.Range(first, count).Select(Register).ToArray();

            Assert.Equal(OK, await device.OutputControl(2, 0x31));
            Assert.Equal(OK, await device.Output(2, 1));
            Assert.Equal((0x31, 1), (Register(152), Register(156)));
            Assert.Equal(OK, await device.EncoderControl(1, 3, 1));
            Assert.Equal(0x131, Register(180));
            Assert.Equal(OK, await device.HomeSequence(0, 3, 1, 0, 15, 2));
            Assert.Equal(OK, await device.HomeSequence(2, 1, 0, 1, 0, 5));
            Assert.Equal((0x2F43, 0x5081), (Register(480), Register(482)));
            Assert.Equal(OK, await device.HomeParameters(10, 20, 30, 40, 50));
            Assert.Equal(new[] { 10, 20, 30, 40, 50 }, Registers(490, 5));
            Assert.Equal(OK, await device.Regulator(1, 2, 3, 4, 5));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Registers(300, 5));
            Assert.Equal(OK, await device.Feedforward(6, 7));
            Assert.Equal(new[] { 6, 7 }, Registers(305, 2));
            Assert.Equal(OK, await device.Ramp(100, 200, 300, 400));
            // Register 352 stays 0 between the first and second ramp values.
            Assert.Equal(new[] { 100, 0, 200, 300, 400 }, Registers(351, 5));
            Assert.Equal(OK, await device.Mode((int)RegMode.SpeedRamp));
            Assert.Equal(31, Register(400));
            Assert.Equal(OK, await device.TargetSource((int)RegTarget.Analog2));
            Assert.Equal(2, Register(452));
            Assert.Equal(OK, await device.Target(70000));
            // 70000 is 0x00011170: high word 1 in 450, low word 0x1170 = 4464 in 451.
            Assert.Equal(new[] { 1, 4464 }, Registers(450, 2));
            Assert.Equal(OK, await device.TargetSettings(3, 4, 5, 70000, -2, 8, 9));
            // 70000 takes 456-457 as 1 and 4464; -2 as 32 bits is 0xFFFFFFFE, so 0xFFFF then
            // 0xFFFE.
            Assert.Equal(new[] { 3, 4, 5, 1, 4464, 0xFFFF, 0xFFFE, 8, 9 }, Registers(453, 9));
        }

        [Fact]
        public async Task EventsKeepTheOtherBitsOfTheControlRegister()
        {
            var device = await Connected();
            // Registers[680] is register 681; its top nibble A has to survive the trigger write.
            Motor("SM-API").Registers[680] = 0xA123;

            Assert.Equal(OK, await device.SmEventTrig(1, 2, 3, 4, 202, 500));
            // 0xA123 becomes 0xA234: the trigger sets the low 12 bits and keeps the A.
            Assert.Equal(0xA234, Register(681));
            Assert.Equal((202, 500), (Register(701), Register(721)));

            Assert.Equal(OK, await device.SmEventAction(1, 5, 740, 7, 400));
            // The action changes only the top nibble, A to 5, and keeps the trigger's 0x234.
            Assert.Equal(0x5234, Register(681));
            Assert.Equal((740, 7, 400), (Register(741), Register(761), Register(781)));
        }

        [Fact]
        public async Task RecorderIsSetStartedAndRead()
        {
            var device = await Connected();

            Assert.Equal(OK, await device.RecSettings(10, 20, 202, 203, 100, 450));
            // Register 904 stays 0 between the 20 and the 202.
            Assert.Equal(new[] { 10, 20, 0, 202, 203, 100, 450 }, Enumerable.Range(902, 7).Select(Register));
            Assert.Equal(OK, await device.RecStart((int)RegRecState.Trigger, 5));
            Assert.Equal((3, 5), (Register(900), Register(901)));
            Assert.Equal((OK, (ushort)3), await device.RecStatus());

            // Registers[1999 + i] is register 2000 + i: 500 samples from register 2000 on.
            for (int i = 0; i < 500; i++)
                Motor("SM-API").Registers[2000 - 1 + i] = (ushort)(i * 3);
            var (result, values) = await device.RecGet(1);
            Assert.Equal(OK, result);
            Assert.Equal(Enumerable.Range(0, 500).Select(i => (ushort)(i * 3)), values);
        }

        [Fact]
        public async Task RegisterRecordsWriteAndShowEachDataType()
        {
            var device = await Connected();
            // Each case: record line, text entered, whether it is hex, then the decimal and hex
            // text read back. Hex text is the type's two's complement, so FFFD as int16 shows -3,
            // 0xFFFEEE90 is -70000, and 0xABCDEF01 is 2882400001; a string shows no hex.
            var cases = new[]
            {
                ("1141;B;int16", "-2", false, "-2", "FFFE"),
                ("1141;B;int16", "FFFD", true, "-3", "FFFD"),
                ("1142;C;uns32", "70000", false, "70000", "00011170"),
                ("1142;C;uns32", "ABCDEF01", true, "2882400001", "ABCDEF01"),
                ("1144;D;int32", "-70000", false, "-70000", "FFFEEE90"),
                ("1144;D;int32", "FFFFFFFE", true, "-2", "FFFFFFFE"),
                ("1150;E;string", "Hello", false, "Hello", ""),
            };
            foreach (var (line, entered, isHex, shown, shownHex) in cases)
            {
                var record = new RegisterRecord(0, line);
                Assert.Equal(OK, await record.WriteValueToDevice(device, entered, isHex, CancellationToken.None));
                Assert.Equal(OK, await record.ReadValueFromDevice(device, CancellationToken.None));
                Assert.Equal((shown, shownHex), (record.GetValueByString(false), record.GetValueByString(true)));
            }
        }
    }
}
