/*
 * Shows a grid of device registers that a background loop keeps refreshing, and sends the user's
 * edits back to the device. The constructor loads the register records and builds one grid row per
 * record. OnAppearing starts the loop. The loop connects if needed, then steps through the
 * records, reading each one and posting its text to the row's entries on the main thread. When
 * write requests are waiting in the queue, the loop writes one of them instead of reading. The
 * queue is filled by the entries' Completed events. OnDisappearing cancels the token and waits for
 * the loop to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Concurrent;
using RalraRex.Models;

namespace RalraRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistersPage : ContentPage
    {
        /// <summary>
        /// A new source is created on every OnAppearing, so the page can poll again after an
        /// earlier cancel.
        /// </summary>
        CancellationTokenSource cts;
        CancellationToken ct;

        Task m_TaskUpdateRegs;

        List<RegisterRecord> m_ListRR = new List<RegisterRecord>();

        /// <summary>
        /// Each tuple holds a list index into m_ListRR, the raw typed text, and whether that text
        /// is hex. The UI thread enqueues and the polling loop dequeues.
        /// </summary>
        ConcurrentQueue<(int,string,bool)> cqWrRequest = new ConcurrentQueue<(int,string,bool)>();

        int cntOKRX;

        public RegistersPage()
        {
            InitializeComponent();

            // The order of this list defines the mapping between list index and grid row that the
            // reads and writes below depend on.
            m_ListRR = RegisterRecord.GetRecords();

            PopulateRegistersOnGrid(m_ListRR);

            this.Title += ", " + SMDevice.LastConnectedDevice.Description;
        }

        protected override void OnAppearing()
        {
            try
            {
                cts = new CancellationTokenSource();
                ct = cts.Token;

                base.OnAppearing();

                // StartNew with an async delegate returns Task<Task>. Unwrap yields the task that
                // finishes only when the whole loop ends, which is what OnBackButtonPressed
                // awaits. ct is passed both as the loop's state argument and as the start token.
                m_TaskUpdateRegs = Task.Factory.StartNew(FuncThreadReadWriteRegs, ct, ct, TaskCreationOptions.LongRunning | TaskCreationOptions.HideScheduler, TaskScheduler.Default).Unwrap();
            }
            catch (Exception) { return; }
        }

        /// <summary>
        /// This is async void, so any failure of the awaited shutdown is swallowed here.
        /// </summary>
        protected override async void OnDisappearing()
        {
            try { await OnBackButtonPressed(); }
            catch (Exception) { return; }
        }

        protected async Task<bool> OnBackButtonPressed()
        {
            // Cancelling first lets the loop leave at its next check, and any read or write in
            // progress receives the same token.
            cts.Cancel();

            // The task stays null if OnAppearing threw before starting it.
            if (m_TaskUpdateRegs != null) await m_TaskUpdateRegs;

            return true;
        }

        async Task FuncThreadReadWriteRegs(object token)
        {
            CancellationToken ct = (CancellationToken)token;
            bool bRet = false;

            try
            {
                if (!SMDevice.LastConnectedDevice.CommComtext.IsConnected())
                    bRet = await SMDevice.LastConnectedDevice.CommComtext.Connect();
                else
                    bRet = true;

                if (!bRet)
                {
                    DisplayAlertMainThread("Failed to connect to device. Aborting.");
                    return;
                }

                // The activity indicator is hidden only after a connection exists. If connecting
                // fails, the indicator stays and an alert is shown.
                Dispatcher.BeginInvokeOnMainThread(() => { acInd.IsRunning = false; acInd.IsVisible = false; });

                while (!ct.IsCancellationRequested)
                {
                    for (int n = 0; n < m_ListRR.Count; n++)
                    {
                        if (ct.IsCancellationRequested) break;

                        // Writes take priority and use up the read slot of register n. For
                        // example, with two writes queued when n is 3, registers 3 and 4 are not
                        // read in this pass, and reading resumes at 5.
                        if (cqWrRequest.Count == 0)
                        {
                            SmResult resp = await m_ListRR[n].ReadValueFromDevice(SMDevice.LastConnectedDevice, ct);

                            if (resp == SmResult.RESULT_OK)
                            {
                                // A failed grid update is ignored so that polling continues.
                                try { AssignValueInGrid(n); }
                                catch (Exception) { }
                            }
                        }
                        else
                        {
                            if (cqWrRequest.TryDequeue(out var tplReq))
                                await m_ListRR[tplReq.Item1].WriteValueToDevice(SMDevice.LastConnectedDevice, tplReq.Item2, tplReq.Item3, ct);
                        }

                        // This is a short pause between device accesses, 10 ms on iOS and 1 ms
                        // elsewhere.
                        if (Device.RuntimePlatform == "iOS") Thread.Sleep(10);
                        else Thread.Sleep(1);
                    }
                }
            }
            catch (Exception) 
            { DisplayAlertMainThread("Failed to get value of register"); return; }
        }

        void AssignValueInGrid(int i)
        {
            // The lock is held only while the update is posted. The lambda itself runs later on
            // the main thread.
            lock (gridRegs)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Record i is drawn at grid row i + 1, and column 3 holds the decimal or
                        // string value. The update is skipped while the user is focused on the
                        // entry or has text selected, so typing is not overwritten. First throws
                        // if no such entry exists, and the catch below absorbs that.
                        Entry t = (Entry)gridRegs.Children.Where(x => (Grid.GetRow(x) == i + 1 && Grid.GetColumn(x) == 3)).First();
                        if (t.SelectionLength == 0 && !t.IsFocused) t.Text = m_ListRR[i].GetValueByString(false);

                        t = (Entry)gridRegs.Children.Where(x => (Grid.GetRow(x) == i + 1 && Grid.GetColumn(x) == 4)).First();
                        if (t.SelectionLength == 0 && !t.IsFocused) t.Text = m_ListRR[i].GetValueByString(true);

                    }
                    catch (Exception) { }
                });
            }
        }

        void DisplayAlertMainThread(string msg)
        {
            // DisplayAlert has to run on the main thread, so the call is posted there from the
            // background loop.
            Device.BeginInvokeOnMainThread( async () =>
            {
                await DisplayAlert("Error", msg, "OK");
            });
        }

        void PopulateRegistersOnGrid(List<RegisterRecord> rr)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                for (int n = 0; n < rr.Count; n++)
                {
                    // One auto-height row is added per record. The controls are placed at the
                    // record's SerNo, so SerNo must equal list index + 1 for reads and writes to
                    // find their row.
                    gridRegs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                    Label l1 = new Label();
                    l1.Text = rr[n].RegAddress.ToString();
                    l1.VerticalTextAlignment = TextAlignment.Center;
                    l1.LineBreakMode = LineBreakMode.TailTruncation;

                    Grid.SetRow(l1, rr[n].SerNo);
                    Grid.SetColumn(l1, 0);
                    gridRegs.Children.Add(l1);

                    Label l2 = new Label();
                    l2.Text = rr[n].Name;
                    l2.VerticalTextAlignment = TextAlignment.Center;
                    l2.LineBreakMode = LineBreakMode.TailTruncation;

                    Grid.SetRow(l2, rr[n].SerNo);
                    Grid.SetColumn(l2, 1);
                    gridRegs.Children.Add(l2);

                    Label l3 = new Label();
                    l3.Text = rr[n].DataType;
                    l3.VerticalTextAlignment = TextAlignment.Center;
                    l3.LineBreakMode = LineBreakMode.TailTruncation;

                    Grid.SetRow(l3, rr[n].SerNo);
                    Grid.SetColumn(l3, 2);
                    gridRegs.Children.Add(l3);

                    Entry ent = new Entry
                    {
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                        IsTextPredictionEnabled = false,
                    };
                    // Completed fires when the user confirms input, and only then is a write
                    // queued.
                    ent.Completed += TxtDecimal_Completed;

                    Grid.SetRow(ent, rr[n].SerNo);
                    Grid.SetColumn(ent, 3);   // value in decimal / string
                    gridRegs.Children.Add(ent);

                    Entry ent2 = new Entry
                    {
                        Text = "",
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                        IsTextPredictionEnabled = false,
                    };
                    ent2.Completed += TxtHex_Completed;

                    Grid.SetRow(ent2, rr[n].SerNo);
                    Grid.SetColumn(ent2, 4);    // value in hex
                    gridRegs.Children.Add(ent2);
                }
             });
        }

        private void TxtHex_Completed(object sender, EventArgs e)
        {
            WriteRegs_EnqueueRequest(sender as Entry, true);
        }

        private void TxtDecimal_Completed(object sender, EventArgs e)
        {
            WriteRegs_EnqueueRequest(sender as Entry, false);
        }

        void WriteRegs_EnqueueRequest(Entry entry, bool isHexFormat)
        {
            try
            {
                // This undoes the +1 used when placing rows. For example, an entry in grid row 4
                // maps to m_ListRR[3].
                int nRow = Grid.GetRow(entry) - 1;

                // Empty text is never queued. Other text goes to the loop unchanged, together with
                // its format flag.
                if (!string.IsNullOrEmpty(entry.Text)) cqWrRequest.Enqueue((nRow, entry.Text, isHexFormat));
            }
            catch (Exception) { return; }
        }
    }
}
