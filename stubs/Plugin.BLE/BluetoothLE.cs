// Stand-in for Plugin.BLE's CrossBluetoothLE and adapter: the phone's Bluetooth radio. The motors in
// range are read from motors.txt beside this assembly, or from the file that BLE_MOTORS names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<BluetoothLE> current = new Lazy<BluetoothLE>(() => new BluetoothLE());
        public static BluetoothLE Current => current.Value;
    }

    public class BluetoothLE
    {
        BluetoothState state = BluetoothState.On;

        internal BluetoothLE()
        {
            string path = Environment.GetEnvironmentVariable("BLE_MOTORS")
                ?? Path.Combine(Path.GetDirectoryName(typeof(BluetoothLE).Assembly.Location), "motors.txt");
            Adapter = new Adapter(this, Motor.Load(path));
        }

        public Adapter Adapter { get; }
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State
        {
            get => state;
            set
            {
                bool changed = state != value;
                state = value;
                if (changed)
                    StateChanged?.Invoke(this, new BluetoothStateChangedArgs(value));
            }
        }
    }

    public class Adapter
    {
        readonly BluetoothLE bluetooth;
        readonly List<IDevice> connected = new List<IDevice>();
        CancellationTokenSource scan;

        internal Adapter(BluetoothLE bluetooth, IReadOnlyList<Motor> motors)
        {
            this.bluetooth = bluetooth;
            Motors = motors;
        }

        public IReadOnlyList<Motor> Motors { get; }
        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler ScanTimeoutElapsed;

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { lock (connected) return connected.ToList(); }
        }

        internal async Task ScanAsync(Guid[] serviceUuids, CancellationToken cancellationToken)
        {
            CancellationTokenSource stop;
            lock (connected)
            {
                if (scan != null || bluetooth.State != BluetoothState.On)
                    return;
                scan = stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }
            foreach (var motor in Motors.Where(m => m.InRange && (serviceUuids == null || serviceUuids.Contains(Motor.ServiceId))))
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(motor));
            try
            {
                await Task.Delay(ScanTimeout, stop.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                lock (connected)
                    if (scan == stop)
                        scan = null;
            }
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (connected)
            {
                scan?.Cancel();
                scan = null;
            }
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var motor = (Motor)device;
            if (bluetooth.State != BluetoothState.On || !motor.InRange)
                throw new DeviceConnectionException("Could not connect to " + device.Name);
            motor.Connect();
            lock (connected)
                if (!connected.Contains(device))
                    connected.Add(device);
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            lock (connected)
                connected.Remove(device);
            ((Motor)device).Disconnect();
            return Task.CompletedTask;
        }
    }
}
