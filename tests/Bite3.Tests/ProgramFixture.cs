using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Bite3;
using Xunit;

/// <summary>
/// The program started as Main starts it, on its own UI thread, in the test output folder (its
/// Location), with the PC link pty as COM1 and the board stand-in on COM2. One instance per test
/// process, shared by the collection "Program".
/// </summary>
public class ProgramFixture : IDisposable
{
	public PtyPair PC;
	public BoardProcess Board;
	private Thread mobjThread;

	public ProgramFixture()
	{
		string strDir = AppDomain.CurrentDomain.BaseDirectory;
		foreach (string strName in new string[] { "Data", "Config", "Backup", "Updates", "firmware", "pc" })
			if (Directory.Exists(Path.Combine(strDir, strName)))
				Directory.Delete(Path.Combine(strDir, strName), true);
		foreach (string strFile in Directory.GetFiles(strDir, "*.xml"))
			File.Delete(strFile);
		foreach (string strFile in Directory.GetFiles(strDir, "*.log"))
			File.Delete(strFile);
		Board = new BoardProcess(2, "Firmware=1.2.3.4\nTouch=C\nLeadset=2\nCTType=0\nBattVolts=1.90\nTemperature=25.0\nBattLevel=10\n");
		PC = new PtyPair(1);
		mobjThread = Driver.Start();
		Assert.True(WaitFor(delegate { return utility.gobjMain != null && utility.gobjMain.IsHandleCreated && Ui(delegate { return utility.gobjMain.Visible; }); }, 60));
		// No idle power-off of the test host while the tests pause between steps.
		utility.gobjInfo.SuspendSeconds = 0;
	}

	public static bool WaitFor(Func<bool> pobjCondition, int pintSeconds)
	{
		return Driver.WaitFor(pobjCondition, pintSeconds);
	}

	/// <summary>Runs on the program's UI thread.</summary>
	public static T Ui<T>(Func<T> pobjAction)
	{
		return Driver.Ui(pobjAction);
	}

	public void Dispose()
	{
		try
		{
			utility.gobjMain.BeginInvoke(new MethodInvoker(delegate { utility.gobjMain.Close(); }));
			mobjThread.Join(5000);
		}
		catch
		{
		}
		PC.Dispose();
		Board.Dispose();
	}
}

[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}

/// <summary>Acts on the program's forms from a test, on the program's UI thread.</summary>
public static class Screen
{
	/// <summary>Clicks a menu item of a form; a modal dialog it opens keeps running.</summary>
	public static void Click(Form pobjForm, string pstrMenuItem)
	{
		Driver.Click(pobjForm, pstrMenuItem);
	}

	public static T Field<T>(object pobjOwner, string pstrName)
	{
		return (T)pobjOwner.GetType().GetField(pstrName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(pobjOwner);
	}

	public static string Text(Form pobjForm, string pstrControl)
	{
		return ProgramFixture.Ui(delegate { return Field<Control>(pobjForm, pstrControl).Text; });
	}

	/// <summary>Waits for the open form of type T.</summary>
	public static T Find<T>(int pintSeconds) where T : Form
	{
		return (T)Driver.Find(typeof(T).Name, pintSeconds);
	}

	/// <summary>The red button's driver message (30000) to the program's message window.</summary>
	public static void RedButton()
	{
		object objListener = utility.gobjMain.mclsMessageListener;
		utility.gobjMain.BeginInvoke(new MethodInvoker(delegate
		{
			Microsoft.WindowsCE.Forms.Message objMsg = new Microsoft.WindowsCE.Forms.Message();
			objMsg.Msg = 30000;
			object[] arrArgs = new object[] { objMsg };
			objListener.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(objListener, arrArgs);
		}));
	}

	/// <summary>A file in the program's folder (clsInfo.Location).</summary>
	public static string Location(string pstrFile)
	{
		return Path.Combine(utility.gobjInfo.Location, pstrFile);
	}

	public static bool WaitText(Form pobjForm, string pstrControl, string pstrText, int pintSeconds)
	{
		return ProgramFixture.WaitFor(delegate { return Text(pobjForm, pstrControl) == pstrText; }, pintSeconds);
	}
}

public static class Dialogs
{
	/// <summary>Presses and releases a key on a form or one of its controls, as the keypad does.</summary>
	public static void Key(Control pobjControl, Keys pintKey)
	{
		ProgramFixture.Ui(delegate
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pobjControl, new object[] { new KeyEventArgs(pintKey) });
			typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pobjControl, new object[] { new KeyEventArgs(pintKey) });
			return 0;
		});
	}

	/// <summary>Steps a site/string/test picker (Down to its first item, then Up through the
	/// list) until it shows pstrText.</summary>
	public static void Pick(Form pobjForm, string pstrPicker, string pstrText)
	{
		Control objPicker = Screen.Field<Control>(pobjForm, pstrPicker);
		for (int i = 0; i < 100; i++)
			Key(objPicker, Keys.Down);
		for (int i = 0; i < 100 && Screen.Text(pobjForm, pstrPicker) != pstrText; i++)
			Key(objPicker, Keys.Up);
		Assert.Equal(pstrText, Screen.Text(pobjForm, pstrPicker));
	}

	/// <summary>Answers the open message box (Driver.Answer): its caption, or null.</summary>
	public static string Answer(string pstrButton, int pintSeconds)
	{
		return Driver.Answer(pstrButton, pintSeconds);
	}
}
