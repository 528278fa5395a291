using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using RalraRex.Models;

namespace RalraRex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RunPage : ContentPage
	{
		public const int REG_START_MOTOR = 400;
		public const int REG_REVERSE_DIR = 453;
		public const int REG_SET_SPEED = 450;

		List<RegisterRecord> m_ListRR = null;

		CancellationTokenSource cts = null;
		CancellationToken ct;
		Task m_TaskRunMotor = null;

		int cntOKRX = 0;


		ConcurrentQueue<(RegisterRecord rr, string val, bool isHexFormat)> cqWrRequest = new ConcurrentQueue<(RegisterRecord rr, string val, bool isHexFormat)>();
		/// <summary>
		/// Order matters: index i selects both the label in lblsForRegisters and the case in
		/// SetReadRegisterValue, so all three must stay aligned.
		/// </summary>
		int[] registerNumsRd = new int[] { (int)Registers.REG_MOTOR_SPEED, (int)Registers.REG_MOTOR_TORQUE, (int)Registers.REG_SUPPLY };
		Label[] lblsForRegisters;


		

		public RunPage()
		{
			InitializeComponent();
			swStart.Toggled += SwStart_Toggled;
			swRevDirection.Toggled += SwRevDirection_Toggled;
			sliderSpeed.ValueChanged += SliderSpeed_ValueChanged;

			Title = "Running " + SMDevice.LastConnectedDevice.Description;

			lblsForRegisters = new Label[] { lblSpeed, lblTorque, lblSupplyVoltage };

		}

		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();

				// A fresh source on every appearance, since the previous one was cancelled when
				// the page disappeared.
				cts = new CancellationTokenSource();
				ct = cts.Token;

				m_ListRR = RegisterRecord.GetRecords();
			}
			catch(Exception ex)
			{
				DisplayAlertMainThread("Could not read register list for device control. Make sure it is provided with the application.");
				return;
			}
			try
			{
				// StartNew with an async delegate returns Task<Task>; Unwrap makes m_TaskRunMotor
				// finish only when the whole read/write loop ends, so awaiting it waits for the
				// loop.
				m_TaskRunMotor = Task.Factory.StartNew(FuncThreadRunMotor, ct, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

			}
			catch (Exception ex)
			{

			}
		}

		protected override async void OnDisappearing()
		{
			try
			{
				await OnBackButtonPressed();
			}
			catch(Exception e)
			{

			}

		}

		protected async Task<bool> OnBackButtonPressed()
		{
			// Cancel first so the loop sees the request, then await so it has stopped before the
			// page goes away.
			cts.Cancel();

			if(m_TaskRunMotor != null)
			{
				await m_TaskRunMotor;
			}
			return true;
		}



		private void SwStart_Toggled(object sender, ToggledEventArgs e)
		{
			RegisterRecord rr = null;
			try
			{
				string val = swStart.IsToggled ? "33" : "0";
				rr = m_ListRR.Where(x => x.RegAddress == REG_START_MOTOR).FirstOrDefault();
				WriteHelper(val, rr);
			}
			catch (Exception ex)
			{
			}

		}

		private void SwRevDirection_Toggled(object sender, ToggledEventArgs e)
		{
			RegisterRecord rr = null;
			try
			{
				string val = swRevDirection.IsToggled ? "-1" : "1";
				rr = m_ListRR.Where(x => x.RegAddress == REG_REVERSE_DIR).FirstOrDefault();
				WriteHelper(val, rr);
			}
			catch (Exception ex)
			{
			}
		}

		private void SliderSpeed_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			RegisterRecord rr = null;
			try
			{
				string val = ((int)sliderSpeed.Value).ToString();
				rr = m_ListRR.Where(x => x.RegAddress == REG_SET_SPEED).FirstOrDefault();
				WriteHelper(val, rr);
			}
			catch (Exception ex)
			{

			}
		}


		void WriteHelper(string sVal, RegisterRecord rr)
		{
			// Called from UI events; the background loop is the only consumer. Values are queued
			// as decimal text, not hex.
			cqWrRequest.Enqueue( (rr, sVal, false) );
			
		}

		/// <summary>
		/// Thread function to continously write and read register values
		/// Will first write any requested values, and read register values incrementally if there are no requests.
		/// Goes over each register in the added list - so the more registers read, the longer it takes to get new values for register reaside.  
		/// </summary>
		async Task FuncThreadRunMotor(object token)
		{
			CancellationToken ct = (CancellationToken)token;
			int i = 0;

			bool bConn = false;
			try
			{
				if (!SMDevice.LastConnectedDevice.CommComtext.IsConnected())
				{
					bConn = await SMDevice.LastConnectedDevice.CommComtext.Connect();
				}
				else
				{
					bConn = true;
				}

				if (bConn == false)
				{
					DisplayAlertMainThread("Could not connect to motor controller over bluetooth. Please check wiring and whether device is ready for connection");

					return;
				}
			}
			catch (Exception e)
			{
				DisplayAlertMainThread("Could not connect to motor controller over bluetooth. Please check wiring and whether device is ready for connection");

				return;
			}


			while (!ct.IsCancellationRequested)
			{
				if (ct.IsCancellationRequested)
					break;
				try
				{
					// Pending writes always take priority; a register is read only when no write
					// is queued.
					if (cqWrRequest.Count == 0)  // Nothing to write - do reads
					{
						RegisterRecord rr = m_ListRR.Where(x => x.RegAddress == registerNumsRd[i]).FirstOrDefault();
						if (await rr.ReadValueFromDevice(SMDevice.LastConnectedDevice, ct) == 0)
						{
							try
							{
								var val = rr.ValueLastRead;

								SetReadRegisterValue(i, val, rr);
							}
							catch (Exception e)
							{
							}
						}
						// Increment & wrap around list of register to be read - the more registers, the longer the loop 
						i++;
						// Keeps i within 0..Length-1 so reads cycle through the registers in turn.
						i = i % registerNumsRd.Length;
					}
					else
					{
						var w = cqWrRequest.TryDequeue(out var d);
						if (w == false)
							continue;
						if (w)
						{
							await d.rr.WriteValueToDevice(SMDevice.LastConnectedDevice, d.val, d.isHexFormat, ct);
						}
					}

					if (Device.RuntimePlatform == Device.iOS) 
					{
						// iOS is very picky about RX/TX timing
						Thread.Sleep(10);
					}
					else
					{
						Thread.Sleep(1);
					}

				}
				catch (Exception e)
				{
					// Go on with the next register after the pause a completed request takes
					i = (i + 1) % registerNumsRd.Length;
					Thread.Sleep(1);
				}
			}

		}

		/// <summary>
		/// Set and format the text box with register values
		/// </summary>
		void SetReadRegisterValue(int i, byte[] bytesRegs, RegisterRecord r)
		{
			// Reads complete off the UI thread, so label updates are posted to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					double val = r.GetValueByDouble(bytesRegs, false);
					switch (i)
					{
						// Register 202: REG_MOTOR_SPEED
						// This register is for reading the speed rpm value for the motor.
						case 0: // speed
							// Scales the raw value by 60/256 before display, e.g. raw 2560 gives
							// 2560 / 256 * 60 = 600, shown as "600".
							val = (val / 256.0) * 60.0;
							lblsForRegisters[0].Text = val.ToString("n0");
							break;

						//Register 203: REG_MOTOR_TORQUE
						//This register is for reading the torque for the motor.
						case 1: // Torque/tnm
							// Shown with two decimals, e.g. raw 12345 gives 12.345, displayed as
							// "12.35".
							val = val / 1000.0;

							lblsForRegisters[1].Text = val.ToString("n2");
							break;

						//Register 100: REG_SUPPLY
						//This register is for reading the supply voltage for the motor.
						case 2: // Bus volt
							// One decimal place, e.g. raw 2405 gives 24.05, displayed as "24.1" or
							// "24.0" depending on rounding.
							val = val / 100.0;
							lblsForRegisters[2].Text = val.ToString("n1");
							break;
					}

				}
				catch (Exception ex)
				{
				}
			});
		}

		void DisplayAlertMainThread(string msg)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await DisplayAlert("Error", msg, "OK");
			});
		}


	}
}
