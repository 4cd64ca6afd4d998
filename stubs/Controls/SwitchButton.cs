// Stand-in for the outside SwitchButton control, which is not to be had here: an on/off switch
// with a bool Value, built on a push-button style CheckBox.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Stubs
{
	public class SwitchButton : CheckBox
	{
		public event EventHandler ValueChanged;

		public SwitchButton()
		{
			Appearance = Appearance.Button;
			TextAlign = ContentAlignment.MiddleCenter;
			Text = "OFF";
		}

		public bool Value
		{
			get { return Checked; }
			set { Checked = value; }
		}

		protected override void OnCheckedChanged(EventArgs e)
		{
			Text = Checked ? "ON" : "OFF";
			base.OnCheckedChanged(e);
			if (ValueChanged != null)
				ValueChanged(this, e);
		}
	}
}
