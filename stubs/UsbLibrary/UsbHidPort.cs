// Stand-in for the USB HID library (UsbLibrary), which is Windows-only and not to be had here.
// The charger is reached over a TCP link to 127.0.0.1 instead of USB: the port is taken from the
// environment variable CHARGER_PORT (default 6565). On opening, the charger sends its vendor and
// product ID (4 bytes, big-endian); after that, 65-byte reports go each way.
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

namespace UsbLibrary
{
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

	public class DataRecievedEventArgs : EventArgs
	{
		public byte[] data;

		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	public class UsbHidPort
	{
		public event EventHandler OnSpecifiedDeviceArrived;
		public event EventHandler OnSpecifiedDeviceRemoved;
		public event EventHandler OnDeviceArrived;
		public event EventHandler OnDeviceRemoved;
		public event DataRecievedEventHandler OnDataRecieved;
		public event EventHandler OnDataSend;

		public int VendorId;
		public int ProductId;

		private SpecifiedDevice specified_device;
		private TcpClient present;             // a charger that is plugged in but not yet opened
		private Timer watch;

		public SpecifiedDevice SpecifiedDevice
		{
			get { return specified_device; }
		}

		/// <summary>
		/// Looks for the charger at once, then watches on the window's thread for one that is
		/// plugged in or lost, until the window is destroyed.
		/// </summary>
		public void RegisterHandle(IntPtr Handle)
		{
			CheckDevicePresent();
			watch = new Timer();
			watch.Interval = 500;
			watch.Tick += new EventHandler(Watch_Tick);
			watch.Start();
			Control window = Control.FromHandle(Handle);
			if (window != null)
				window.HandleDestroyed += delegate { watch.Stop(); Close(); };
		}

		/// <summary>
		/// Device changes reach this stand-in over its link, not as window messages.
		/// </summary>
		public void ParseMessages(int Msg, IntPtr WParam)
		{
		}

		/// <summary>
		/// Opens the charger if one is plugged in and its IDs match VendorId and ProductId.
		/// </summary>
		public void CheckDevicePresent()
		{
			if (specified_device != null)
				return;
			TcpClient client = present ?? Plug();
			present = null;
			if (client == null)
				return;
			byte[] id = new byte[4];
			try
			{
				SpecifiedDevice.ReadFully(client.GetStream(), id);
			}
			catch (IOException)
			{
				client.Close();
				return;
			}
			if ((id[0] << 8 | id[1]) != VendorId || (id[2] << 8 | id[3]) != ProductId)
			{
				client.Close();
				return;
			}
			specified_device = new SpecifiedDevice(this, client);
			if (OnSpecifiedDeviceArrived != null)
				OnSpecifiedDeviceArrived(this, EventArgs.Empty);
		}

		private static TcpClient Plug()
		{
			string setting = Environment.GetEnvironmentVariable("CHARGER_PORT");
			TcpClient client = new TcpClient();
			try
			{
				client.Connect("127.0.0.1", string.IsNullOrEmpty(setting) ? 6565 : int.Parse(setting));
				client.NoDelay = true;
				return client;
			}
			catch (SocketException)
			{
				client.Close();
				return null;
			}
		}

		private void Watch_Tick(object sender, EventArgs e)
		{
			if (specified_device != null && specified_device.Lost)
			{
				Close();
				if (OnSpecifiedDeviceRemoved != null)
					OnSpecifiedDeviceRemoved(this, EventArgs.Empty);
				if (OnDeviceRemoved != null)
					OnDeviceRemoved(this, EventArgs.Empty);
			}
			else if (specified_device == null && present == null)
			{
				present = Plug();
				if (present != null && OnDeviceArrived != null)
					OnDeviceArrived(this, EventArgs.Empty);
			}
		}

		private void Close()
		{
			if (specified_device != null)
				specified_device.Close();
			specified_device = null;
			if (present != null)
				present.Close();
			present = null;
		}

		internal void DataRecieved(byte[] data)
		{
			if (OnDataRecieved != null)
				OnDataRecieved(this, new DataRecievedEventArgs(data));
		}

		internal void DataSend()
		{
			if (OnDataSend != null)
				OnDataSend(this, EventArgs.Empty);
		}
	}
}
