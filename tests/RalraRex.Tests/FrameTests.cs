using System.Linq;
using RalraRex.Models;
using Xunit;

namespace RalraRex.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// A device answer in the form the detector hands on: code, 1, the PDU, the CRC (crc
        /// &gt;&gt; 8 first) and a checksum byte.
        /// </summary>
        static byte[] Answer(byte id, params byte[] pdu)
        {
            ushort crc = CRC16_Modbus.Get_CRC16_UseLookup(pdu, -1);
            var body = new byte[] { id, 1 }.Concat(pdu).Concat(new[] { (byte)(crc >> 8), (byte)crc, (byte)0 }).ToArray();
            // Filled last, once the bytes it covers are in place.
            body[body.Length - 1] = TXPacketUtil.GetCheckSum(body, 0, body.Length - 2);
            return body;
        }

        [Fact]
        public void ReadCommandGoesOnTheWireWithItsCrcLowByteFirst()
        {
            byte[] wire = TXPacketUtil.GetPacketWithEncapsulation(TXPacketUtil.GetBytes_ReadModBusRegisters(1, 1, 1));

            // Pins every encapsulated byte, so a change to escaping, CRC order or checksum shows
            // here.
            Assert.Equal(new byte[] { 0x01, 200, 0x10, 0x01, 0x03, 0, 0, 0, 0x10, 0x01, 0x84, 0x0A, 0x5B, 0x04 }, wire);
        }

        [Fact]
        public void FrameDetectorUnescapesAFrameAcrossNotificationPiecesAndAfterOverlongNoise()
        {
            byte[] body = { 202, 0x01, 0x10, 0x04, 0x20, 0xC8 };
            byte[] wire = TXPacketUtil.GetPacketWithEncapsulation(body);
            var detector = new FrameDetector();

            // A noise byte ahead of the frame must not hide it, and the frame is reported exactly
            // once.
            var states = new byte[] { 0x33 }.Concat(wire).Select(detector.Detect).ToList();

            Assert.Single(states, s => s.IsDetected);
            Assert.Equal(body, states.Last().ParsedBytes);

            // Noise longer than MAX_FRAMELEN must not stop the detector finding the frame after
            // it.
            var afterNoise = Enumerable.Repeat((byte)0x33, FrameDetector.MAX_FRAMELEN + 50).Concat(wire).Select(detector.Detect).ToList();
            Assert.Equal(body, afterNoise.Last().ParsedBytes);
        }

        [Fact]
        public void ResponsesAreCheckedByCodeAndChecksum()
        {
            byte[] ack = { 202, 1, 203 };
            Assert.True(RXPacketUtil.IsResponseValid(202, ack));
            Assert.False(RXPacketUtil.IsResponseValid(201, ack));
            // Right code, but the last byte differs, so it is refused.
            Assert.False(RXPacketUtil.IsResponseValid(202, new byte[] { 202, 1, 200 }));
        }

        [Fact]
        public void ReadAnswerOfTwoRegistersIsParsedAndABadCrcRefused()
        {
            byte[] frame = Answer(200, 0x01, 0x03, 0x04, 0x01, 0x03, 0x09, 0x60);
            var response = new ModbusReadRegsResponse();

            Assert.True(response.ParseBLEFrame(frame));
            // The byte count 0x04 gives two registers.
            Assert.Equal((1, 2), (response.DevAddress, response.RegCount));
            Assert.Equal(new ushort[] { 0x0103, 0x0960 }, response.RegValues.Take(2));

            // A changed CRC byte has to make the parser refuse the frame.
            frame[frame.Length - 2] ^= 1;
            frame[frame.Length - 1] ^= 1;
            Assert.False(new ModbusReadRegsResponse().ParseBLEFrame(frame));
        }

        [Fact]
        public void WriteAnswerIsParsedAndABadCrcRefused()
        {
            byte[] frame = Answer(201, 0x01, 0x06, 0x01, 0x8F, 0x00, 0x21);
            var response = new ModbusWriteRegResponse();

            Assert.True(response.ParseBLEFrame(frame));
            // The address comes high byte first: 0x01, 0x8F gives 0x018F.
            Assert.Equal((0x018F, 0x21), (response.RegAddress, response.RegValue));

            frame[frame.Length - 3] ^= 1;
            frame[frame.Length - 1] ^= 1;
            Assert.False(new ModbusWriteRegResponse().ParseBLEFrame(frame));
        }

        [Fact]
        public void FirstValidAddressCountsFromTheStartIndex()
        {
            // Counted from 1 at the start index: the first 1 sits at index 4, giving 3; with no 1
            // the answer is 0.
            Assert.Equal(3, SMDevice.GetFirstValidAddress(new byte[] { 203, 1, 0, 0, 1, 1, 0 }, 2, 6));
            Assert.Equal(0, SMDevice.GetFirstValidAddress(new byte[] { 203, 1, 0, 0, 0 }, 2, 4));
        }
    }
}
