/*
 * Builds the charge screen with the two channels side by side, channel 2 shifted 540 pixels right,
 * and keeps ChargeData in step with it. Every combo box and slider reports to Setting_Changed,
 * which copies all parameters of both channels into ChargeData unless programon is set. The Start
 * and Stop buttons share StartStop_Click, which updates the polling flags and then raises
 * StartStopCharge. The graphs draw from the lists array: SetPointList adds one sample per call,
 * DrawLine rescales and repaints, and ClearList empties one channel's curves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Stubs;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace ChargeMaster3
{
	/// <summary>
	/// id is the channel (0 or 1); method 0 starts and 1 stops the charge.
	/// </summary>
	public delegate void StartCharge(uint id, uint method);

	/// <summary>
	/// Charge screen: the charge parameters of both channels, Start and Stop, and the readouts
	/// and graphs that MainWindow fills while a channel charges.
	/// </summary>
	public class ChargeWindow : Form
	{
		/// <summary>
		/// Raised after bcharge and getStatusFlag are already updated, so a handler sees the new
		/// state.
		/// </summary>
		public event StartCharge StartStopCharge;

		/// <summary>
		/// While true, control changes only refresh the slider value labels and are not copied into
		/// ChargeData, so filling the controls one by one cannot write half-filled values back.
		/// </summary>
		public bool programon = false;     //set while MainWindow fills the controls from ChargeData

		public ComboBox comboBox_1Battype, comboBox_2Battype;
		public ComboBox comboBox_1Chargemode, comboBox_2Chargemode;
		public ColorSlider colorSlider_1SetCell, colorSlider_2SetCell;
		public ColorSlider colorSlider_1SetCurrent, colorSlider_2SetCurrent;
		public ColorSlider colorSlider_1SetDisCurrent, colorSlider_2SetDisCurrent;
		public ColorSlider colorSlider_1SetCycCount, colorSlider_2SetCycCount;
		public ColorSlider colorSlider_1SerRepeakCount, colorSlider_2SetRepeakCount;
		public Button button_1Start, button_2Start, button_1Stop, button_2Stop;

		public Label label_1DispalyTime, label_2DispalyTime;
		public Label label_1DisplayCurrent, label_2DisplayCurrent;
		public Label label_1DispalyVoltage, label_2DispalyVoltage;
		public Label label_1DisplayCapacity, label_2DisplayCapacity;
		public Label label_1DisplayTemperature, label_2DisplayTemperature;
		public Label label_1Err, label_2Err;
		public Label label_1Cell1, label_1Cell2, label_1Cell3, label_1Cell4, label_1Cell5, label_1Cell6, label_1Cell7;
		public Label label_2Cell1, label_2Cell2, label_2Cell3, label_2Cell4, label_2Cell5, label_2Cell6, label_2Cell7;
		public Label label_1Cell7Caption, label_2Cell7Caption;
		public ZedGraphControl zedGraphControl1, zedGraphControl2;

		//battery types in the order of ChargeData.advEndV and advCutV
		private static readonly string[] battypes = { "LiPo", "LiFe", "LiIon", "LiHV", "NiMH", "NiCd", "Pb" };
		private static readonly string[] chargemodes = { "Charge", "Discharge", "Storage", "Fast Charge", "Cycle" };
		private static readonly string[] curves = { "Current(A)", "Voltage(V)", "Temperature(℃)", "Capacity(mAh)" };
		private static readonly Color[] colors = { Color.Red, Color.Blue, Color.Orange, Color.Green };

		/// <summary>
		/// Curve data indexed [channel, curve], with curves in the order current, voltage,
		/// temperature, capacity, as in curves and colors; SetPointList expects its data array in
		/// that same order.
		/// </summary>
		private PointPairList[,] lists = new PointPairList[2, 4];

		public ChargeWindow()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			for(int ch = 0; ch < 2; ch++)
			{
				int x = ch * 540;
				Caption("Channel " + (ch + 1), x + 10, 5, 200).Font = new Font("Arial", 12F, FontStyle.Bold);
				Caption("Battery", x + 10, 33, 60);
				Caption("Mode", x + 10, 61, 60);
			}
			this.comboBox_1Battype = Combo("comboBox_1Battype", battypes, 80, 30);
			this.comboBox_2Battype = Combo("comboBox_2Battype", battypes, 620, 30);
			this.comboBox_1Chargemode = Combo("comboBox_1Chargemode", chargemodes, 80, 58);
			this.comboBox_2Chargemode = Combo("comboBox_2Chargemode", chargemodes, 620, 58);
			this.colorSlider_1SetCell = Slider("colorSlider_1SetCell", "Cells", 1, 7, 0, 88);
			this.colorSlider_2SetCell = Slider("colorSlider_2SetCell", "Cells", 1, 7, 540, 88);
			this.colorSlider_1SetCurrent = Slider("colorSlider_1SetCurrent", "Current", 1, 200, 0, 116);
			this.colorSlider_2SetCurrent = Slider("colorSlider_2SetCurrent", "Current", 1, 200, 540, 116);
			this.colorSlider_1SetDisCurrent = Slider("colorSlider_1SetDisCurrent", "Discharge", 1, 50, 0, 144);
			this.colorSlider_2SetDisCurrent = Slider("colorSlider_2SetDisCurrent", "Discharge", 1, 50, 540, 144);
			this.colorSlider_1SetCycCount = Slider("colorSlider_1SetCycCount", "Cycles", 1, 5, 0, 172);
			this.colorSlider_2SetCycCount = Slider("colorSlider_2SetCycCount", "Cycles", 1, 5, 540, 172);
			this.colorSlider_1SerRepeakCount = Slider("colorSlider_1SerRepeakCount", "Repeak", 1, 5, 0, 200);
			this.colorSlider_2SetRepeakCount = Slider("colorSlider_2SetRepeakCount", "Repeak", 1, 5, 540, 200);

			this.label_1DispalyTime = Caption("Time:00:00:00", 320, 30, 210);
			this.label_2DispalyTime = Caption("Time:00:00:00", 860, 30, 210);
			this.label_1DisplayCurrent = Caption("Current:0.0 A", 320, 52, 210);
			this.label_2DisplayCurrent = Caption("Current:0.0 A", 860, 52, 210);
			this.label_1DispalyVoltage = Caption("Voltage:0.0V", 320, 74, 210);
			this.label_2DispalyVoltage = Caption("Voltage:0.0V", 860, 74, 210);
			this.label_1DisplayCapacity = Caption("Capacity:0mAh", 320, 96, 210);
			this.label_2DisplayCapacity = Caption("Capacity:0mAh", 860, 96, 210);
			this.label_1DisplayTemperature = Caption("Temperature:0℃", 320, 118, 210);
			this.label_2DisplayTemperature = Caption("Temperature:0℃", 860, 118, 210);
			this.label_1Err = Caption("", 320, 140, 210);
			this.label_2Err = Caption("", 860, 140, 210);

			this.button_1Start = Push("button_1Start", "Start", 320, 170);
			this.button_2Start = Push("button_2Start", "Start", 860, 170);
			this.button_1Stop = Push("button_1Stop", "Stop", 425, 170);
			this.button_2Stop = Push("button_2Stop", "Stop", 965, 170);

			this.label_1Cell1 = Cell(0, 1); this.label_1Cell2 = Cell(0, 2); this.label_1Cell3 = Cell(0, 3);
			this.label_1Cell4 = Cell(0, 4); this.label_1Cell5 = Cell(0, 5); this.label_1Cell6 = Cell(0, 6);
			this.label_1Cell7 = Cell(0, 7);
			this.label_2Cell1 = Cell(1, 1); this.label_2Cell2 = Cell(1, 2); this.label_2Cell3 = Cell(1, 3);
			this.label_2Cell4 = Cell(1, 4); this.label_2Cell5 = Cell(1, 5); this.label_2Cell6 = Cell(1, 6);
			this.label_2Cell7 = Cell(1, 7);
			this.label_1Cell7Caption = Caption("Cell7", 6 * 75 + 10, 232, 70);
			this.label_2Cell7Caption = Caption("Cell7", 540 + 6 * 75 + 10, 232, 70);

			this.zedGraphControl1 = Graph(0);
			this.zedGraphControl2 = Graph(1);

			this.BackColor = Color.White;
			this.ClientSize = new Size(1080, 650);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "ChargeWindow";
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

		private Label Cell(int ch, int k)
		{
			// Cells sit 75 pixels apart from x 10 of their channel, so channel 2's third cell is
			// at 540 + 2 * 75 + 10 = 700.
			int x = ch * 540 + (k - 1) * 75 + 10;
			// The seventh cell's caption is made in InitializeComponent instead, so that its label
			// is held in a public field.
			if(k < 7)
				Caption("Cell" + k, x, 232, 70);
			Label label = Caption("0.00 V", x, 252, 70);
			label.ForeColor = Color.FromArgb(0x66, 0X66, 0X66);
			return label;
		}

		private ComboBox Combo(string name, string[] items, int x, int y)
		{
			ComboBox combo = new ComboBox();
			combo.Name = name;
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Items.AddRange(items);
			// Set before Setting_Changed is attached, so the initial selection does not write to
			// ChargeData.
			combo.SelectedIndex = 0;
			combo.Location = new Point(x, y);
			combo.Width = 150;
			combo.SelectedIndexChanged += new EventHandler(this.Setting_Changed);
			this.Controls.Add(combo);
			return combo;
		}

		private ColorSlider Slider(string name, string caption, int min, int max, int x, int y)
		{
			Caption(caption, x + 10, y + 3, 70);
			ColorSlider slider = new ColorSlider();
			slider.Name = name;
			slider.Minimum = min;
			slider.Maximum = max;
			slider.Location = new Point(x + 80, y);
			slider.Size = new Size(150, 24);
			// The value label is kept in Tag, and Setting_Changed casts Tag back to Label to
			// refresh it.
			slider.Tag = Caption(Format(slider), x + 235, y + 3, 70);
			slider.ValueChanged += new EventHandler(this.Setting_Changed);
			this.Controls.Add(slider);
			return slider;
		}

		private Button Push(string name, string text, int x, int y)
		{
			Button button = new Button();
			button.Name = name;
			button.Text = text;
			button.Location = new Point(x, y);
			button.Size = new Size(95, 28);
			button.Click += new EventHandler(this.StartStop_Click);
			this.Controls.Add(button);
			return button;
		}

		private ZedGraphControl Graph(int ch)
		{
			ZedGraphControl graph = new ZedGraphControl();
			graph.Location = new Point(ch * 540 + 5, 280);
			graph.Size = new Size(530, 365);
			GraphPane pane = graph.GraphPane;
			pane.Title.Text = "Channel " + (ch + 1);
			pane.XAxis.Title.Text = "Time(s)";
			pane.YAxis.Title.Text = "A / V / ℃";
			pane.Y2Axis.Title.Text = "mAh";
			pane.Y2Axis.IsVisible = true;
			for(int i = 0; i < 4; i++)
			{
				lists[ch, i] = new PointPairList();
				LineItem curve = pane.AddCurve(curves[i], lists[ch, i], colors[i], SymbolType.None);
				// Only the capacity curve uses the right-hand mAh axis; the other three share the
				// left axis.
				curve.IsY2Axis = (i == 3);
			}
			this.Controls.Add(graph);
			return graph;
		}

		private static string Format(ColorSlider slider)
		{
			// Both the charge and the discharge slider match here, since both names contain
			// Current: a value of 15 reads 1.5 A.
			if(slider.Name.Contains("Current"))
				return (slider.Value / 10.0).ToString("0.0") + " A";   //0.1 A steps
			return slider.Value.ToString();
		}

		/// <summary>
		/// Shows each slider's value and, unless MainWindow is filling the controls, stores the
		/// user's change in ChargeData at once. Currents are held in mA.
		/// </summary>
		private void Setting_Changed(object sender, EventArgs e)
		{
			// Combo boxes also arrive here; for them slider is null and no label changes.
			ColorSlider slider = sender as ColorSlider;
			if(slider != null)
				((Label)slider.Tag).Text = Format(slider);
			if(programon)
				return;
			ComboBox[] battype = { comboBox_1Battype, comboBox_2Battype };
			ComboBox[] chargemode = { comboBox_1Chargemode, comboBox_2Chargemode };
			ColorSlider[] cell = { colorSlider_1SetCell, colorSlider_2SetCell };
			ColorSlider[] current = { colorSlider_1SetCurrent, colorSlider_2SetCurrent };
			ColorSlider[] discurrent = { colorSlider_1SetDisCurrent, colorSlider_2SetDisCurrent };
			ColorSlider[] cyccount = { colorSlider_1SetCycCount, colorSlider_2SetCycCount };
			ColorSlider[] repeak = { colorSlider_1SerRepeakCount, colorSlider_2SetRepeakCount };
			// Each change copies both channels, not only the sender's.
			for(int i = 0; i < 2; i++)
			{
				ChargeData.Type[i] = battype[i].SelectedIndex;
				ChargeData.Mode[i] = chargemode[i].SelectedIndex;
				ChargeData.Cells[i] = cell[i].Value;
				// Slider units are 0.1 A, so a value of 15 becomes 1500 mA.
				ChargeData.Cur[i] = current[i].Value * 100;
				ChargeData.dCur[i] = discurrent[i].Value * 100;
				ChargeData.Cycle_Count[i] = cyccount[i].Value;
				ChargeData.RPeak_Count[i] = repeak[i].Value;
			}
		}

		/// <summary>
		/// timer1 polls charge data only while getStatusFlag is false, so Start clears it and Stop
		/// sets it again once neither channel charges.
		/// </summary>
		private void StartStop_Click(object sender, EventArgs e)
		{
			// Any sender other than channel 1's buttons counts as channel 2.
			uint id = (sender == button_1Start || sender == button_1Stop) ? 0u : 1u;
			bool start = (sender == button_1Start || sender == button_2Start);
			ChargeData.bcharge[id] = start;
			// Stopping one channel while the other still charges leaves getStatusFlag false.
			if(start)
				ChargeData.getStatusFlag = false;
			else if(!ChargeData.bcharge[0] && !ChargeData.bcharge[1])
				ChargeData.getStatusFlag = true;
			if(StartStopCharge != null)
				StartStopCharge(id, start ? 0u : 1u);
		}

		public void SetPointList(int ch, int time, double[] data)
		{
			// Appends one sample to each of the four curves at x = time, so data needs at least
			// four entries.
			for(int i = 0; i < 4; i++)
				lists[ch, i].Add(time, data[i]);
		}

		public void DrawLine(int ch)
		{
			ZedGraphControl graph = (ch == 0) ? zedGraphControl1 : zedGraphControl2;
			// AxisChange rescales the axes to the new points before Invalidate requests the
			// repaint.
			graph.AxisChange();
			graph.Invalidate();
		}

		public void ClearList(int ch)
		{
			for(int i = 0; i < 4; i++)
				lists[ch, i].Clear();
		}
	}
}
