/*
 * Shows fixed usage text for the screens and, each time the form gets a parent, the connected
 * charger's identity from Machine_info.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChargeMaster3
{
	/// <summary>
	/// Help screen: how to use the four screens, and the details of the connected charger.
	/// </summary>
	public class HelpWindow : Form
	{
		private Label label_Usage;
		private Label label_Machine;

		public HelpWindow()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label_Usage = new Label();
			this.label_Machine = new Label();
			this.SuspendLayout();
			this.label_Usage.Location = new Point(20, 20);
			this.label_Usage.Size = new Size(1040, 260);
			this.label_Usage.Font = new Font("Arial", 12F);
			this.label_Usage.Text =
				"Charge: set each channel's battery type, mode, cells and currents, then press Start; " +
				"the readouts and the graph follow the charge, and Stop ends it. The screens can't be " +
				"changed while a channel charges.\n\n" +
				"System: the charger's settings of both channels. Send writes them to the charger, " +
				"Load reads them again and Check Version reads its firmware version. Open HEX and " +
				"Update load new firmware from an Intel HEX file.\n\n" +
				"Program: pick a stored program and a channel, then Select; the charge screen shows " +
				"its values.";
			this.label_Machine.Location = new Point(20, 300);
			this.label_Machine.Size = new Size(1040, 120);
			this.label_Machine.Font = new Font("Arial", 12F);
			this.Controls.Add(this.label_Usage);
			this.Controls.Add(this.label_Machine);
			this.BackColor = Color.White;
			this.ClientSize = new Size(1080, 650);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "HelpWindow";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// MainWindow puts the screen into its panel each time Help is pressed, so the charger's
		/// details are read again then.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			// A null machine ID means no machine-ID reply has filled Machine_info yet; otherwise
			// the software version prints with two decimals, 1.1 as 1.10.
			if(Machine_info.machine_id == null)
				label_Machine.Text = "No charger has answered yet.";
			else
				label_Machine.Text = "Core type: " + Machine_info.core_type +
					"\nMachine ID: " + Machine_info.machine_id +
					"\nSoftware version: " + Machine_info.software_version.ToString("0.00") +
					"\nHardware version: " + Machine_info.hardware_version;
			base.OnParentChanged(e);
		}
	}
}
