// Stand-in for the USB HID library's opened device (UsbLibrary), over the TCP link that
// UsbHidPort opens: 65-byte reports are written by SendData and read by a reader thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace UsbLibrary
{
	public class HIDDevice
	{
		/// <summary>
		/// Output report length of the open charger: 65 bytes, or 0 while none is open.
		/// </summary>
		public static int OutputLength;
	}

	public class SpecifiedDevice : HIDDevice
	{
		private const int ReportLength = 65;
		private readonly UsbHidPort port;
		private readonly TcpClient client;
		private readonly NetworkStream stream;
		private volatile bool lost;

		internal SpecifiedDevice(UsbHidPort port, TcpClient client)
		{
			this.port = port;
			this.client = client;
			stream = client.GetStream();
			OutputLength = ReportLength;
			Thread reader = new Thread(Read);
			reader.IsBackground = true;
			reader.Start();
		}

		internal bool Lost
		{
			get { return lost; }
		}

		public void SendData(byte[] data)
		{
			byte[] report = new byte[ReportLength];
			Array.Copy(data, report, Math.Min(data.Length, ReportLength));
			try
			{
				stream.Write(report, 0, ReportLength);
			}
			catch (IOException)
			{
				lost = true;
			}
			catch (ObjectDisposedException)
			{
				lost = true;
			}
			port.DataSend();
		}

		private void Read()
		{
			try
			{
				while (true)
				{
					byte[] report = new byte[ReportLength];
					ReadFully(stream, report);
					port.DataRecieved(report);
				}
			}
			catch (Exception)
			{
				lost = true;
			}
		}

		internal static void ReadFully(Stream stream, byte[] buffer)
		{
			for (int got = 0, n; got < buffer.Length; got += n)
				if ((n = stream.Read(buffer, got, buffer.Length - got)) == 0)
					throw new IOException("link closed");
		}

		internal void Close()
		{
			OutputLength = 0;
			client.Close();
		}
	}
}
