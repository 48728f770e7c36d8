// Test helper: starts the program as Main does, in its own process (for the jobs that end the
// process: Power Off, the power button, idle power-off, Initialize All), then does one thing:
//   Driver menu <frmMain field> [message box answers...]   click a main menu item
//   Driver message <id>                                   a driver's window message to MessageListener
//   Driver idle <SuspendSeconds index>                      set the idle power-off time, wait
//   Driver wait                                             only wait
//   Driver dialogs <form.menu field>...                     click each in turn, collect, exit 0
// Exit code 3 when the program is still running after 120 s.
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bite3;

public static class Driver
{
	/// <summary>Runs on the program's UI thread.</summary>
	public static T Ui<T>(Func<T> f) { return (T)utility.gobjMain.Invoke(f); }

	/// <summary>Starts the program as Main does, on its own UI thread, and waits (up to 60 s)
	/// for its main window's handle.</summary>
	public static Thread Start()
	{
		Thread t = new Thread(delegate() { typeof(frmMain).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null); });
		t.SetApartmentState(ApartmentState.STA);
		t.IsBackground = true;
		t.Start();
		for (int i = 0; i < 600 && (utility.gobjMain == null || !utility.gobjMain.IsHandleCreated); i++)
			Thread.Sleep(100);
		return t;
	}

	public static int Main(string[] args)
	{
		Thread t = Start();
		Thread.Sleep(1000);
		Console.WriteLine("started");
		if (args[0] == "menu")
		{
			Click(utility.gobjMain, args[1]);
			for (int i = 2; i < args.Length; i++)
				if (Answer(args[i], 30) != null)
					Console.WriteLine("answered " + args[i]);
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
		else if (args[0] == "dialogs")
		{
			// Each form is waited for (30 s), given the X focus as a user's tap would (so a dialog
			// it opens takes it as its owner), then its menu item clicked; with the dialogs closed,
			// the garbage collector and the finalizers run. A finalizer that throws ends the process.
			for (int i = 1; i < args.Length; i++)
			{
				string[] astrStep = args[i].Split('.');
				Form objForm = Find(astrStep[0], 30);
				IntPtr h = Ui(delegate { return objForm.Handle; });
				System.Diagnostics.Process.Start("xdotool", "windowfocus " + h.ToInt64()).WaitForExit();
				Thread.Sleep(500);
				Click(objForm, astrStep[1]);
				Thread.Sleep(1000);
			}
			WaitFor(delegate { return Ui(delegate { return Application.OpenForms.Count == 1 && utility.gobjMain.Visible; }); }, 30);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Thread.Sleep(3000);
			Console.WriteLine("collected");
			Environment.Exit(0);
		}
		return t.Join(120000) ? 0 : 3;
	}

	/// <summary>Clicks a menu item (a field of the form); a modal dialog it opens keeps running.</summary>
	public static void Click(Form pobjForm, string pstrMenuItem)
	{
		MenuItem item = (MenuItem)pobjForm.GetType().GetField(pstrMenuItem, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(pobjForm);
		pobjForm.BeginInvoke(new MethodInvoker(item.PerformClick));
	}

	/// <summary>Waits up to pintSeconds for the visible open form of the type named pstrType;
	/// null when none opened.</summary>
	public static Form Find(string pstrType, int pintSeconds)
	{
		Form objForm = null;
		WaitFor(delegate
		{
			objForm = Ui(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == pstrType && f.Visible)
						return f;
				return null;
			});
			return objForm != null;
		}, pintSeconds);
		return objForm;
	}

	/// <summary>Checks pobjCondition every 100 ms (an exception counts as false) until it holds
	/// or pintSeconds have passed; returns whether it held.</summary>
	public static bool WaitFor(Func<bool> pobjCondition, int pintSeconds)
	{
		DateTime datEnd = DateTime.Now.AddSeconds(pintSeconds);
		do
		{
			try
			{
				if (pobjCondition())
					return true;
			}
			catch
			{
			}
			Thread.Sleep(100);
		} while (DateTime.Now < datEnd);
		return false;
	}

	/// <summary>Presses the button of the open message box whose text starts with pstrButton;
	/// returns the box's caption, or null when none opened within pintSeconds.</summary>
	public static string Answer(string pstrButton, int pintSeconds)
	{
		string strCaption = null;
		if (!WaitFor(delegate
		{
			strCaption = Ui(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name.Contains("MessageBox") && f.Visible)
						foreach (Control c in f.Controls)
							if (c is Button && c.Text.Replace("&", "").StartsWith(pstrButton))
							{
								f.BeginInvoke(new MethodInvoker(((Button)c).PerformClick));
								return f.Text;
							}
				return null;
			});
			return strCaption != null;
		}, pintSeconds))
			return null;
		Thread.Sleep(500);
		return strCaption;
	}
}
