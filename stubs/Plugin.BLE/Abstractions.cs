// Stand-in for Plugin.BLE's abstractions: the contracts, event arguments, exceptions and extensions
// that the app calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { On, Off }
    public enum ScanMode { Balanced, LowLatency }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        IList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService : IDisposable
    {
        IDevice Device { get; }
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        byte[] Value { get; }
        event EventHandler<EventArgs.CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions
{
    public enum AdvertisementRecordType { ManufacturerSpecificData = 0xFF }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data) { Type = type; Data = data; }
        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }

    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect, bool forceBleTransport) { }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState) { NewState = newState; }
        public BluetoothState NewState { get; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message) { }
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class AdapterExtension
    {
        public static Task StartScanningForDevicesAsync(this Adapter adapter, CancellationToken cancellationToken)
        {
            return adapter.StartScanningForDevicesAsync(null, cancellationToken);
        }

        public static Task StartScanningForDevicesAsync(this Adapter adapter, Guid[] serviceUuids, CancellationToken cancellationToken)
        {
            return adapter.ScanAsync(serviceUuids, cancellationToken);
        }
    }
}
