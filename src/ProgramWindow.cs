/*
 * Loads the stored charge programs from Programs.txt beside the executable and lists them by name.
 * On Select it copies the chosen one into the chosen channel's ChargeData entries, then raises
 * programslect(true).
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ChargeMaster3
{
	public delegate void ProgramStatrt(bool start);

	/// <summary>
	/// Program screen: the stored programs of Programs.txt, beside the program, one a line:
	/// name, battery type, mode, cells, current mA, discharge current mA, cycle count, repeak count.
	/// </summary>
	public class ProgramWindow : Form
	{
		public event ProgramStatrt programslect;

		private ListBox listBox_Program;
		private ComboBox comboBox_Channel;
		private Button button_Select;
		private string[][] programs;

		public ProgramWindow()
		{
			// Read once at construction, so later edits to the file show only in a new
			// ProgramWindow.
			string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Programs.txt"));
			programs = new string[lines.Length][];
			for(int i = 0; i < lines.Length; i++)
				programs[i] = lines[i].Split(',');
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.listBox_Program = new ListBox();
			this.comboBox_Channel = new ComboBox();
			this.button_Select = new Button();
			this.SuspendLayout();

			foreach(string[] program in programs)
				this.listBox_Program.Items.Add(program[0]);
			this.listBox_Program.Location = new Point(20, 20);
			this.listBox_Program.Size = new Size(400, 400);
			this.listBox_Program.Font = new Font("Arial", 12F);
			this.listBox_Program.SelectedIndex = 0;

			this.comboBox_Channel.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_Channel.Items.AddRange(new object[] { "Channel 1", "Channel 2" });
			this.comboBox_Channel.SelectedIndex = 0;
			this.comboBox_Channel.Location = new Point(450, 20);
			this.comboBox_Channel.Width = 150;

			this.button_Select.Text = "Select";
			this.button_Select.Location = new Point(450, 60);
			this.button_Select.Size = new Size(150, 30);
			this.button_Select.Click += new EventHandler(this.button_Select_Click);

			this.Controls.Add(this.listBox_Program);
			this.Controls.Add(this.comboBox_Channel);
			this.Controls.Add(this.button_Select);
			this.BackColor = Color.White;
			this.ClientSize = new Size(1080, 650);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "ProgramWindow";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Stores the chosen program in the chosen channel's ChargeData entries; MainWindow then
		/// shows the charge screen holding them.
		/// </summary>
		private void button_Select_Click(object sender, EventArgs e)
		{
			// Fields are parsed by position, and currents are taken directly as mA, for example
			// 1500, unlike the charge screen's sliders in 0.1 A.
			string[] p = programs[listBox_Program.SelectedIndex];
			// Index 0 is channel 1 and 1 is channel 2.
			int ch = comboBox_Channel.SelectedIndex;
			ChargeData.Type[ch] = int.Parse(p[1]);
			ChargeData.Mode[ch] = int.Parse(p[2]);
			ChargeData.Cells[ch] = int.Parse(p[3]);
			ChargeData.Cur[ch] = int.Parse(p[4]);
			ChargeData.dCur[ch] = int.Parse(p[5]);
			ChargeData.Cycle_Count[ch] = int.Parse(p[6]);
			ChargeData.RPeak_Count[ch] = int.Parse(p[7]);
			if(programslect != null)
				programslect(true);
		}
	}
}
