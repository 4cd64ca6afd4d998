// Stand-in for the outside ColorSlider control, which is not to be had here: a slider built on the
// WinForms TrackBar. Minimum, Maximum and a Value that throws out of range come from TrackBar;
// changing a bound moves the value into the new range, and MouseWheelBarPartitions sets how many
// wheel steps cross the whole range.
using System;
using System.Windows.Forms;

namespace Stubs
{
	public class ColorSlider : TrackBar
	{
		private int partitions = 10;

		public ColorSlider()
		{
			TickStyle = TickStyle.None;
			AutoSize = false;
		}

		public int MouseWheelBarPartitions
		{
			get { return partitions; }
			set { partitions = Math.Max(1, value); }
		}

		public new int Minimum
		{
			get { return base.Minimum; }
			set { base.Minimum = value; Clamp(); }
		}

		public new int Maximum
		{
			get { return base.Maximum; }
			set { base.Maximum = value; Clamp(); }
		}

		private void Clamp()
		{
			Value = Math.Min(Math.Max(Value, base.Minimum), base.Maximum);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			int step = Math.Max(1, (base.Maximum - base.Minimum) / partitions) * Math.Sign(e.Delta);
			Value = Math.Min(Math.Max(Value + step, base.Minimum), base.Maximum);
		}
	}
}
