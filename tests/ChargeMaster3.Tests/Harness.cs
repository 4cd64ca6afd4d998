using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChargeMaster3.Tests
{
	/// <summary>
	/// Runs each test on one STA thread that owns all windows. Modal message boxes are closed by
	/// a timer and their texts kept; exceptions raised in event handlers fail the test.
	/// </summary>
	static class Ui
	{
		static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		public static readonly List<string> Messages = new List<string>();
		static readonly List<Exception> errors = new List<Exception>();

		static Ui()
		{
			Thread thread = new Thread(() =>
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				Application.ThreadException += (s, e) => errors.Add(e.Exception);
				System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
				closer.Tick += (s, e) =>
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
						if (form.GetType().Name == "MessageBoxForm")
						{
							Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
							form.Close();
						}
				};
				closer.Start();
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		public static void Run(Action test)
		{
			Exception failure = null;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				work.Add(() =>
				{
					Messages.Clear();
					errors.Clear();
					try
					{
						typeof(ChargeData).TypeInitializer.Invoke(null, null);
						Machine_info.core_type = Machine_info.machine_id = null;
						test();
						if (errors.Count > 0) throw errors[0];
					}
					catch (Exception e) { failure = e; }
					done.Set();
				});
				done.WaitOne();
			}
			if (failure != null)
				throw new Exception("test failed", failure);
		}

		public static void WaitFor(Func<bool> condition, int seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					throw new TimeoutException("condition not met; messages: " + string.Join(" | ", Messages));
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			WaitFor(() => DateTime.Now > end);
		}
	}

	/// <summary>
	/// The charger on the other end of the UsbLibrary link: every report MainWindow sends is kept,
	/// and Answer, which the test may change, gives the reply. Unplugged, it refuses the link.
	/// </summary>
	class Charger : IDisposable
	{
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		public readonly List<byte[]> Received = new List<byte[]>();
		public Func<byte[], byte[]> Answer;
		public volatile bool Plugged = true;
		public string CoreType = "100123";
		TcpClient client;

		public Charger()
		{
			Answer = Standard;
			listener.Start();
			Environment.SetEnvironmentVariable("CHARGER_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			new Thread(Accept) { IsBackground = true }.Start();
		}

		void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient next = listener.AcceptTcpClient();
					if (!Plugged) { next.Close(); continue; }
					client = next;
					NetworkStream stream = client.GetStream();
					stream.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
					try
					{
						while (true)
						{
							byte[] q = new byte[65];
							for (int got = 0, n; got < 65; got += n)
								if ((n = stream.Read(q, got, 65 - got)) == 0) throw new IOException();
							lock (Received) Received.Add(q);
							byte[] r = Answer(q);
							if (r != null) { Thread.Sleep(5); stream.Write(r, 0, 65); }
						}
					}
					catch (IOException) { }
				}
			}
			catch (SocketException) { }
		}

		public void Unplug()
		{
			Plugged = false;
			client.Close();
		}

		/// <summary>Commands of the charger frames received so far, as "5A/0" (command/channel).</summary>
		public List<string> Commands()
		{
			List<string> list = new List<string>();
			lock (Received)
				foreach (byte[] q in Received)
					if (q[1] == 0x0F) list.Add(q[3].ToString("X2") + "/" + q[5]);
			return list;
		}

		public byte[] Last(byte command, int channel)
		{
			lock (Received)
				return Received.FindLast(q => q[1] == 0x0F && q[3] == command && q[5] == channel);
		}

		public static byte[] Reply(params int[] bytes)
		{
			byte[] r = new byte[65];
			for (int i = 0; i < bytes.Length; i++) r[i + 1] = (byte)bytes[i];
			return r;
		}

		public static byte[] Settings(int ch)
		{
			return Reply(0x5A, ch, 1, 0, 1, 1, 1, 0x4E, 0x20, 0, 5, 50, 0, 3, 1, 7, ch == 0 ? 250 : 150, 1);
		}

		/// <summary>Settings, machine ID (core type, version 1.10) and status of 3 cells at 3.70 V.</summary>
		public byte[] Standard(byte[] q)
		{
			if (q[1] != 0x0F) return null;
			switch (q[3])
			{
				case 0x5A: return Settings(q[5]);
				case 0x57:
					byte[] r = Reply(0x57, 0, 0, 0, 0, 0, 0, 1, 0, 0, 1, 0, 1, 10, 1, 0, 0);
					System.Text.Encoding.ASCII.GetBytes(CoreType, 0, 6, r, 2);
					return r;
				case 0x5F: return Reply(0x5F, q[5], 0, 0x0E, 0x74, 0x0E, 0x74, 0x0E, 0x74);
			}
			return null;
		}

		public void Dispose()
		{
			listener.Stop();
			if (client != null) client.Close();
		}
	}

	/// <summary>MainWindow as Program starts it, joined to a test charger.</summary>
	class App : IDisposable
	{
		public readonly Charger Charger;
		public readonly MainWindow Window;

		public App(bool charger = true)
		{
			Charger = charger ? new Charger() : null;
			if (!charger)
				Environment.SetEnvironmentVariable("CHARGER_PORT", "1");
			Window = new MainWindow();
			Window.Show();
		}

		public T Get<T>(string field)
		{
			return Field<T>(Window, field);
		}

		/// <summary>A private field of one of the program's objects.</summary>
		public static T Field<T>(object owner, string field)
		{
			return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public ChargeWindow Charge { get { return Get<ChargeWindow>("chgForm"); } }
		public SystemWindow System { get { return Get<SystemWindow>("sysForm"); } }
		public Form Shown { get { return (Form)Get<Panel>("panel_Main").Controls[0]; } }

		/// <summary>Presses one of MainWindow's labels, such as label_SystemMain.</summary>
		public void Press(string label)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
			Label target = Get<Label>(label);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
		}

		public static void Click(Control control)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
		}

		/// <summary>Waits for the start sequence to end in status polling.</summary>
		public void Connected()
		{
			Ui.WaitFor(() => ChargeData.getStatusFlag && Charger.Commands().Contains("5F/1"));
		}

		public static bool Same(Image image, Bitmap expected)
		{
			return ((Bitmap)image).GetPixel(1, 1) == expected.GetPixel(1, 1);
		}

		public void Dispose()
		{
			Window.Close();
			Window.Dispose();
			if (Charger != null) Charger.Dispose();
		}
	}
}
