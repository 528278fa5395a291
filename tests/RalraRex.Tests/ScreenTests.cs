using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RalraRex.Models;
using RalraRex.Views;
using Xamarin.Forms;
using Xunit;
using static RalraRex.Tests.Phone;

namespace RalraRex.Tests
{
    public class ScreenTests
    {
        [Fact]
        public async Task ScanListsNumberedMotorsWhoseNameStartsWithS()
        {
            var app = Start();
            // Waiting for the second motor means the first has been listed too.
            Listed(app, "SM-TEST-2");
            var rows = OnMain(() => Rows(Field<Grid>(Current(app), "gridScanDevList")));

            Assert.Contains("1 | SM-TEST-1 | Test One", rows);
            Assert.Contains("2 | SM-TEST-2 | Test Two", rows);
            // A motor whose name does not start with S is never listed.
            Assert.DoesNotContain(rows, r => r.Contains("XY-NOT"));
            Assert.Contains("ALERT Permission Request: This app needs to access device location", Printed);
            Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location));
        }

        [Fact]
        public void DropsAGoneMotorAndScansAgainWhenBluetoothIsBackOn()
        {
            var closed = Start();
            Listed(closed, "SM-GONE");
            OnMain(Current(closed).SendDisappearing); // the phone closes the app's screen and starts it anew
            var app = Start();
            Listed(app, "SM-GONE");
            Motor("SM-GONE").InRange = false;
            // Up to 20 s for the scan to notice the motor is gone.
            Until(() => !Rows(Field<Grid>(Current(app), "gridScanDevList")).Any(r => r.Contains("SM-GONE")), 20000);
            var numbers = OnMain(() => Rows(Field<Grid>(Current(app), "gridScanDevList"))).Skip(2).Select(r => r.Split(" | ")[0]);
            // The remaining motors are numbered again from 1 with no gap.
            Assert.Equal(Enumerable.Range(1, numbers.Count()).Select(n => n.ToString()), numbers);
            // The closed page's list is left as it was.
            Assert.Contains(OnMain(() => Rows(Field<Grid>(Current(closed), "gridScanDevList"))), r => r.Contains("SM-GONE"));

            OnMain(() => CrossBluetoothLE.Current.State = BluetoothState.Off);
            int mark = Printed.Length;
            app = Start();
            // Only what was printed since this start counts.
            Assert.Contains("ALERT Alert: Please turn on bluetooth hardware manually. [OK]", Printed.Substring(mark));

            Motor("SM-GONE").InRange = true;
            OnMain(() => CrossBluetoothLE.Current.State = BluetoothState.On);
            Listed(app, "SM-GONE");

            OnMain(() => { Current(app).SendAppearing(); Thread.Sleep(2500); }); // the main thread busy past several scan updates
            Listed(app, "SM-GONE");
            var serials = OnMain(() => Field<Grid>(Current(app), "gridScanDevList").Children.OfType<Button>().Select(b => b.Text).ToList());
            // Overlapping scan updates must not list one motor twice.
            Assert.Equal(serials.Distinct(), serials);
        }

        [Fact]
        public void ConnectShowsTheMotorsDetailsAndGoesBack()
        {
            var app = Start();
            var page = Open(app, "SM-TEST-1");

            Assert.Equal("Connection Established", Field<Label>(page, "lblConnStatus").Text);
            Assert.Equal("Test One", Field<Label>(page, "lblDeviceDecription").Text);
            Assert.Equal("TESTMODEL", Field<Label>(page, "lblDevicModelName").Text);
            Assert.Equal("SM-TEST-1", Field<Label>(page, "lblDeviceSerialNumber").Text);
            Assert.Equal("1.3", Field<Label>(page, "lblDevicFWRev").Text);
            Assert.True(Field<Button>(page, "bttnViewRegs").IsEnabled);

            OnMain(Field<Button>(page, "bttnDeviceGoBack").SendClicked);
            Until(() => Current(app) is ScanResultPage);
            Open(app, "SM-TEST-1"); // within a second of the list showing again
            Thread.Sleep(1200); // the list's permission check, gone with it, scans no more and keeps the motor connected
            Assert.Contains(CrossBluetoothLE.Current.Adapter.ConnectedDevices, d => d.Name == "SM-TEST-1");
            GoBack(app);
        }

        [Fact]
        public void ConnectFailsOutOfRangeAndRefusesAMotorWithoutModbusAddress()
        {
            var app = Start();
            var far = Listed(app, "SM-FAR");
            Motor("SM-FAR").InRange = false;
            int mark = Printed.Length;
            OnMain(far.SendClicked);
            // The page opens anyway and reports the failure.
            Until(() => Current(app) is DeviceInfoPage page && Field<Label>(page, "lblConnStatus").Text == "Connection Failed");
            Assert.Contains("ALERT Error in connecting to device: Could not connect to device", Printed.Substring(mark));
            Motor("SM-FAR").InRange = true;
            var failed = Current(app);
            // the page shows again with no firmware revision and fetches it anew: Go Back waits for that fetch
            Assert.Same(failed, OnMain(() => { failed.SendAppearing(); Field<Button>(failed, "bttnDeviceGoBack").SendClicked(); return Current(app); }));
            Until(() => Current(app) is ScanResultPage);
            GoBack(app);

            var info = Open(app, "SM-ZERO");
            const string refused = "ALERT Error: Valid MODBUS address not provided by Voltrix Device. Aborting [OK]";
            mark = Printed.Length;
            OnMain(Field<Button>(info, "bttnRunMotor").SendClicked);
            // Run Motor refuses a motor whose Modbus address is 0 and shows this alert.
            Until(() => Printed.Substring(mark).Contains(refused));
            mark = Printed.Length;
            var grid = Field<Grid>(info, "gridDeviceInfo");
            // Swiping up is the other way to run the motor; it is refused the same way.
            OnMain(() => grid.GestureRecognizers.Single().SendSwiped(grid, SwipeDirection.Up));
            Until(() => Printed.Substring(mark).Contains(refused));
            // Both refusals leave the details page showing.
            Assert.Same(info, Current(app));
            GoBack(app);
        }

        [Fact]
        public void RegistersShowLiveValuesAndWriteEnteredOnes()
        {
            var app = Start();
            OnMain(Field<Button>(Open(app, "SM-TEST-1"), "bttnViewRegs").SendClicked);
            Until(() => Current(app) is RegistersPage);
            var grid = Field<Grid>(Current(app), "gridRegs");
            int row = RegisterRecord.GetRecords().FindIndex(r => r.RegAddress == 400) + 1;
            Entry Cell(int column) => grid.Children.OfType<Entry>().Single(e => Grid.GetRow(e) == row && Grid.GetColumn(e) == column);
            void Enter(int column, string text) => OnMain(() => { Cell(column).Text = text; Cell(column).SendCompleted(); });

            // Values show in decimal and hex: 259 is 0103, 2400 is 0960.
            Until(() => Rows(grid).Contains("2 | REG_VER_FIRMWARE | uns16 | 259 | 0103")
                && Rows(grid).Contains("10 | REG_MODEL_NAME | string | TESTMODEL | ")
                && Rows(grid).Contains("100 | REG_SUPPLY | uns16 | 2400 | 0960"));
            LeavesAndComesBack(Current(app), "m_TaskUpdateRegs");

            // Column 3 takes decimal, column 4 hex: "2A" writes 42.
            Enter(3, "1234");
            Until(() => Register("SM-TEST-1", 400) == 1234 && Rows(grid).Contains("400 | REG_MODE | uns16 | 1234 | 04D2"));
            Enter(4, "2A");
            Until(() => Register("SM-TEST-1", 400) == 42);
            // An emptied entry writes nothing, so the live value shows again.
            Enter(3, "");
            // Registers[399] is register 400.
            Motor("SM-TEST-1").Registers[399] = 7;
            Until(() => Rows(grid).Contains("400 | REG_MODE | uns16 | 7 | 0007"));

            OnMain(() => ((NavigationPage)app.MainPage).PopAsync());
            GoBack(app);
        }

        [Fact]
        public void RunMotorWritesStartReverseAndSpeedAndShowsReadings()
        {
            var app = Start();
            OnMain(Field<Button>(Open(app, "SM-TEST-2"), "bttnRunMotor").SendClicked);
            Until(() => Current(app) is RunPage);
            var page = Current(app);
            Until(() => Field<Label>(page, "lblSpeed").Text == "240" && Field<Label>(page, "lblTorque").Text == "0.15"
                && Field<Label>(page, "lblSupplyVoltage").Text == "24.0");
            LeavesAndComesBack(page, "m_TaskRunMotor");

            OnMain(() => Field<Switch>(page, "swStart").IsToggled = true);
            // Start on writes 33 to the mode register, off writes 0.
            Until(() => Register("SM-TEST-2", 400) == 33);
            OnMain(() => Field<Switch>(page, "swStart").IsToggled = false);
            Until(() => Register("SM-TEST-2", 400) == 0);
            OnMain(() => Field<Switch>(page, "swRevDirection").IsToggled = true);
            // Reverse stores -1 as 0xFFFF in register 453; forward stores 1.
            Until(() => Register("SM-TEST-2", 453) == 0xFFFF);
            OnMain(() => Field<Switch>(page, "swRevDirection").IsToggled = false);
            Until(() => Register("SM-TEST-2", 453) == 1);
            OnMain(() => Field<Slider>(page, "sliderSpeed").Value = 1000);
            // The speed is 32 bits, high word in 450 and low word in 451.
            Until(() => Register("SM-TEST-2", 450) == 0 && Register("SM-TEST-2", 451) == 1000);

            GoBack(app);
        }

        /// <summary>The page's loop runs while it is shown, and ends when the page goes away and comes back before the loop looks.</summary>
        static void LeavesAndComesBack(Page page, string loopTask)
        {
            var loop = Field<Task>(page, loopTask);
            Assert.False(loop.IsCompleted);
            // Both in one main-thread call, so the loop never sees the page hidden.
            OnMain(() => { page.SendDisappearing(); page.SendAppearing(); });
            // The old loop still has to end while the page shows again.
            Until(() => loop.IsCompleted);
        }
    }
}
