// Test helper: starts the program as Main does, in its own process (for the jobs that end the
// process: Power Off, the power button, idle power-off, Initialize All), then does one thing:
//   Driver menu <frmMain field> [message box answers...]   click a main menu item
//   Driver message <id>                                   a driver's window message to MessageListener
//   Driver idle <SuspendSeconds index>                      set the idle power-off time, wait
//   Driver wait                                             only wait
// Exit code 3 when the program is still running after 120 s.
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bite3;

public static class Driver
{
	static T Ui<T>(Func<T> f) { return (T)utility.gobjMain.Invoke(f); }

	public static int Main(string[] args)
	{
		Thread t = new Thread(delegate() { typeof(frmMain).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null); });
		t.SetApartmentState(ApartmentState.STA);
		t.Start();
		while (utility.gobjMain == null || !utility.gobjMain.IsHandleCreated)
			Thread.Sleep(100);
		Thread.Sleep(1000);
		Console.WriteLine("started");
		if (args[0] == "menu")
		{
			MenuItem item = (MenuItem)typeof(frmMain).GetField(args[1], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(utility.gobjMain);
			utility.gobjMain.BeginInvoke(new MethodInvoker(item.PerformClick));
			for (int i = 2; i < args.Length; i++)
				Answer(args[i]);
		}
		else if (args[0] == "message")
		{
			object listener = utility.gobjMain.mclsMessageListener;
			Microsoft.WindowsCE.Forms.Message m = new Microsoft.WindowsCE.Forms.Message();
			m.Msg = Convert.ToInt32(args[1]);
			utility.gobjMain.BeginInvoke(new MethodInvoker(delegate { listener.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listener, new object[] { m }); }));
		}
		else if (args[0] == "idle")
		{
			int index = Convert.ToInt32(args[1]);
			Ui(delegate { utility.gobjInfo.SuspendSeconds = index; return 0; });
		}
		return t.Join(120000) ? 0 : 3;
	}

	/// <summary>Presses the button of the next message box whose text starts with pstrButton.</summary>
	static void Answer(string pstrButton)
	{
		for (int i = 0; i < 300; i++)
		{
			Thread.Sleep(100);
			bool done = false;
			try
			{
				done = Ui(delegate
				{
					foreach (Form f in Application.OpenForms)
						if (f.GetType().Name.Contains("MessageBox") && f.Visible)
							foreach (Control c in f.Controls)
								if (c is Button && c.Text.Replace("&", "").StartsWith(pstrButton))
								{
									f.BeginInvoke(new MethodInvoker(((Button)c).PerformClick));
									return true;
								}
					return false;
				});
			}
			catch
			{
			}
			if (done)
			{
				Console.WriteLine("answered " + pstrButton);
				Thread.Sleep(500);
				return;
			}
		}
	}
}
