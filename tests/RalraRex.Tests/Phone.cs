// Acting as the phone does: the tests' motors file, the console where alerts land, and work on the
// app's main thread.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Plugin.BLE;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalraRex.Tests
{
    static class Phone
    {
        static readonly StringWriter log = new StringWriter();
        static TextWriter console;

        /// <summary>
        /// Runs when the test assembly loads, so BLE_MOTORS is set before any test starts the app.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("BLE_MOTORS", Path.Combine(AppContext.BaseDirectory, "test-motors.txt"));
            ThreadPool.SetMinThreads(16, 16); // the test runner blocks pool threads, the app's requests time out after 200 ms
            // Alerts are printed from app threads while tests read the log, hence the synchronized
            // writer.
            console = TextWriter.Synchronized(log);
            Console.SetOut(console);
        }

        public static string Printed
        {
            // The synchronized writer locks itself while writing, so this read never lands
            // mid-write.
            get { lock (console) return log.ToString(); }
        }

        /// <summary>
        /// Blocks until the action has run on the main thread; a throw there surfaces here.
        /// </summary>
        public static void OnMain(Action action) => Device.InvokeOnMainThreadAsync(action).Wait();

        public static T OnMain<T>(Func<T> func)
        {
            T result = default;
            OnMain(() => { result = func(); });
            return result;
        }

        public static void Until(Func<bool> condition, int ms = 5000)
        {
            var clock = Stopwatch.StartNew();
            // The condition reads UI state, so it is checked on the main thread every 20 ms.
            while (!OnMain(condition))
            {
                if (clock.ElapsedMilliseconds > ms)
                    Assert.Fail("Timed out waiting for the app");
                Thread.Sleep(20);
            }
        }

        public static App Start()
        {
            var app = OnMain(() => new App());
            OnMain(app.MainPage.SendAppearing);
            Thread.Sleep(1200); // the scan page's permission check starts scanning anew after a second
            return app;
        }

        public static Page Current(App app) => ((NavigationPage)app.MainPage).CurrentPage;

        public static T Field<T>(Page page, string name)
        {
            // Reads a page's private field by name; the name must match the field exactly.
            return (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        /// <summary>
        /// One string per grid row, cells joined by " | " in column order; other views give empty
        /// cells.
        /// </summary>
        public static string[] Rows(Grid grid)
        {
            return grid.Children.GroupBy(Grid.GetRow).OrderBy(r => r.Key)
                .Select(r => string.Join(" | ", r.OrderBy(Grid.GetColumn).Select(v => (v as Label)?.Text ?? (v as Button)?.Text ?? (v as Entry)?.Text)))
                .ToArray();
        }

        public static Button Listed(App app, string motor)
        {
            var grid = Field<Grid>(Current(app), "gridScanDevList");
            Until(() => grid.Children.OfType<Button>().Any(b => b.Text == motor));
            return OnMain(() => grid.Children.OfType<Button>().First(b => b.Text == motor));
        }

        public static Views.DeviceInfoPage Open(App app, string motor)
        {
            OnMain(Listed(app, motor).SendClicked);
            Until(() => Current(app) is Views.DeviceInfoPage);
            var page = (Views.DeviceInfoPage)Current(app);
            Until(() => Field<Button>(page, "bttnRunMotor").IsEnabled);
            return page;
        }

        public static void GoBack(App app)
        {
            OnMain(() => ((NavigationPage)app.MainPage).PopToRootAsync());
            // As in Start, gives the list page's permission check time to scan again.
            Thread.Sleep(1200);
        }

        public static Motor Motor(string name) => CrossBluetoothLE.Current.Adapter.Motors.Single(m => m.Name == name);

        /// <summary>
        /// Register numbers count from 1, the motor's array from 0.
        /// </summary>
        public static int Register(string motor, int number) => Motor(motor).Registers[number - 1];
    }
}
