/*
 * Drives the main window through the App harness and its simulated charger, checking three paths a
 * user takes. The first is choosing a stored program for channel 2 and starting it. The second is
 * reading the machine ID on the help screen. The third is opening the logo link through a fake
 * browser registered in a private registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ChargeMaster3.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void ProgramChosenForChannel2IsShownAndStarted()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					app.Connected();
					app.Press("label_ProgramMain");
					ProgramWindow programs = app.Get<ProgramWindow>("proForm");
					ListBox list = App.Field<ListBox>(programs, "listBox_Program");
					list.SelectedIndex = list.FindString("NiMH");
					// Index 1 is the second entry, channel 2, so the program's values should land
					// only in the "_2" controls and in slot 1 of ChargeData.
					App.Field<ComboBox>(programs, "comboBox_Channel").SelectedIndex = 1;
					App.Field<Button>(programs, "button_Select").PerformClick();

					Assert.Same(app.Charge, app.Shown);
					Assert.Equal(4, app.Charge.comboBox_2Battype.SelectedIndex);
					Assert.Equal(6, app.Charge.colorSlider_2SetCell.Value);
					Assert.Equal(12, app.Charge.colorSlider_2SetCurrent.Value);
					Assert.Equal(3, app.Charge.colorSlider_2SetRepeakCount.Value);
					Assert.Equal(1200, ChargeData.Cur[1]);
					// Slot 0 of ChargeData.Type staying 0 shows that channel 1 was left alone.
					Assert.Equal(0, ChargeData.Type[0]);

					app.Charge.button_2Start.PerformClick();
					Ui.WaitFor(() => app.Charger.Last(0x05, 1) != null);
					byte[] q = app.Charger.Last(0x05, 1);
					// Bytes 6..12 of the start frame hold 4 (battery type index), 6 (cells), then
					// 0x04B0 = 1200, the same value as ChargeData.Cur[1]. After that comes 0x01F4
					// = 500.
					Assert.Equal(new byte[] { 4, 6, 0, 0x04, 0xB0, 0x01, 0xF4 }, new[] { q[6], q[7], q[8], q[9], q[10], q[11], q[12] });
					// Byte 23 carries the repeak count set by the slider.
					Assert.Equal(3, q[23]);
				}
			});
		}

		[Fact]
		public void HelpShowsTheMachineIdOfTheChargersReply()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					app.Connected();
					app.Press("label_HelpMain");
					Label machine = App.Field<Label>(app.Get<HelpWindow>("helpForm"), "label_Machine");
					// bytes 2..16 of the reply, then their two's-complement sum
					Assert.Contains("Machine ID: 3130303132330100000100010a0100cb", machine.Text);
					Assert.Contains("Core type: 100123", machine.Text);
				}
			});
		}

		[Fact]
		public void LogoOpensTheSiteInTheRegisteredBrowser()
		{
			Ui.Run(() =>
			{
				// A fresh GUID-named directory keeps the fake browser and its output file apart
				// from other runs.
				string dir = Path.Combine(Path.GetTempPath(), "logo" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				string browser = Path.Combine(dir, "browser"), opened = Path.Combine(dir, "opened");
				// The script writes its arguments to "opened", so the test reads exactly what the
				// app passed to the browser.
				File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > " + opened + "\n");
				Process.Start("chmod", "+x " + browser).WaitForExit();
				// Mono keeps its registry in files under this path, so the handler written next
				// stays inside the temp directory.
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
				Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command").SetValue("", browser + " -- \"%1\"");
				using (App app = new App(false))
				{
					app.Press("label_Logo");
					Ui.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
					Assert.Equal("-- https://www.charger-vendor.example/\n", File.ReadAllText(opened));

					File.Delete(opened);
					// Quoting the browser path must still split the executable from "-url" and the
					// URL.
					Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command").SetValue("", "\"" + browser + "\" -url \"%1\"");
					app.Press("label_Logo");
					Ui.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
					Assert.Equal("-url https://www.charger-vendor.example/\n", File.ReadAllText(opened));

					Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree("http");
					// With the http key gone, this press only has to return without an exception.
					app.Press("label_Logo");      // no browser registered: nothing opens
				}
			});
		}
	}
}
