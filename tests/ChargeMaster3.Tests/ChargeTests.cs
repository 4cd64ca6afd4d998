using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

namespace ChargeMaster3.Tests
{
	public class ChargeTests
	{
		/// <summary>A charge-data reply of channel 0 at charger time t, in state s.</summary>
		static byte[] Data(int t, int s)
		{
			// Time is sent high byte first. 0x2EE0 = 12000, 0x07D0 = 2000, 150, 30 and 0x0FA0 =
			// 4000 are the values the readouts show as 12.00 V, 2.0 A, 150 mAh, 30 ℃ and 4.00 V
			// per cell.
			return Charger.Reply(0x55, 0, 0, 0, s, t >> 8, t & 0xFF, 0x2E, 0xE0, 0x07, 0xD0, 0, 150, 0, 30,
				0, 0, 0x0F, 0xA0, 0x0F, 0xA0, 0x0F, 0xA0);
		}

		static App Charging()
		{
			App app = new App();
			app.Connected();
			app.Charge.comboBox_1Battype.SelectedIndex = 0;
			app.Charge.colorSlider_1SetCell.Value = 3;
			// 20 steps of 0.1 A give 2000 mA, 0x07D0 in the sent command; the discharge value 10
			// gives 1000 mA, 0x03E8.
			app.Charge.colorSlider_1SetCurrent.Value = 20;
			app.Charge.colorSlider_1SetDisCurrent.Value = 10;
			app.Charge.colorSlider_1SerRepeakCount.Value = 2;
			app.Charge.button_1Start.PerformClick();
			// Start is done once the charger has received command 0x05 for channel 0.
			Ui.WaitFor(() => app.Charger.Last(0x05, 0) != null);
			return app;
		}

		[Fact]
		public void StartSendsTheParametersSetOnTheScreen()
		{
			Ui.Run(() =>
			{
				using (App app = Charging())
				{
					byte[] q = app.Charger.Last(0x05, 0);
					Assert.Equal(new byte[] { 0, 0x0F, 22, 0x05, 0, 0, 0, 3, 0, 0x07, 0xD0, 0x03, 0xE8, 1, 10, 0, 4,
						0x25, 0x80, 0x31, 0x38, 0, 0, 2 }, q.Take(24));
					byte sum = 0;
					// Byte addition wraps, so the checksum is the sum of bytes 3 to 23 modulo 256;
					// two 0xFF bytes follow it.
					for (int i = 3; i < 24; i++) sum += q[i];
					Assert.Equal(new byte[] { sum, 0xFF, 0xFF }, q.Skip(24).Take(3));
					// After Start the charger is polled with 0x55 for channel 0.
					Ui.WaitFor(() => app.Charger.Commands().Contains("55/0"));

					app.Press("label_SystemMain");
					// While a channel charges the screens can't be changed, so the charge screen
					// stays shown.
					Assert.Same(app.Charge, app.Shown);
				}
			});
		}

		[Fact]
		public void ChargeDataFillsTheReadoutsAndTheGraphAcrossATimeRestart()
		{
			Ui.Run(() =>
			{
				using (App app = Charging())
				{
					byte[] next = null;
					// Exchange hands each reply to one request only; the other polls get no
					// answer.
					app.Charger.Answer = q => q[3] == 0x55 && q[5] == 0 ? Interlocked.Exchange(ref next, null) : null;
					PointPairList voltage = (PointPairList)app.Charge.zedGraphControl1.GraphPane.CurveList[1].Points;
					// Time 3 after 5 is a restart. The graph goes on at X 4 instead of going back,
					// giving 0, 3 and 4.
					foreach (int t in new[] { 2, 5, 3 })
					{
						int count = voltage.Count;
						next = Data(t, 1);
						Ui.WaitFor(() => voltage.Count == count + 1);
					}
					Assert.Equal(new double[] { 0, 3, 4 }, voltage.Select(p => p.X));
					Assert.Equal(12.0, voltage[2].Y);
					Assert.Equal("Time:00:00:01", app.Charge.label_1DispalyTime.Text);
					Assert.Equal("Current:2.0 A", app.Charge.label_1DisplayCurrent.Text);
					Assert.Equal("Voltage:12.00V", app.Charge.label_1DispalyVoltage.Text);
					Assert.Equal("Capacity:150 mAh", app.Charge.label_1DisplayCapacity.Text);
					Assert.Equal("Temperature:30 ℃", app.Charge.label_1DisplayTemperature.Text);
					Assert.Equal("4.00 V", app.Charge.label_1Cell3.Text);
				}
			});
		}

		[Fact]
		public void ErrorAndFinishAreShownAndStopResets()
		{
			Ui.Run(() =>
			{
				using (App app = Charging())
				{
					// States from 128 up are errors; 128 + 2 shows as a connection break.
					byte[] next = Data(2, 128 + 2);
					app.Charger.Answer = q => q[3] == 0x55 && q[5] == 0 ? Interlocked.Exchange(ref next, null) : null;
					Ui.WaitFor(() => app.Charge.label_1Err.Text == "Err: Connection Break");
					Assert.Equal(System.Drawing.Color.Red, app.Charge.label_1Err.ForeColor);
					// State 4 shows as finished.
					next = Data(6, 4);
					Ui.WaitFor(() => app.Charge.label_1Err.Text == " FINISH!");
					Assert.Equal(System.Drawing.Color.Green, app.Charge.label_1Err.ForeColor);

					// Stop sends 0xFE for channel 0, clears the readouts and graph, and sets
					// getStatusFlag as no channel charges.
					app.Charge.button_1Stop.PerformClick();
					Ui.WaitFor(() => app.Charger.Last(0xFE, 0) != null);
					Assert.Equal("Time:00:00:00", app.Charge.label_1DispalyTime.Text);
					Assert.Equal("Voltage:0.0V", app.Charge.label_1DispalyVoltage.Text);
					Assert.Equal(0, app.Charge.zedGraphControl1.GraphPane.CurveList[0].Points.Count);
					Assert.True(ChargeData.getStatusFlag);
					app.Press("label_SystemMain");
					Assert.Same(app.System, app.Shown);
				}
			});
		}

		[Fact]
		public void StartWithoutAChargerSaysCheckTheConnector()
		{
			Ui.Run(() =>
			{
				// Without a charger, Start gives the connector message instead of sending.
				using (App app = new App(false))
				{
					app.Charge.button_2Start.PerformClick();
					Assert.Equal(new[] { "error,check USB connector!" }, Ui.Messages);
				}
			});
		}
	}
}
