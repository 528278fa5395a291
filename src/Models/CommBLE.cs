/*
 * Adapts one BLE peripheral to ICommInterface, sending request frames on one characteristic and
 * collecting response frames from notifications on another. Connect stops scanning, connects,
 * looks up the service and both characteristics, and subscribes to notifications, so it must
 * succeed before any write. Before each send, the request's first byte is stored as the expected
 * response code. The notification handler feeds incoming bytes through a FrameDetector, queues
 * complete frames, and signals an event when a frame starting with that code arrives.
 * WriteGetResponse waits on that event or the caller's token, then picks a valid frame from the
 * queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Exceptions;
using RalraRex.Services;
using Xamarin.Forms;

namespace RalraRex.Models
{
    public class CommBLE : ICommInterface
    {
        public static readonly Guid ServiceGUID = new Guid("AB7ECA9D-2B7B-4E36-94BF-337175ABB27A");
        public static readonly Guid WriteCharacterisicGUID = new Guid("1B0DB01D-B448-44F1-BFB0-FD4B2F38B358");
        public static readonly Guid ReadCharacterisicGUID = new Guid("E44B7CE0-C157-484D-A95C-1BC59BFBE79A");

        private readonly Guid m_Guid = Guid.Empty;

        private IDevice m_Device = null;

        IService m_IService = null;
        ICharacteristic m_CRead = null;
        ICharacteristic m_CWrite = null;

        CancellationTokenSource ctsConnect = null;
        CancellationTokenSource ctsDisconnect = null;
        CancellationToken ctConnect, ctDisconnect;

         
        /// <summary>
        /// Null while no response is awaited, and frames detected then are dropped rather than
        /// queued. It is shared with the notification handler, which clears it once the matching
        /// frame arrives.
        /// </summary>
        private byte? m_bExpectedRespCode = null;
        ConcurrentQueue<byte[]> m_CQRespBytes = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Keeps partial-frame state between notifications, so a frame split across several
        /// notifications is still assembled.
        /// </summary>
        FrameDetector m_FD = new FrameDetector();
        AutoResetEvent m_RespRxEvent = new AutoResetEvent(false);

        public CommBLE(Guid guid, IDevice device)
        {
            this.m_Guid = guid;
            this.m_Device = device;
        }

        async Task<bool> ICommInterface.Connect()
        {
            bool bResult = false;
            try
            {
                await BLECommService.Instance.StopScanning();

                // Cancels itself after 5000 ms, bounding both the connect and the service lookup
                // that share this token.
                ctsConnect = new CancellationTokenSource(5000);
                ctConnect = ctsConnect.Token;

                ConnectParameters cp = new ConnectParameters(false, true);
                await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(m_Device,cp, ctConnect);

                m_IService = await m_Device.GetServiceAsync(ServiceGUID, ctConnect);
                m_CRead = await m_IService.GetCharacteristicAsync(ReadCharacterisicGUID);
                m_CWrite = await m_IService.GetCharacteristicAsync(WriteCharacterisicGUID);

               
                // Success requires both characteristics to be found; otherwise the method returns
                // false without disconnecting.
                if ((m_Device != null) && (m_CRead != null) && (m_CWrite != null))
                {
                  
                    await m_CRead.StartUpdatesAsync();
                    // The handler is attached after updates start, and incoming frames arrive only
                    // through it.
                    m_CRead.ValueUpdated += OnGetNotificationFromBLE;
                    // Requests a 100-byte MTU; the granted size is not checked.
                    await m_Device.RequestMtuAsync(100);
                    
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                // Timeout cancellations and lookup failures all end here as false.
                bResult = false;
            }
            return bResult;
        }


        async Task<bool> ICommInterface.Disconnect()
        {
            try
            {
                ctsDisconnect = new CancellationTokenSource(5000);
                ctDisconnect = ctsDisconnect.Token;

                // Aborts a connect that may still be in progress.
                ctsConnect?.Cancel();

                if (m_Device != null)
                {
                    try
                    {
                        await m_CRead?.StopUpdatesAsync();
                    }
                    catch (Exception ex)  //some device does not support stop updates after disconnect so exception happen
                    {

                    }

                    // On Android and iOS the adapter disconnect is used and m_Device is kept, so a
                    // later Connect can reuse it. Elsewhere the service and device are disposed
                    // and m_Device is cleared, after which IsConnected returns false.
                    if((Device.RuntimePlatform == "Android") ||
                       Device.RuntimePlatform == "iOS")
                    {
                        
                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(m_Device);
                    }
                    else
                    {
                        //Clean up if run under other platform
                        try
                        {
                            m_IService.Dispose();
                        }
                        catch(Exception ex) { }
                        try
                        {
                            m_IService.Device.Dispose();
                        }
                        catch (Exception ex) { }

                        m_Device = null;
                    }

                }
                await Task.Delay(5);
                return true;
            }
            catch(Exception e)
            {
                m_Device = null;
                return false;
            }
        }

        async Task<bool> ICommInterface.Write(byte[] bytesWr, CancellationToken ct)
        {
            bool result = false;
            // Drops frames left from earlier exchanges so they cannot be taken as this write's
            // response.
            RXPacketUtil.EmptyConcurrentQueue(ref m_CQRespBytes);

            // Responses are matched by a first byte equal to the request's first byte; an empty
            // bytesWr throws here.
            m_bExpectedRespCode = bytesWr[0];
            m_RespRxEvent.Reset();

            await Task.Factory.StartNew(async () =>
              {
                  // Only the transmit result is returned. A response to this write may still be
                  // queued, but it is not waited for.
                  result = await TXPacketUtil.TxPacketAsync(bytesWr, m_CWrite, ct);
              }, ct, TaskCreationOptions.None, TaskScheduler.Default).Unwrap();

            return result;
        }
        async Task<(SmResult, byte[])> ICommInterface.WriteGetResponse(byte[] bytesWr, CancellationToken ctWrite)
        {
            SmResult smr = SmResult.RESULT_ERROR;
            byte[] bytesResponse = null;

            RXPacketUtil.EmptyConcurrentQueue(ref m_CQRespBytes);

            m_bExpectedRespCode = bytesWr[0];

            m_RespRxEvent.Reset();

            int nIdx = -1;
            try
            {
                await Task.Factory.StartNew(async () =>
                  {
                      await TXPacketUtil.TxPacketAsync(bytesWr, m_CWrite, ctWrite);
                  }, ctWrite, TaskCreationOptions.None, TaskScheduler.Default).Unwrap();
            }
            catch (Exception ex)
            {
                // Any transmit failure, including cancellation of ctWrite, is reported as a
                // transmit timeout, and the wait is skipped.
                smr = SmResult.RESULT_BLE_TX_TIMEOUT;
            }

            if (smr != SmResult.RESULT_BLE_TX_TIMEOUT)
            {
                try
                {
                    nIdx = await Task.Factory.StartNew(() =>
                    {
                        // Index 0 means the matching frame arrived, and index 1 means ctWrite was
                        // cancelled. The wait blocks a whole thread, hence LongRunning.
                        return WaitHandle.WaitAny(new WaitHandle[] { m_RespRxEvent, ctWrite.WaitHandle });

                    }, ctWrite, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    if (nIdx != 0)
                        smr = SmResult.RESULT_BLE_RX_TIMEOUT;

                }
                catch (Exception e)
                {
                    smr = SmResult.RESULT_BLE_RX_TIMEOUT;
                }

                if (nIdx == 0 && smr != SmResult.RESULT_BLE_RX_TIMEOUT)
                {
                    // Takes frames in arrival order until one passes RXPacketUtil.IsResponseValid
                    // for the request's first byte and has 1 in its second byte. If none passes,
                    // the result stays RESULT_ERROR and the last dequeued frame is still returned.
                    while (m_CQRespBytes.Count > 0)
                    {
                        m_CQRespBytes.TryDequeue(out bytesResponse);
                        if (RXPacketUtil.IsResponseValid(bytesWr[0], bytesResponse) &&
                            bytesResponse[1] == 1)
                        {
                            smr = SmResult.RESULT_OK;
                            break;
                        }

                    }
                }
            }

            return (smr, bytesResponse);
        }

        private void OnGetNotificationFromBLE(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs obj)
        {
            var value = obj.Characteristic.Value;
            // Each byte goes through the detector, so one notification may complete several frames
            // or none.
            for (int i = 0; i < value.Length; ++i)
            {
                DetectorState detectorState = m_FD.Detect(value[i]);
                if (detectorState.IsDetected &&
                     m_bExpectedRespCode.HasValue)
                {
                    m_CQRespBytes.Enqueue(detectorState.ParsedBytes);
                    // The first frame with the expected code clears that code and releases the
                    // waiter, so later frames in the same exchange are no longer queued.
                    if (m_bExpectedRespCode == detectorState.ParsedBytes[0])
                    {
                        m_bExpectedRespCode = null;
                        m_RespRxEvent.Set();

                    }
                }
            }
        }

        bool ICommInterface.IsConnected()
        {
            bool bConnected = false;
            
            // Checks the adapter's current list of connected devices by device Id.
            if( m_Device != null && CrossBluetoothLE.Current.Adapter.ConnectedDevices.ToList().Where(x=>x.Id == this.m_Device.Id).FirstOrDefault() != null)
            {
                bConnected = true;
            }

            return bConnected;
        }
    }
}
