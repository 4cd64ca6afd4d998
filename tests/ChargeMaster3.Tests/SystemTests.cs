/*
 * Tests the System screen and the firmware update against the simulated charger, whose Answer hook
 * can replace or patch replies. The settings tests check the values read into the sliders, the
 * 0x11 write for each channel and the order of the version queries. The Bootloader class plays the
 * update protocol, and PickHexFile prepares a four-byte Intel HEX image for it. The last test
 * calls the private ConvertToBin method through reflection to check where data is placed and which
 * inputs are refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ChargeMaster3.Tests
{
	public class SystemTests
	{
		[Fact]
		public void SettingsFillTheScreenAndSendWritesBothChannels()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					app.Connected();
					app.Press("label_SystemMain");
					SystemWindow s = app.System;
					Assert.True(s.switchButton_1SetKeyBeep.Value);
					Assert.False(s.switchButton_1SetBuzzer.Value);
					Assert.Equal(200, s.colorSlider_1SetCutCapacity.Value);
					Assert.Equal(10, s.colorSlider_1SetCutTime.Value);       // minimums raised: 5 min, 0, 3, 1
					Assert.Equal(1, s.colorSlider_1SetCycRestTime.Value);
					Assert.Equal(10, s.colorSlider_1DCInputLow.Value);
					Assert.Equal(3, s.colorSlider_2SetNiMHDetalV.Value);
					Assert.Equal(150, s.colorSlider_2SetACMaxPower.Value);

					// 120 goes out as 12, the byte written in the channel-1 frame.
					s.colorSlider_1SetCutTime.Value = 120;
					s.switchButton_2SetBuzzer.Value = true;
					s.button_1SendTodevice.PerformClick();
					Ui.WaitFor(() => Ui.Messages.Contains("Send Data OK!"));
					// keys, unit 1 as read, 20000 mAh, tens of minutes, 50 ℃, rest, DC, NiMH, NiCd, AC, temperature cut
					Assert.Equal(new byte[] { 1, 0, 1, 1, 1, 0x4E, 0x20, 12, 50, 1, 10, 3, 7, 250, 1 },
						app.Charger.Last(0x11, 0).Skip(6).Take(15));
					// The channel-2 frame differs in its buzzer byte, switched on above, and in
					// its own cut-time and AC values, the latter 150 from
					// colorSlider_2SetACMaxPower.
					Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 0x4E, 0x20, 1, 50, 1, 10, 3, 7, 150, 1 },
						app.Charger.Last(0x11, 1).Skip(6).Take(15));
				}
			});
		}

		[Fact]
		public void LoadAndCheckVersionAskTheChargerAgain()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					app.Connected();
					app.Press("label_SystemMain");
					// Wraps the standard replies and patches single bytes, so the test can tell
					// the patched value apart from the default.
					app.Charger.Answer = q =>
					{
						byte[] r = app.Charger.Standard(q);
						if (r != null && r[1] == 0x5A) r[12] = 60;     // cut temperature
						if (r != null && r[1] == 0x57) r[14] = 3;      // version 1.03
						return r;
					};
					app.System.button_2LoadFromDevice.PerformClick();
					Ui.WaitFor(() => Ui.Messages.Contains("Load Data OK!"));
					// Every 0x5A reply is patched whatever its channel, so both channels' sliders
					// must read 60.
					Assert.Equal(60, app.System.colorSlider_1SetCutTemp.Value);
					Assert.Equal(60, app.System.colorSlider_2SetCutTemp.Value);

					// Clearing under the list's lock leaves Commands() with only the traffic
					// caused by Check Version.
					lock (app.Charger.Received) app.Charger.Received.Clear();
					app.System.button_CheckVersion.PerformClick();
					Ui.WaitFor(() => app.System.label_Version.Text == "Version: 1.03" && app.Charger.Commands().Contains("57/1"));
					// The expected order is both 0x5F requests, channel 0 then 1, followed by both
					// 0x57 requests.
					Assert.Equal(new[] { "5F/0", "5F/1", "57/0", "57/1" }, app.Charger.Commands().Take(4));
				}
			});
		}

		/// <summary>Plays the charger's firmware update: keeps the image and checks its sum.</summary>
		class Bootloader
		{
			/// <summary>
			/// Image is sized by command 1 from q[4..5]. Sum is the big-endian value in q[6..9].
			/// </summary>
			public byte[] Image;
			public uint Sum;
			/// <summary>
			/// at and left are the write position and the bytes still expected for the current
			/// block, both set by command 2.
			/// </summary>
			int at, left;
			/// <summary>
			/// Set by command 0x0F carrying 0x88 in q[3], and never cleared.
			/// </summary>
			bool on;

			public byte[] Answer(byte[] q, Charger charger)
			{
				if (q[1] == 0x0F && q[3] == 0x88) on = true;
				// Until then every frame gets the ordinary reply. Afterwards replies are 65-byte
				// frames.
				if (!on) return charger.Standard(q);
				byte[] r = new byte[65];
				switch (q[1])
				{
					case 0: r[2] = 1; r[3] = r[4] = r[5] = 0x55; return r;
					// Echoing the first 33 bytes acknowledges the image header.
					case 1: Image = new byte[q[4] << 8 | q[5]]; Sum = (uint)(q[6] << 24 | q[7] << 16 | q[8] << 8 | q[9]); Array.Copy(q, r, 33); return r;
					case 2: at = q[4] << 8 | q[5]; left = q[6] << 8 | q[7]; Array.Copy(q, r, 8); r[8] = 1; return r;
					// Each data frame carries up to 31 bytes from q[2..32], and left stops the
					// copy at the block's end. Data frames get no reply.
					case 3: for (int i = 2; i < 33 && left > 0; i++, left--) Image[at++] = q[i]; return null;
					// The byte sum of the whole image is compared with the announced Sum, and r[2]
					// is 1 on a match, 0 otherwise.
					case 4: r[1] = 4; r[2] = (byte)(Image.Sum(b => b) == Sum ? 1 : 0); return r;
				}
				return null;
			}
		}

		/// <summary>Waits for the charger, shows the System screen and picks a HEX file of 4 bytes.</summary>
		static Bootloader PickHexFile(App app)
		{
			app.Connected();
			app.Press("label_SystemMain");
			// The file name is what later shows as "Version:B6_V3.05".
			string hex = Path.Combine(Path.GetTempPath(), "B6_V3.05.hex");
			// Intel HEX records: upper address 0x0800, four data bytes 01 02 03 04 at 0x4000, then
			// end of file.
			File.WriteAllText(hex, ":020000040800F2\n:0440000001020304EE\n:00000001FF\n");
			App.Field<OpenFileDialog>(app.System, "openFileDialog_Hex").FileName = hex;
			return new Bootloader();
		}

		[Fact]
		public void FirmwareUpdateSendsTheHexImage()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					Bootloader boot = PickHexFile(app);
					app.Charger.Answer = q => boot.Answer(q, app.Charger);
					// Starting only once no status reply is pending keeps ordinary traffic out of
					// the update exchange.
					Ui.WaitFor(() => !app.Get<bool>("waitAck"));      // no status reply outstanding
					app.System.button_Updata.Enabled = true;
					app.System.button_Updata.PerformClick();
					// The flag is set during the click itself, before any reply arrives.
					Assert.True(ChargeData.updating);
					Ui.WaitFor(() => Ui.Messages.Contains("Upgrade Complete"), 60);

					Assert.Equal(1024, boot.Image.Length);
					Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF }, boot.Image.Take(5));
					// 1+2+3+4 = 10, plus 1020 padding bytes of 0xFF each: 10 + 1020 × 255.
					Assert.Equal((uint)(10 + 1020 * 255), boot.Sum);
					Assert.Equal("Version:B6_V3.05", app.System.label_Version.Text);
					Assert.False(ChargeData.updating);
					Assert.True(app.System.button_1SendTodevice.Enabled);
				}
			});
		}

		[Fact]
		public void FirmwareUpdateStopsWhenTheChargerFallsSilentOrRefusesTheSum()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					Bootloader boot = PickHexFile(app);
					// Giving no reply to command 1 must end the update with "start updata err1"
					// and re-enable the buttons.
					app.Charger.Answer = q => q[1] == 1 ? null : boot.Answer(q, app.Charger);
					app.System.button_Updata.Enabled = true;
					app.System.button_Updata.PerformClick();
					Ui.WaitFor(() => !ChargeData.updating, 60);
					Assert.Equal(new[] { "start updata err1" }, Ui.Messages);
					Assert.True(app.System.button_1SendTodevice.Enabled);

					// Bumping q[2] corrupts the first byte of each data frame before it is stored.
					// The image sum then fails, and the update ends with "get result err2".
					app.Charger.Answer = q => { if (q[1] == 3) q[2]++; return boot.Answer(q, app.Charger); };
					app.System.button_Updata.Enabled = true;
					app.System.button_Updata.PerformClick();
					Ui.WaitFor(() => !ChargeData.updating, 60);
					Assert.Equal(new[] { "start updata err1", "get result err2" }, Ui.Messages);
					Assert.True(app.System.button_CheckVersion.Enabled);
				}
			});
		}

		[Fact]
		public void NotAHexFileSaysErrHexAndReleasesTheScreen()
		{
			Ui.Run(() =>
			{
				using (App app = new App())
				{
					app.Connected();
					app.Press("label_SystemMain");
					string text = Path.Combine(Path.GetTempPath(), "notes.txt");
					File.WriteAllText(text, "not a hex file\n");
					App.Field<OpenFileDialog>(app.System, "openFileDialog_Hex").FileName = text;
					app.System.button_Updata.Enabled = true;
					app.System.button_Updata.PerformClick();
					// Text with no HEX records fails at once, inside the click.
					Assert.Equal("Err hex", Ui.Messages[0]);
					Assert.False(ChargeData.updating);
					Assert.True(app.System.button_CheckVersion.Enabled);
				}
			});
		}

		[Fact]
		public void ConvertToBinPlacesDataFromTheBaseAndRefusesAddressesBelowIt()
		{
			Ui.Run(() =>
			{
				using (App app = new App(false))
				{
					// Invokes the private instance ConvertToBin on the main window with the HEX
					// text and casts its result to the image bytes.
					Func<string, byte[]> convert = hex => (byte[])typeof(MainWindow).GetMethod("ConvertToBin",
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app.Window, new object[] { hex });
					byte[] image = convert(":020000040800F2\n:02440A00AABBCC\n");
					// Address 0x440A lies 0x40A past 0x4000, so AA and BB sit at indexes 0x40A and
					// 0x40B. The untouched neighbours read 0xFF.
					Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB, 0xFF }, image.Skip(0x40A - 1).Take(4));
					Assert.Equal(2048, app.Get<int>("max_add"));
					Assert.True(app.Get<bool>("FileLoaded"));

					// 0x3FFE lies below 0x4000, so the file is refused and FileLoaded is cleared.
					convert(":020000040800F2\n:023FFE00AABBCC\n");
					Assert.Equal("Not STM32 Hex File", Ui.Messages.Last());
					Assert.False(app.Get<bool>("FileLoaded"));

					convert(":020000040802F0\n:02400000010203\n");      // past the 128 KiB buffer
					convert("");
					convert(":020000040800F2\n:044000000102030G04EE\n");
					// The first conversion adds no message. The rest give one message each, in
					// call order.
					Assert.Equal(new[] { "Not STM32 Hex File", "hex length Err!", "Err hex", "Err hex" }, Ui.Messages);
				}
			});
		}
	}
}
