/*
 * Shows the last connected device's details and, when the page first appears, connects to it and
 * reads its MODBUS address, firmware revision and model name, then enables the buttons for the
 * registers and run screens. A cancellation token source and a completion flag are shared between
 * the fetch in OnAppearing and every navigation path. Each way off the page cancels the token,
 * then polls every 10 ms until the flag shows the fetch has finished. Results from GetData reach
 * the labels, buttons and alerts through main-thread dispatches.
 */
using RalraRex.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalraRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Recreated on each OnAppearing; its token ct goes to WriteGetResponse in GetData, and
        /// every way off the page cancels it.
        /// </summary>
        CancellationTokenSource cts;
        CancellationToken ct;
        /// <summary>
        /// Set false before connecting and true on every outcome of the connect-and-fetch block,
        /// including failure and exceptions; the navigation wait loops spin on it.
        /// </summary>
        bool bCompletedFetch = false;

        public DeviceInfoPage()
        {
            // Constructor
            InitializeComponent();
            bttnDeviceGoBack.Clicked += BttnDeviceGoBack_Clicked;
            bttnViewRegs.Clicked += BttnViewRegs_Clicked;
            bttnRunMotor.Clicked += BttnRunMotor_Clicked;
            SwipeGestureRecognizer swipeGestureRecognizer = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Up
            };
            swipeGestureRecognizer.Swiped += OnSwiped;
            gridDeviceInfo.GestureRecognizers.Add(swipeGestureRecognizer);
            // Both stay disabled until GetData finishes its address and model-name reads
            // successfully.
            bttnViewRegs.IsEnabled = false;
            bttnRunMotor.IsEnabled = false;
            // Reads SMDevice.LastConnectedDevice directly, so that device must be set before this
            // page is constructed.
            lblDeviceDecription.Text = SMDevice.LastConnectedDevice.Description;
            lblDeviceSerialNumber.Text = SMDevice.LastConnectedDevice.SerialNumber;
        }

        protected async override void OnAppearing()
        {
            try
            {
                // A fresh source is needed because the previous one may already have been
                // cancelled when the page was left.
                cts = new CancellationTokenSource();
                ct = cts.Token;
                base.OnAppearing();
                // An empty firmware label marks data not yet fetched, so coming back from a pushed
                // page does not reconnect; if GetData fails before UpdateFwRevModelName runs, the
                // label stays empty and the next appearance retries.
                if (String.IsNullOrEmpty(lblDevicFWRev.Text))
                {
                    bCompletedFetch = false;
                    if (await SMDevice.LastConnectedDevice.CommComtext.Connect())
                    {
                        lblConnStatus.Text = "Connection Established";
                        await GetData();
                        // Set whether GetData returned true or false.
                        bCompletedFetch = true;
                    }
                    else
                    {
                        lblConnStatus.Text = "Connection Failed";
                        bCompletedFetch = true;
                        // The flag is already true here, so a handler waiting to navigate is not
                        // held up while this alert is open.
                        await DisplayAlert("Error in connecting to device", "Could not connect to device, check if Bluetooth is ON", "OK");
                    }
                }
            }
            catch (Exception e)
            {
                // Releases any waiting navigation handler even when the connect or fetch throws.
                bCompletedFetch = true;
                await DisplayAlert("Error occured in starting up current screen", e.ToString(), "OK");
            }
        }

        protected override async void OnDisappearing()
        {
            try
            {
                cts.Cancel();
                // Passes at once if no fetch is running; otherwise waits for the cancelled fetch
                // to unwind.
                while (!bCompletedFetch)
                {
                    await Task.Delay(10);
                }

            }
            catch (Exception e)
            {
                await DisplayAlert("Error occured in navigation away from current screen", e.ToString(), "OK");
            }
        }

        /// <summary>
        /// Uses the same cancel-and-wait sequence, then returns true.
        /// </summary>
        protected async Task<bool> OnBackButtonPressed()
        {
            // ref: https://forums.xamarin.com/discussion/11410/show-an-alert-after-back-button-clicked-page-must-not-go-back
            cts.Cancel();
            while (!bCompletedFetch)
            {
                await Task.Delay(10);
            }
            return true;
        }

        async void BttnViewRegs_Clicked(object sender, EventArgs e)
        {
            await GotoRegsScreen();
        }

        async void BttnRunMotor_Clicked(object sender, EventArgs e)
        {
            // An address of 0 counts as invalid; an alert is shown and the page stays put without
            // cancelling anything.
            if (SMDevice.LastConnectedDevice.ModbusAddress == 0)
            {
                DisplayAlertMainThread("Valid MODBUS address not provided by Voltrix Device. Aborting");
                return;
            }
            cts.Cancel();
            while (!bCompletedFetch)
            {
                await Task.Delay(10);
            }

            await Navigation.PushAsync(new RunPage());
        }

        /// <summary>
        /// An upward swipe on the grid takes the same path as the registers button.
        /// </summary>
        async void OnSwiped(object sender, SwipedEventArgs e)
        {
            await GotoRegsScreen();
        }

        async Task GotoRegsScreen()
        {
            if (SMDevice.LastConnectedDevice.ModbusAddress == 0)
            {
                DisplayAlertMainThread("Valid MODBUS address not provided by Voltrix Device. Aborting");
                return;
            }
            cts.Cancel();
            while (!bCompletedFetch)
            {
                await Task.Delay(10);
            }

            await Navigation.PushAsync(new RegistersPage());
        }

        private async void BttnDeviceGoBack_Clicked(object sender, EventArgs e)
        {
            // From here: https://forums.xamarin.com/discussion/18353/canceling-an-async-task-requested-by-backbutton-in-xamarin-forms
            cts.Cancel(); // cancel an async task on navigation back to the main page
            while (!bCompletedFetch)
            {
                await Task.Delay(10);
            }
            // Returns to the root page rather than popping a single level.
            await Navigation.PopToRootAsync(); // Go back to the main screen
        }

        // Note that we cannot BLE commuication from the main thread.
        async Task<bool> GetData()
        {
            // Kept as "Error" if the firmware read fails while the model-name read succeeds.
            string strFwRev = "Error";
            try
            {
                // Get MODBUS address
                byte[] txdata = TXPacketUtil.GetBytes_GetModbusAddresses();
                (SmResult tRes, byte[] trxArray) = await SMDevice.LastConnectedDevice.CommComtext.WriteGetResponse(txdata, ct);
                if (tRes == SmResult.RESULT_OK)
                {
                    // Searches the response from index 2 through the last index for the first
                    // valid address.
                    byte bAddress = SMDevice.GetFirstValidAddress(trxArray, 2, trxArray.Length - 1);
                    SMDevice.LastConnectedDevice.ModbusAddress = bAddress;
                }
                else
                {
                    DisplayAlertMainThread("Could not get MODBUS addresses information over bluetooth after connecting");
                    return false;
                }

                (SmResult hRes, UInt16 u16FwRev) = await SMDevice.LastConnectedDevice.Get16((int)Registers.REG_VER_FIRMWARE);
                if (hRes == SmResult.RESULT_OK)
                {
                    byte MajorVer, MinorVer;
                    // For example 0x0A12 gives major 0x0A and minor 0x12, shown as "A.12"; hex
                    // digits are not zero-padded, so 0x0105 shows as "1.5".
                    MajorVer = (byte)(u16FwRev >> 8);
                    MinorVer = (byte)(u16FwRev & 0xFF);
                    strFwRev = MajorVer.ToString("X") + "." + MinorVer.ToString("X");
                }

                (SmResult mRes, string strModelName) = await SMDevice.LastConnectedDevice.GetString((int)Registers.REG_MODEL_NAME);
                if (mRes == SmResult.RESULT_OK)
                {
                    UpdateFwRevModelName(strFwRev, strModelName);
                }
                else
                {
                    // A failed model-name read overwrites both labels, discarding any firmware
                    // revision already read.
                    UpdateFwRevModelName("Error", "Error");
                    return false;
                }
            }
            catch (Exception)
            {
                DisplayAlertMainThread("Could not get device information over bluetooth after connecting");
                return false;
            }

            // Looks good, enable the next two buttons
            Device.BeginInvokeOnMainThread(() =>
            {
                bttnViewRegs.IsEnabled = true;
                bttnRunMotor.IsEnabled = true;
            });
            return true;
        }

        void UpdateFwRevModelName(string fw, string model)
        {
            // Dispatched to the main thread because GetData's device communication may finish on
            // another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblDevicFWRev.Text = fw;
                lblDevicModelName.Text = model;
            });
        }

        void DisplayAlertMainThread(string msg)
        {
            // Queued without being awaited, so the caller continues or returns before the alert is
            // dismissed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Error", msg, "OK");
            });
        }
    }
}
