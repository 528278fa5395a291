/*
 * Shows Bluetooth LE scan results in a grid whose first three rows are fixed headers, adding one
 * row per device with a running number, a serial-number button and a description. On appearing it
 * subscribes to the scanning service's device-list and connection events, on Android asks for
 * location permission and polls it every second, and then starts scanning unless Bluetooth is off.
 * Each device-list event adds rows for new serial numbers and removes rows whose serial is no
 * longer reported, with the grid edits queued to the main thread. Tapping a serial stops scanning,
 * stores the chosen device and opens the device info page; disappearing unsubscribes and disposes
 * the poll timer.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RalraRex.Models;
using RalraRex.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanResultPage : ContentPage
    {
        /// <summary>
        /// Permission poll timer, created only on Android and disposed once permission is granted
        /// or when the page disappears.
        /// </summary>
        System.Threading.Timer _timer;

        public ScanResultPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs as async void, so OnAppearing does not wait for the user's answer; the poll timer
        /// notices the outcome instead. Exceptions from the request are swallowed.
        /// </summary>
        private async void AskPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Permission Request", "This app needs to access device location for android BLE compliance. Please allow access for location.", "Ok");
                try
                {
                    //Request for permission from user in case user denied the permission
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        private void CheckPermissionStatusRepeatedly()
        {
            // Runs on a thread-pool thread each tick; on grant it queues a fresh scan start on the
            // main thread and disposes the timer so it stops ticking.
            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(async (b) =>
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status == PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Turn_BT_ON_StartScanning();
                        return;
                    });

                    _timer.Dispose();
                }
            });

            // First tick after 1000 ms, then every 1000 ms; the state string is only passed
            // through to the callback.
            _timer = new System.Threading.Timer(timerDelegate, "CheckPermissionStatusRepeatedly", 1000, 1000);
        }


        protected override void OnAppearing()
        {
            BLECommService.Instance.OnDeviceEvent += UpdateDevicesOnGrid;
            BLECommService.Instance.UpdateConnectionStatusEvent += StateChanged;
            if (Device.RuntimePlatform == Device.Android)
            {
                AskPermission();
                CheckPermissionStatusRepeatedly();
            }

            // Runs on every platform, so on Android a scan starts before permission is known and
            // is restarted by the poll once it is granted.
            Turn_BT_ON_StartScanning();
        }

        protected override void OnDisappearing()
        {
            BLECommService.Instance.OnDeviceEvent -= UpdateDevicesOnGrid;
            BLECommService.Instance.UpdateConnectionStatusEvent -= StateChanged;
            // Null-conditional because the timer is only created on Android.
            _timer?.Dispose();
        }

        private async void Turn_BT_ON_StartScanning()
        {
            try
            {
                // When Bluetooth is off the user is only told and nothing is scanned; the grid is
                // cleared before a new scan so rows from an earlier scan do not linger.
                if (CrossBluetoothLE.Current.State == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
                {
                    await DisplayAlert("Alert", "Please turn on bluetooth hardware manually.", "OK");
                    return;
                }
                ClearDevicesInGrid();
                await BLECommService.Instance.StartScanning();
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", "Could not start scanning for devices: " + e.Message, "OK");
            }
        }

        private void ClearDevicesInGrid()
        { 
            // Rows 0 to 2 are headers and are kept; the ToList snapshot lets children be removed
            // while matching.
            for (int a = 3; a < gridScanDevList.RowDefinitions.Count; a++)
            {
                foreach (View viewChild in gridScanDevList.Children.ToList()
                    .Where(child => Grid.GetRow(child) == a))
                {
                    gridScanDevList.Children.Remove(viewChild);
                }
            }
            // Always removes index 3, so with 6 rows the loop runs for 6, 5 and 4 and leaves the 3
            // header rows.
            for (int i = gridScanDevList.RowDefinitions.Count; i > 3; i--)
            {
                gridScanDevList.RowDefinitions.RemoveAt(3);
            }
        }

        /// <summary>
        /// Connection state false stops scanning; true restarts it, which also clears the listed
        /// devices.
        /// </summary>
        private async void StateChanged(bool state)
        {
            if (!state)
            {
                await BLECommService.Instance.StopScanning();
            }
            else
            {
                Turn_BT_ON_StartScanning();
            }
        }

        /// <summary>
        /// May be raised off the main thread. The lock serialises overlapping calls of this
        /// handler, but the adds and removes themselves are queued to the main thread, so
        /// AddDeviceGUI repeats its existence check there. Any exception is swallowed.
        /// </summary>
        private void UpdateDevicesOnGrid(IEnumerable<SMDevice> list_smds)
        {
            try
            {
                lock (gridScanDevList)
                {
                    foreach (var smd in list_smds)
                    {
                        if (!DeviceByNameExists(smd))
                        {
                            AddDeviceGUI(smd);
                        }
                    }

                    foreach (string add in GetAlreadyAdded())
                    {
                        // Serial numbers are matched exactly; a listed serial missing from the new
                        // list has its row removed.
                        if (list_smds.Where(d => d.SerialNumber.Equals(add)).Count() == 0)
                        {
                            RemoveDeviceGUI(add);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        private void AddDeviceGUI(SMDevice smd)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A second add for the same serial may already have been queued before the first
                // one ran.
                if (DeviceByNameExists(smd)) return;
                gridScanDevList.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // Row count minus the three headers numbers the devices from 1: the first device
                // row has index 3, the count becomes 4, so the label reads "1".
                Label lblNR = new Label { Text = (gridScanDevList.RowDefinitions.Count - 3).ToString(), VerticalTextAlignment = TextAlignment.Center };
                Grid.SetRow(lblNR, gridScanDevList.RowDefinitions.Count - 1);
                Grid.SetColumn(lblNR, 0);
                gridScanDevList.Children.Add(lblNR);

                Button bttnSer = new Button { Text = smd.SerialNumber, VerticalOptions = LayoutOptions.Center };
                {
                    bttnSer.Clicked += BttnSer_Clicked;
                    Grid.SetRow(bttnSer, gridScanDevList.RowDefinitions.Count - 1);
                    Grid.SetColumn(bttnSer, 1);
                    gridScanDevList.Children.Add(bttnSer);
                }

                Label lblDesc = new Label { Text = smd.Description, VerticalTextAlignment = TextAlignment.Center };
                Grid.SetRow(lblDesc, gridScanDevList.RowDefinitions.Count - 1);
                Grid.SetColumn(lblDesc, 2);
                gridScanDevList.Children.Add(lblDesc);
            });
        }

        private List<string> GetAlreadyAdded()
        {
            List<string> resp = new List<string>();
            // Only prefixed buttons below the header rows count as listed devices.
            foreach (var bt in gridScanDevList.Children.OfType<Button>().Where(c => c.Text.StartsWith(SMDevice.SCAN_PREFIX_TOCHECK) && Grid.GetRow(c) > 2))
            {
                resp.Add(bt.Text);
            }
            return resp;
        }

        private void RemoveDeviceGUI(string serialnumber)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // If the row is already gone, no button matches and nothing changes.
                    var button = this.gridScanDevList.Children.OfType<Button>().FirstOrDefault(c => c.Text == serialnumber);
                    if (button == null)
                    {
                        return;
                    }
                    int row = Grid.GetRow(button);
                    var viewChildren = gridScanDevList.Children.ToList().Where(child => Grid.GetRow(child) == row);
                    foreach (var viewChild in viewChildren)
                    {
                        gridScanDevList.Children.Remove(viewChild);
                    }
                    // After removing the row, every child below moves up one row and the column 0
                    // number labels made in AddDeviceGUI are renumbered: a label moving from row 5
                    // to row 4 reads "2".
                    gridScanDevList.RowDefinitions.RemoveAt(row);
                    foreach (var viewChild in gridScanDevList.Children.Where(child => Grid.GetRow(child) > row))
                    {
                        Grid.SetRow(viewChild, Grid.GetRow(viewChild) - 1);
                        if (Grid.GetColumn(viewChild) == 0) ((Label)viewChild).Text = (Grid.GetRow(viewChild) - 2).ToString();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private bool DeviceByNameExists(SMDevice device)
        {
            bool resp = false;
            // Matches any button in the grid whose text equals the serial number.
            if (gridScanDevList.Children.OfType<Button>().FirstOrDefault(bttn => bttn.Text == device.SerialNumber) != null)
            {
                resp = true;
            }
            return resp;
        }

        private async void BttnSer_Clicked(object sender, EventArgs e)
        {
            // Scanning stops first; the button text is the serial number, used to look the device
            // up and keep it in LastConnectedDevice before the info page is pushed.
            await BLECommService.Instance.StopScanning();
            SMDevice.LastConnectedDevice = BLECommService.Instance.GetDeviceByName((sender as Button).Text);
            await Navigation.PushAsync(new DeviceInfoPage());
        }
    }
}
