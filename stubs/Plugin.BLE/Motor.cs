// Stand-in for a motor controller on the other end of the Bluetooth link (a device, not rebuilt):
// it advertises its name and description, holds 65536 16-bit registers indexed by the Modbus address
// on the wire, and answers the framed read, write and address messages by notification.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class Motor : IDevice
    {
        public static readonly Guid ServiceId = new Guid("AB7ECA9D-2B7B-4E36-94BF-337175ABB27A");
        public static readonly Guid WriteId = new Guid("1B0DB01D-B448-44F1-BFB0-FD4B2F38B358");
        public static readonly Guid NotifyId = new Guid("E44B7CE0-C157-484D-A95C-1BC59BFBE79A");
        const byte SOH = 0x01, EOT = 0x04, DLE = 0x10;

        readonly byte modbusAddress;
        readonly List<byte> received = new List<byte>();
        bool escaped;
        Service link;
        int mtu = 23;

        public Motor(string name, string description, byte modbusAddress)
        {
            Name = name;
            this.modbusAddress = modbusAddress;
            AdvertisementRecords = new List<AdvertisementRecord>
            {
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, Encoding.UTF8.GetBytes(description))
            };
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public bool InRange { get; set; } = true;
        public ushort[] Registers { get; } = new ushort[65536];
        public IList<AdvertisementRecord> AdvertisementRecords { get; }

        /// <summary>One motor a line: name;description;modbus address;register=value;... ('#' starts a comment)</summary>
        internal static List<Motor> Load(string path)
        {
            var motors = new List<Motor>();
            foreach (string line in File.ReadAllLines(path).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0))
            {
                string[] fields = line.Split(';');
                var motor = new Motor(fields[0].Trim(), fields[1].Trim(), byte.Parse(fields[2].Trim(), CultureInfo.InvariantCulture));
                foreach (string setting in fields.Skip(3).Where(f => f.Contains("=")))
                {
                    int equals = setting.IndexOf('=');
                    motor.Set(int.Parse(setting.Substring(0, equals), CultureInfo.InvariantCulture), setting.Substring(equals + 1).Trim());
                }
                motors.Add(motor);
            }
            return motors;
        }

        void Set(int register, string value)
        {
            int at = register - 1;
            bool isNumber = value.StartsWith("0x")
                ? long.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long number)
                : long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            if (isNumber && number > 65535)
            {
                Registers[at] = (ushort)(number >> 16);
                Registers[at + 1] = (ushort)number;
            }
            else if (isNumber)
                Registers[at] = (ushort)number;
            else
            {
                byte[] text = new byte[20];
                byte[] bytes = Encoding.UTF8.GetBytes(value);
                Array.Copy(bytes, text, Math.Min(bytes.Length, text.Length));
                for (int i = 0; i < 10; i++)
                    Registers[at + i] = (ushort)(text[2 * i] | text[2 * i + 1] << 8);
            }
        }

        internal void Connect()
        {
            link = new Service(this);
            mtu = 23;
        }

        internal void Disconnect() => link = null;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IService>(id == ServiceId ? link : null);
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            mtu = Math.Min(Math.Max(requestValue, 23), 517);
            return Task.FromResult(mtu);
        }

        public void Dispose() { }

        void Receive(Service from, byte[] data)
        {
            lock (received)
            {
                if (from != link)
                    return;
                foreach (byte b in data)
                {
                    if (escaped)
                    {
                        received.Add(b);
                        escaped = false;
                    }
                    else if (b == DLE)
                        escaped = true;
                    else if (b == SOH)
                        received.Clear();
                    else if (b == EOT)
                    {
                        if (received.Count > 0)
                            Send(from, Answer(received.ToArray()));
                        received.Clear();
                    }
                    else
                        received.Add(b);
                }
            }
        }

        byte[] Answer(byte[] request)
        {
            byte id = request[0];
            int n = request.Length;
            var nak = new byte[] { id, 0 };
            if (n < 2 || Checksum(request, n - 1) != request[n - 1])
                return nak;
            if (id == 203)
            {
                var answer = new byte[2 + 126];
                answer[0] = id;
                answer[1] = 1;
                if (modbusAddress >= 1 && modbusAddress <= 126)
                    answer[1 + modbusAddress] = 1;
                return answer;
            }
            if (n < 10 || request[1] != modbusAddress || Crc(request, 1, n - 4) != (request[n - 3] | request[n - 2] << 8))
                return nak;
            byte function = request[2];
            int start = request[3] << 8 | request[4];
            int count = request[5] << 8 | request[6];
            if (id == 200 && function == 3 && n == 10)
            {
                var pdu = new List<byte> { modbusAddress, function, (byte)(2 * count) };
                for (int i = 0; i < count; i++)
                    pdu.AddRange(new[] { (byte)(Registers[(ushort)(start + i)] >> 8), (byte)Registers[(ushort)(start + i)] });
                return ModbusAnswer(id, pdu.ToArray());
            }
            if (id == 201 && function == 6 && n == 10)
            {
                Registers[start] = (ushort)count;
                return ModbusAnswer(id, request.Skip(1).Take(6).ToArray());
            }
            if (id == 202 && function == 16 && request[7] == 2 * count && n == 11 + 2 * count)
            {
                for (int i = 0; i < count; i++)
                    Registers[(ushort)(start + i)] = (ushort)(request[8 + 2 * i] << 8 | request[9 + 2 * i]);
                return new byte[] { id, 1 };
            }
            return nak;
        }

        static byte[] ModbusAnswer(byte id, byte[] pdu)
        {
            int crc = Crc(pdu, 0, pdu.Length);
            return new[] { id, (byte)1 }.Concat(pdu).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        void Send(Service to, byte[] body)
        {
            var frame = new List<byte> { SOH };
            foreach (byte b in body.Concat(new[] { Checksum(body, body.Length) }))
            {
                if (b == SOH || b == EOT || b == DLE)
                    frame.Add(DLE);
                frame.Add(b);
            }
            frame.Add(EOT);
            for (int at = 0; at < frame.Count; at += mtu - 3)
                to.Notify.Notify(frame.Skip(at).Take(mtu - 3).ToArray());
        }

        static byte Checksum(byte[] bytes, int count) => (byte)bytes.Take(count).Sum(b => b);

        /// <summary>CRC-16/MODBUS: start 0xFFFF, reflected polynomial 0xA001.</summary>
        static int Crc(byte[] bytes, int start, int count)
        {
            int crc = 0xFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        class Service : IService
        {
            public Service(Motor motor)
            {
                Device = motor;
                Write = new Characteristic(data => motor.Receive(this, data));
                Notify = new Characteristic(null);
            }

            public IDevice Device { get; }
            internal Characteristic Write { get; }
            internal Characteristic Notify { get; }

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
            {
                return Task.FromResult<ICharacteristic>(id == WriteId ? Write : id == NotifyId ? Notify : null);
            }

            public void Dispose() { }
        }

        class Characteristic : ICharacteristic
        {
            readonly Action<byte[]> written;
            bool notifying;

            public Characteristic(Action<byte[]> written) { this.written = written; }

            public byte[] Value { get; private set; } = new byte[0];
            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
            {
                // The token is ignored and null data is not checked here. Plugin.BLE throws on
                // null data or on a characteristic that cannot be written; this stub returns false
                // for the latter.
                written?.Invoke(data);
                return Task.FromResult(written != null);
            }

            public Task StartUpdatesAsync()
            {
                // Plugin.BLE throws when the characteristic cannot notify or indicate; this stub
                // only sets a flag.
                notifying = true;
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync()
            {
                notifying = false;
                return Task.CompletedTask;
            }

            internal void Notify(byte[] piece)
            {
                if (!notifying)
                    return;
                Value = piece;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
