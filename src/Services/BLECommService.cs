/*
 * Keeps one app-wide list of nearby devices found by BLE scanning and reports Bluetooth on/off
 * changes. The lazily created single instance hooks the adapter events in its constructor. Scans
 * are filtered to CommBLE.ServiceGUID and restarted when they time out while AutoRestartScan is
 * set. Each advertised device whose name starts with SMDevice.SCAN_PREFIX_TOCHECK becomes an
 * SMDevice with its own CommBLE, and every sighting refreshes a last-seen tick keyed by name. A
 * 500 ms timer drops a device unseen for over 10 s and not connected, or otherwise publishes the
 * list through OnDeviceEvent, while discovery and timer share both collections under a lock on
 * m_ListDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using RalraRex.Models;

using Plugin.BLE;

using Xamarin.Forms;
using Plugin.BLE.Abstractions.Extensions;

namespace RalraRex.Services
{
    public class BLECommService
    {
        public const bool DEMO_MODE = false;
        
        CancellationTokenSource ctsScanning = null;
        CancellationToken ctScanning;

        static readonly Lazy<BLECommService> m_Instance = new Lazy<BLECommService>(() => { return new BLECommService(); });

        public event UpdateDeviceListHandler OnDeviceEvent;
        public event UpdateConnectionStatusHandler UpdateConnectionStatusEvent;
        public delegate void UpdateConnectionStatusHandler(bool bConnStatus);
        public delegate void UpdateDeviceListHandler(IEnumerable<SMDevice> listSMD);

        List<SMDevice> m_ListDevices = new List<SMDevice>();
        /// <summary>
        /// Maps each device name to the Environment.TickCount, in milliseconds, of its last
        /// advertisement. It is guarded by the lock on m_ListDevices.
        /// </summary>
        Dictionary<string, int> m_DictDeviceNameLastSeenTicks = new Dictionary<string, int>();

        /// <summary>
        /// Elapsed fires on a thread-pool thread every 500 ms, in parallel with discovery
        /// callbacks, hence the shared lock.
        /// </summary>
        System.Timers.Timer m_TimerReScan = new System.Timers.Timer(500); 

        /// <summary>
        /// Milliseconds per scan before Adapter_ScanTimeoutElapsed fires.
        /// </summary>
        public int ScanTimeout { get; set; } = 5000;
        public bool AutoRestartScan { get; set; } = true;
        private BLECommService()
        {
            this.m_TimerReScan.Elapsed += TimerReScan_Elapsed;
            this.m_TimerReScan.Enabled = true;

            // Balanced mode applies until StartScanning switches to LowLatency.
            CrossBluetoothLE.Current.Adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.Balanced;
            CrossBluetoothLE.Current.StateChanged += OnStatusChanged;
            CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
        }

        private void AddSampleDevice()
        {

            SMDevice smDevice = new SMDevice("SM100A-1804002483", new byte[100], null);
            smDevice.Description = "Left Motor";
            this.m_DictDeviceNameLastSeenTicks[smDevice.SerialNumber] = System.Environment.TickCount;
            m_ListDevices.Add(smDevice);

            smDevice = new SMDevice("SM100A-1804002484", new byte[100], null);
            smDevice.Description = "Right Motor";
            this.m_DictDeviceNameLastSeenTicks[smDevice.SerialNumber] = System.Environment.TickCount;
            m_ListDevices.Add(smDevice);
        }
        public SMDevice GetDeviceByName(string strName)
        {
            // First throws InvalidOperationException when no device has this serial number.
            return this.m_ListDevices.Where(x => x.SerialNumber == strName).First();
        }
        public static BLECommService Instance
        {
            get
            {
                return m_Instance.Value;
            }
        }
        public void OnStatusChanged(object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs state)
        {
            if (state.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
            {
                UpdateConnectionStatusEvent?.Invoke(true);
            }
            else if (state.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
            {
                UpdateConnectionStatusEvent?.Invoke(false);
            }

        }
        public async Task StartScanning()
        {
            // Any open connection is closed before scanning starts.
            if (SMDevice.LastConnectedDevice != null)
            {
               await SMDevice.LastConnectedDevice.CommComtext?.Disconnect();
            }
            ctsScanning = new CancellationTokenSource();
            ctScanning = ctsScanning.Token;

            // Re-enables the pruning timer that StopScanning turns off.
            this.m_TimerReScan.Enabled = true;

            CrossBluetoothLE.Current.Adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.LowLatency;

            CrossBluetoothLE.Current.Adapter.ScanTimeout = this.ScanTimeout;
            await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(new Guid[] { CommBLE.ServiceGUID }, ctScanning);
        }

        private async void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            if (AutoRestartScan)
            {
                await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(new Guid[] { CommBLE.ServiceGUID }, ctScanning);
            }
        }

        /// <summary>
        /// Called by CommBLE.Connect before connecting. Turning the timer off stops pruning and
        /// list updates while connected, and failures here are ignored.
        /// </summary>
        public async Task StopScanning()
        {
            
                try
                {
                    ctsScanning?.Cancel();
                    this.m_TimerReScan.Enabled = false;
                    await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
                }
                catch (Exception e)
                {
                }
        }

        private void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs result)
        {
            try
            {
                // Devices are keyed by name, so unnamed advertisements cannot be tracked.
                if (string.IsNullOrEmpty(result.Device.Name))
                {
                    return;
                }
                lock (this.m_ListDevices)
                {
                    if (result.Device.Name.StartsWith(SMDevice.SCAN_PREFIX_TOCHECK))
                    {
                        var device = m_ListDevices.FirstOrDefault(x => x.SerialNumber == result.Device.Name);
                        if (device == null)
                        {
                            //Found new Device
                            var manufacturerRecord = result.Device.AdvertisementRecords.Where(x => x.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ManufacturerSpecificData)?.FirstOrDefault();
                            // Null when the advertisement has no manufacturer-specific record.
                            byte[] customManufacturer = manufacturerRecord?.Data;

                            var commble = new CommBLE(result.Device.Id, result.Device);

                            var newSMDevice = new SMDevice(result.Device.Name, customManufacturer, commble);

                            this.m_DictDeviceNameLastSeenTicks[result.Device.Name] = System.Environment.TickCount;
                            this.m_ListDevices.Add(newSMDevice);
                        }
                        else
                        {
                            //update current ticks
                            this.m_DictDeviceNameLastSeenTicks[result.Device.Name] = System.Environment.TickCount;
                        }
                    }
                }
            }
            catch (Exception e) { }
        }

        private void TimerReScan_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.m_ListDevices)
            {
                foreach (var kvp in this.m_DictDeviceNameLastSeenTicks)
                {         
                    if (CrossBluetoothLE.Current.Adapter.ConnectedDevices.Where(x => x.Name == kvp.Key).FirstOrDefault() == null)
                    {
                        // Only a device that is not currently connected and has been silent for
                        // more than 10000 ms, which is 20 timer ticks, is removed.
                        if ((System.Environment.TickCount - kvp.Value) > 10000)
                        {
                        
                            this.m_DictDeviceNameLastSeenTicks.Remove(kvp.Key);
                            var smdevice = this.m_ListDevices.Where(x => x.SerialNumber == kvp.Key).First();
                            this.m_ListDevices.Remove(smdevice);
                            // Leaving right after Remove keeps the foreach from continuing over a
                            // changed dictionary. As a result, at most one device goes per tick,
                            // and no list event is raised on that tick.
                            return;
                        }
                    }
                }
                // Handlers receive the service's own list instance, invoked while the lock is
                // still held.
                OnDeviceEvent?.Invoke(this.m_ListDevices);
            }
        }


    }

}
