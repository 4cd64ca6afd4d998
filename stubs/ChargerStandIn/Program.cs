// Stand-in for the two-channel charger, which these machines lack. It listens on 127.0.0.1, on
// the port of the environment variable CHARGER_PORT (default 6565), where the UsbLibrary stand-in
// finds it: starting it plugs the charger in, stopping it unplugs it. On each link it first sends
// its vendor and product ID (0x0000, 0x0001), then answers 65-byte reports as the charger does.
//
//   mono ChargerStandIn.exe [core type] [cells,cell mV of channel 1] [cells,cell mV of channel 2]
//   defaults: 100123 3,3700 3,3700
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ChargerStandIn
{
	class Program
	{
		static void Main(string[] args)
		{
			string setting = Environment.GetEnvironmentVariable("CHARGER_PORT");
			int port = string.IsNullOrEmpty(setting) ? 6565 : int.Parse(setting);
			Charger charger = new Charger(args.Length > 0 ? args[0] : "100123",
				Battery(args, 1), Battery(args, 2));
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("charger " + charger.CoreType + " on 127.0.0.1:" + port);
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					Console.WriteLine("link open");
					try
					{
						charger.Serve(client.GetStream());
					}
					catch (IOException)
					{
					}
					Console.WriteLine("link closed");
				}
			}
		}

		static int[] Battery(string[] args, int n)
		{
			if (args.Length <= n)
				return new int[] { 3, 3700 };
			string[] parts = args[n].Split(',');
			return new int[] { int.Parse(parts[0]), int.Parse(parts[1]) };
		}
	}

	/// <summary>
	/// The charger's state: the settings and the charge of each channel, and the firmware image
	/// while an update runs. Every answer is computed from that state, the request and the time.
	/// </summary>
	class Charger
	{
		const int ChargeSeconds = 120;      //time from the cut to the end voltage
		static readonly string[] Types = { "LiPo", "LiFe", "LiIon", "LiHV", "NiMH", "NiCd", "Pb" };

		public readonly string CoreType;
		readonly Channel[] channels = new Channel[2];
		bool updating;
		byte[] image;
		uint imageSum;
		int imagePos, vectorLeft;

		class Channel
		{
			public int BatteryCells, BatteryCellVoltage;
			//settings, in the order of the 0x5A reply from its byte 3; cut time is in minutes
			public int KeyBeep = 1, Buzzer = 1, CapCut = 1, TimeCut = 1, TempUnit = 0;
			public int CutCapacity = 20000, CutTime = 120, CutTemp = 50, RestTime = 5;
			public int DcMin = 110, NiMHSense = 5, NiCdSense = 5, AcPower, TempCut = 1;
			//charge
			public bool Charging;
			public DateTime? Clock;
			public int Type, Cells, Current, CutVoltage, EndVoltage;
		}

		public Charger(string coreType, int[] battery1, int[] battery2)
		{
			CoreType = coreType;
			int[][] batteries = { battery1, battery2 };
			for (int ch = 0; ch < 2; ch++)
			{
				channels[ch] = new Channel();
				channels[ch].BatteryCells = batteries[ch][0];
				channels[ch].BatteryCellVoltage = batteries[ch][1];
				channels[ch].AcPower = MaxPower(ch);
			}
		}

		//the AC power each channel may draw at first, in W (one byte in the protocol)
		int MaxPower(int ch)
		{
			switch (CoreType)
			{
				case "100097": return ch == 0 ? 200 : 100;
				case "100123": return ch == 0 ? 250 : 200;
				case "100125": return 120;
				default: return 100;
			}
		}

		int CellCount
		{
			get { return CoreType == "100123" ? 7 : 6; }
		}

		public void Serve(Stream stream)
		{
			stream.Write(new byte[] { 0x00, 0x00, 0x00, 0x01 }, 0, 4);    //vendor ID, product ID
			byte[] request = new byte[65];
			while (true)
			{
				for (int got = 0, n; got < 65; got += n)
					if ((n = stream.Read(request, got, 65 - got)) == 0)
						return;
				byte[] reply = updating ? Update(request) : Command(request);
				if (reply != null)
					stream.Write(reply, 0, 65);
			}
		}

		/// <summary>
		/// A command frame: [1]=0x0F, [2]=length, [3]=command, [5]=channel, then the payload, a
		/// sum of [3..end of payload] and FF FF.
		/// </summary>
		byte[] Command(byte[] q)
		{
			int end = q[2] + 2;
			byte sum = 0;
			for (int i = 3; i < end; i++)
				sum += q[i];
			if (q[1] != 0x0F || end > 62 || q[end] != sum || q[end + 1] != 0xFF || q[end + 2] != 0xFF)
			{
				Console.WriteLine("bad frame ignored");
				return null;
			}
			int ch = q[5] & 1;
			Channel c = channels[ch];
			byte[] r = new byte[65];
			switch (q[3])
			{
				case 0x5A:
					r[1] = 0x5A;
					r[2] = (byte)ch;
					Put(r, 3, c.KeyBeep, c.Buzzer, c.CapCut, c.TimeCut, c.TempUnit);
					Put16(r, 8, c.CutCapacity);
					Put16(r, 10, c.CutTime);
					Put(r, 12, c.CutTemp, c.RestTime, c.DcMin, c.NiMHSense, c.NiCdSense, c.AcPower, c.TempCut);
					return r;
				case 0x11:
					c.KeyBeep = q[6]; c.Buzzer = q[7]; c.CapCut = q[8]; c.TimeCut = q[9]; c.TempUnit = q[10];
					c.CutCapacity = q[11] * 256 + q[12];
					c.CutTime = q[13] * 10;          //sent in tens of minutes
					c.CutTemp = q[14]; c.RestTime = q[15]; c.DcMin = q[16];
					c.NiMHSense = q[17]; c.NiCdSense = q[18]; c.AcPower = q[19]; c.TempCut = q[20];
					Console.WriteLine("ch" + (ch + 1) + " settings saved: beep " + c.KeyBeep + ", buzzer " + c.Buzzer
						+ ", capacity cut " + c.CapCut + " at " + c.CutCapacity + " mAh, time cut " + c.TimeCut
						+ " at " + c.CutTime + " min, temperature cut " + c.TempCut + " at " + c.CutTemp
						+ ", unit " + c.TempUnit + ", rest " + c.RestTime + ", DC low " + c.DcMin + ", NiMH "
						+ c.NiMHSense + ", NiCd " + c.NiCdSense + ", AC power " + c.AcPower + " W");
					return null;
				case 0x57:
					r[1] = 0x57;
					Encoding.ASCII.GetBytes(CoreType.PadRight(6).Substring(0, 6), 0, 6, r, 2);
					Put(r, 8, 1, 0, 0, 1, 0, 1, 10, 1, 0);   //upgrade type, encrypt, customer, language, version 1.10, hardware 1
					byte check = 0;
					for (int i = 2; i < 17; i++)
						check += r[i];
					r[17] = (byte)-check;
					return r;
				case 0x5F:
					byte[] reading = new byte[65];
					Reading(c, reading, 18, CellCount);
					r[1] = 0x5F;
					r[2] = (byte)ch;
					r[3] = reading[5];
					Array.Copy(reading, 18, r, 4, 14);
					r[30] = 100;                     //current limits in 0.1 A
					r[31] = 20;
					return r;
				case 0x55:
					Reading(c, r, 18, CellCount);
					r[1] = 0x55;
					r[2] = (byte)ch;
					return r;
				case 0x05:
					c.Charging = true;
					c.Clock = null;
					c.Type = q[6];
					c.Cells = q[7];
					c.Current = q[9] * 256 + q[10];
					c.CutVoltage = q[17] * 256 + q[18];
					c.EndVoltage = q[19] * 256 + q[20];
					Console.WriteLine("ch" + (ch + 1) + " start: " + (c.Type < 7 ? Types[c.Type] : "type " + c.Type)
						+ ", " + c.Cells + " cells, mode " + q[8] + ", " + c.Current + " mA, discharge "
						+ (q[11] * 256 + q[12]) + " mA, cycles " + q[13] + ", cut " + c.CutVoltage + " mV, end "
						+ c.EndVoltage + " mV, repeak " + q[23]);
					return null;
				case 0xFE:
					c.Charging = false;
					Console.WriteLine("ch" + (ch + 1) + " stop");
					return null;
				case 0x88:
					updating = true;
					Console.WriteLine("firmware update mode");
					return null;
			}
			Console.WriteLine("command 0x" + q[3].ToString("X2") + " ignored");
			return null;
		}

		/// <summary>
		/// Fills the charge readings: [5] state, [6..7] time from 1, [8..9] mV, [10..11] mA,
		/// [12..13] mAh, [15] ℃, and the cell voltages from byte first. The clock starts at the
		/// first reading after a start, half a second back, so that readings a second apart each
		/// see the next second.
		/// </summary>
		void Reading(Channel c, byte[] r, int first, int cells)
		{
			int voltage = c.BatteryCells * c.BatteryCellVoltage;
			int n = c.BatteryCells;
			if (c.Charging)
			{
				if (c.Clock == null)
					c.Clock = DateTime.Now.AddSeconds(-0.5);
				int t = Math.Min((int)(DateTime.Now - c.Clock.Value).TotalSeconds, ChargeSeconds);
				voltage = c.CutVoltage + (c.EndVoltage - c.CutVoltage) * t / ChargeSeconds;
				n = c.Cells;
				r[5] = (byte)(t < ChargeSeconds ? 1 : 4);
				Put16(r, 6, t + 1);
				Put16(r, 10, t < ChargeSeconds ? c.Current : 0);
				Put16(r, 12, c.Current * t / 3600);
				r[15] = (byte)(25 + t / 10);
			}
			Put16(r, 8, voltage);
			for (int k = 0; k < cells && k < n; k++)
				Put16(r, first + 2 * k, voltage / n);
		}

		/// <summary>
		/// Firmware update requests, [1] = request: 0 information, 1 start (size, sum), 2 block
		/// (offset, length), 3 code (31 bytes), 4 result, 5 run the application.
		/// </summary>
		byte[] Update(byte[] q)
		{
			byte[] r = new byte[65];
			switch (q[1])
			{
				case 0:
					Put(r, 2, 1, 0x55, 0x55, 0x55);
					return r;
				case 1:
					image = new byte[Get32(q, 2)];
					imageSum = (uint)Get32(q, 6);
					Array.Copy(q, r, 33);
					return r;
				case 2:
					imagePos = Get32(q, 2);
					vectorLeft = q[6] * 256 + q[7];
					Array.Copy(q, r, 8);
					r[8] = 1;
					return r;
				case 3:
					for (int i = 0; i < 31 && vectorLeft > 0 && imagePos < image.Length; i++, vectorLeft--)
						image[imagePos++] = q[2 + i];
					return null;
				case 4:
					uint sum = 0;
					foreach (byte b in image)
						sum += b;
					Console.WriteLine("firmware: " + image.Length + " bytes received, sum " + (sum == imageSum ? "good" : "bad"));
					r[1] = 4;
					r[2] = (byte)(sum == imageSum ? 1 : 0);
					return r;
				case 5:
					updating = false;
					Console.WriteLine("firmware update done, application running");
					return null;
			}
			return null;
		}

		static void Put(byte[] r, int at, params int[] values)
		{
			foreach (int v in values)
				r[at++] = (byte)v;
		}

		static void Put16(byte[] r, int at, int value)
		{
			r[at] = (byte)(value >> 8);
			r[at + 1] = (byte)value;
		}

		static int Get32(byte[] q, int at)
		{
			return q[at] << 24 | q[at + 1] << 16 | q[at + 2] << 8 | q[at + 3];
		}
	}
}
