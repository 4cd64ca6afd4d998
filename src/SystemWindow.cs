/*
 * Builds the system settings screen for both channels and links each switch and slider to one
 * ChargeData array entry through a Setting object in its Tag. User changes flow through
 * Setting_Changed into ChargeData, scaled, unless initflag marks that MainWindow is filling the
 * controls. Send, Load and Check Version only set request flags in ChargeData, reset soldId and
 * ask the owner through StartTimer1 to run timer1, which does the exchange. The firmware update
 * reads the chosen HEX file and hands its text to myupdatafirme, with the screens locked unless
 * timer3enable is set by then.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Stubs;

namespace ChargeMaster3
{
	public delegate void StartMinFormTimer(bool start);
	public delegate void UpdataFirme(string HexFile);

	/// <summary>
	/// System screen: the charger's settings of both channels, Send and Load, the version check
	/// and the firmware update.
	/// </summary>
	public class SystemWindow : Form
	{
		public event StartMinFormTimer StartTimer1;
		public event UpdataFirme myupdatafirme;

		public bool usbon = false;          //a charger is connected
		public bool initflag = false;       //set while MainWindow fills the controls at connection
		public bool timer3enable = false;   //the firmware update is running

		public SwitchButton switchButton_1SetKeyBeep, switchButton_2SetKeyBeep;
		public SwitchButton switchButton_1SetBuzzer, switchButton_2SetBuzzer;
		public SwitchButton switchButton_1SetCutCapacity, switchButton_2SetCutCapacity;
		public SwitchButton switchButton_1SetCutTime, switchButton_2SetCutTime;
		public SwitchButton switchButton_1SetCutTemp, switchButton_2SetCutTemp;
		public ColorSlider colorSlider_1SetCutCapacity, colorSlider_2SetCutCapacity;
		public ColorSlider colorSlider_1SetCutTime, colorSlider_2SetCutTime;
		public ColorSlider colorSlider_1SetCutTemp, colorSlider_2SetCutTemp;
		public ColorSlider colorSlider_1SetCycRestTime, colorSlider_2SetCycRestTime;
		public ColorSlider colorSlider_1DCInputLow, colorSlider_2DCInputLow;
		public ColorSlider colorSlider_1SetNiMHDetalV, colorSlider_2SetNiMHDetalV;
		public ColorSlider colorSlider_1SetNiCDDetalV, colorSlider_2SetNiCDDetalV;
		public ColorSlider colorSlider_1SetACMaxPower, colorSlider_2SetACMaxPower;
		public Button button_1SendTodevice, button_2SendTodevice;
		public Button button_1LoadFromDevice, button_2LoadFromDevice;
		public Button button_CheckVersion, button_OpenHex, button_Updata;
		public ProgressBar progressBarX_Updata;
		public Label label_Version;
		private OpenFileDialog openFileDialog_Hex;

		/// <summary>
		/// The ChargeData entry that a switch or slider shows, and the label beside a slider.
		/// </summary>
		private class Setting
		{
			/// <summary>
			/// The ChargeData array itself, taken when the control is built; Setting_Changed writes
			/// into it at index Channel.
			/// </summary>
			public int[] Values;
			public int Channel;
			/// <summary>
			/// Multiplier from the slider value to the stored value: 100 for cut capacity and 1
			/// elsewhere.
			/// </summary>
			public int Scale;
			/// <summary>
			/// Null for switches, which have no value label.
			/// </summary>
			public Label Shown;
		}

		public SystemWindow()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			Caption("Channel 1", 10, 5, 200).Font = new Font("Arial", 12F, FontStyle.Bold);
			Caption("Channel 2", 550, 5, 200).Font = new Font("Arial", 12F, FontStyle.Bold);
			this.switchButton_1SetKeyBeep = Switch("Key Beep", ChargeData.Sys_bKeyBeep, 0, 35);
			this.switchButton_2SetKeyBeep = Switch("Key Beep", ChargeData.Sys_bKeyBeep, 1, 35);
			this.switchButton_1SetBuzzer = Switch("Buzzer", ChargeData.Sys_bBuzzer, 0, 65);
			this.switchButton_2SetBuzzer = Switch("Buzzer", ChargeData.Sys_bBuzzer, 1, 65);
			this.switchButton_1SetCutCapacity = Switch("Capacity Cut", ChargeData.Sys_bCapCut, 0, 95);
			this.switchButton_2SetCutCapacity = Switch("Capacity Cut", ChargeData.Sys_bCapCut, 1, 95);
			this.switchButton_1SetCutTime = Switch("Time Cut", ChargeData.Sys_bTimeCut, 0, 125);
			this.switchButton_2SetCutTime = Switch("Time Cut", ChargeData.Sys_bTimeCut, 1, 125);
			this.switchButton_1SetCutTemp = Switch("Temperature Cut", ChargeData.Sys_bTempCut, 0, 155);
			this.switchButton_2SetCutTemp = Switch("Temperature Cut", ChargeData.Sys_bTempCut, 1, 155);
			this.colorSlider_1SetCutCapacity = Slider("Cut Capacity (100mAh)", ChargeData.Sys_CutCap, 100, 0, 5000, 0, 185);
			this.colorSlider_2SetCutCapacity = Slider("Cut Capacity (100mAh)", ChargeData.Sys_CutCap, 100, 0, 5000, 1, 185);
			this.colorSlider_1SetCutTime = Slider("Cut Time (min)", ChargeData.Sys_CutTime, 1, 1, 720, 0, 215);
			this.colorSlider_2SetCutTime = Slider("Cut Time (min)", ChargeData.Sys_CutTime, 1, 1, 720, 1, 215);
			this.colorSlider_1SetCutTemp = Slider("Cut Temperature (℃)", ChargeData.Sys_CutTem, 1, 20, 80, 0, 245);
			this.colorSlider_2SetCutTemp = Slider("Cut Temperature (℃)", ChargeData.Sys_CutTem, 1, 20, 80, 1, 245);
			this.colorSlider_1SetCycRestTime = Slider("Cycle Rest (min)", ChargeData.Sys_RestTime, 1, 1, 60, 0, 275);
			this.colorSlider_2SetCycRestTime = Slider("Cycle Rest (min)", ChargeData.Sys_RestTime, 1, 1, 60, 1, 275);
			this.colorSlider_1DCInputLow = Slider("DC Input Low (0.1V)", ChargeData.Sys_DC_Min, 1, 10, 255, 0, 305);
			this.colorSlider_2DCInputLow = Slider("DC Input Low (0.1V)", ChargeData.Sys_DC_Min, 1, 10, 255, 1, 305);
			this.colorSlider_1SetNiMHDetalV = Slider("NiMH Delta V (mV)", ChargeData.Sys_NiMH_Sense, 1, 3, 20, 0, 335);
			this.colorSlider_2SetNiMHDetalV = Slider("NiMH Delta V (mV)", ChargeData.Sys_NiMH_Sense, 1, 3, 20, 1, 335);
			this.colorSlider_1SetNiCDDetalV = Slider("NiCd Delta V (mV)", ChargeData.Sys_NiCD_Sense, 1, 3, 20, 0, 365);
			this.colorSlider_2SetNiCDDetalV = Slider("NiCd Delta V (mV)", ChargeData.Sys_NiCD_Sense, 1, 3, 20, 1, 365);
			this.colorSlider_1SetACMaxPower = Slider("AC Max Power (W)", ChargeData.Sys_AC_Power, 1, 0, 400, 0, 395);
			this.colorSlider_2SetACMaxPower = Slider("AC Max Power (W)", ChargeData.Sys_AC_Power, 1, 0, 400, 1, 395);

			this.button_1SendTodevice = Push("Send", 160, 435, new EventHandler(this.Send_Click));
			this.button_2SendTodevice = Push("Send", 700, 435, new EventHandler(this.Send_Click));
			this.button_1LoadFromDevice = Push("Load", 280, 435, new EventHandler(this.Load_Click));
			this.button_2LoadFromDevice = Push("Load", 820, 435, new EventHandler(this.Load_Click));

			this.label_Version = Caption("Version:", 10, 500, 140);
			this.button_CheckVersion = Push("Check Version", 160, 495, new EventHandler(this.button_CheckVersion_Click));
			this.button_OpenHex = Push("Open HEX", 160, 540, new EventHandler(this.button_OpenHex_Click));
			this.button_Updata = Push("Update", 280, 540, new EventHandler(this.button_Updata_Click));
			this.button_Updata.Enabled = false;
			this.progressBarX_Updata = new ProgressBar();
			this.progressBarX_Updata.Location = new Point(400, 543);
			this.progressBarX_Updata.Size = new Size(400, 23);
			this.progressBarX_Updata.Maximum = 100;
			this.Controls.Add(this.progressBarX_Updata);
			this.openFileDialog_Hex = new OpenFileDialog();
			this.openFileDialog_Hex.Filter = "HEX files (*.hex)|*.hex|All files (*.*)|*.*";

			this.BackColor = Color.White;
			this.ClientSize = new Size(1080, 650);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "SystemWindow";
			this.ResumeLayout(false);
		}

		private Label Caption(string text, int x, int y, int width)
		{
			Label label = new Label();
			label.Location = new Point(x, y);
			label.Size = new Size(width, 20);
			label.Text = text;
			this.Controls.Add(label);
			return label;
		}

		private SwitchButton Switch(string caption, int[] values, int ch, int y)
		{
			Caption(caption, ch * 540 + 10, y + 5, 150);
			SwitchButton button = new SwitchButton();
			button.Location = new Point(ch * 540 + 160, y);
			button.Size = new Size(60, 25);
			// Switches store 1 for on and 0 for off, unscaled.
			button.Tag = new Setting { Values = values, Channel = ch, Scale = 1 };
			button.ValueChanged += new EventHandler(this.Setting_Changed);
			this.Controls.Add(button);
			return button;
		}

		private ColorSlider Slider(string caption, int[] values, int scale, int min, int max, int ch, int y)
		{
			Caption(caption, ch * 540 + 10, y + 5, 150);
			ColorSlider slider = new ColorSlider();
			slider.Minimum = min;
			slider.Maximum = max;
			slider.Location = new Point(ch * 540 + 160, y);
			slider.Size = new Size(280, 25);
			// The label shows the raw slider value, not the scaled one.
			Label shown = Caption(slider.Value.ToString(), ch * 540 + 450, y + 5, 60);
			slider.Tag = new Setting { Values = values, Channel = ch, Scale = scale, Shown = shown };
			slider.ValueChanged += new EventHandler(this.Setting_Changed);
			this.Controls.Add(slider);
			return slider;
		}

		private Button Push(string text, int x, int y, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(110, 28);
			button.Click += click;
			this.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Shows a slider's value and stores a user's change in its ChargeData entry; the values
		/// MainWindow puts in while it reads the settings at connection are not stored back.
		/// </summary>
		private void Setting_Changed(object sender, EventArgs e)
		{
			// Tag must hold a Setting, as Switch and Slider set it.
			Setting setting = (Setting)((Control)sender).Tag;
			ColorSlider slider = sender as ColorSlider;
			// Only sliders and switches are given this handler, so any sender that is not a
			// ColorSlider is a SwitchButton.
			int value = (slider != null) ? slider.Value : (((SwitchButton)sender).Value ? 1 : 0);
			if(setting.Shown != null)
				setting.Shown.Text = value.ToString();
			// Cut capacity at slider value 200 is stored as 200 * 100 = 20000 in Sys_CutCap.
			if(!initflag)
				setting.Values[setting.Channel] = value * setting.Scale;
		}

		//timer1 sends the settings of both channels (0x11) and says "Send Data OK!"
		private void Send_Click(object sender, EventArgs e)
		{
			ChargeData.soldId = 0;
			ChargeData.writeSetingValue = true;
			// Without a subscriber the flags stay set, but nothing starts timer1.
			if(StartTimer1 != null)
				StartTimer1(true);
		}

		//timer1 state 3 reads the settings of both channels again
		private void Load_Click(object sender, EventArgs e)
		{
			ChargeData.soldId = 0;
			ChargeData.sendCmdStatus = 3;
			if(StartTimer1 != null)
				StartTimer1(true);
		}

		//timer1 state 2 reads the status, then the machine ID, which writes label_Version
		private void button_CheckVersion_Click(object sender, EventArgs e)
		{
			ChargeData.soldId = 0;
			ChargeData.sendCmdStatus = 2;
			if(StartTimer1 != null)
				StartTimer1(true);
		}

		private void button_OpenHex_Click(object sender, EventArgs e)
		{
			// Update becomes usable only after a file is chosen; cancelling leaves it as it was.
			if(openFileDialog_Hex.ShowDialog() == DialogResult.OK)
				button_Updata.Enabled = true;
		}

		/// <summary>
		/// Locks the screens and the buttons that timer3 enables again at the end of the update.
		/// When MainWindow does not start timer3 (no charger, or not a HEX file), they are
		/// released at once.
		/// </summary>
		private void button_Updata_Click(object sender, EventArgs e)
		{
			// Both flags are set before the handler is raised, so they are already set while it
			// runs.
			ChargeData.updating = true;
			ChargeData.onChargeLock = true;
			EnableButtons(false);
			// The file name without its extension is kept, so a file named V1.20.hex gives V1.20.
			ChargeData.update_ok_version = Path.GetFileNameWithoutExtension(openFileDialog_Hex.FileName);
			if(myupdatafirme != null)
				myupdatafirme(File.ReadAllText(openFileDialog_Hex.FileName));
			if(!timer3enable)
			{
				EnableButtons(true);
				ChargeData.updating = false;
				ChargeData.onChargeLock = false;
			}
		}

		/// <summary>
		/// Leaves the Open HEX button and the setting controls enabled.
		/// </summary>
		private void EnableButtons(bool enable)
		{
			button_CheckVersion.Enabled = enable;
			button_Updata.Enabled = enable;
			button_1SendTodevice.Enabled = enable;
			button_1LoadFromDevice.Enabled = enable;
			button_2SendTodevice.Enabled = enable;
			button_2LoadFromDevice.Enabled = enable;
		}
	}
}
