using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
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
		foreach (string strName in new string[] { "Data", "Config" })
			if (Directory.Exists(Path.Combine(strDir, strName)))
				Directory.Delete(Path.Combine(strDir, strName), true);
		foreach (string strFile in Directory.GetFiles(strDir, "*.xml"))
			File.Delete(strFile);
		foreach (string strFile in Directory.GetFiles(strDir, "*.log"))
			File.Delete(strFile);
		Board = new BoardProcess(2, "Firmware=1.2.3.4\nTouch=C\nLeadset=2\nCTType=0\nBattVolts=1.90\nTemperature=25.0\nBattLevel=10\n");
		PC = new PtyPair(1);
		mobjThread = new Thread(delegate()
		{
			typeof(frmMain).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		});
		mobjThread.SetApartmentState(ApartmentState.STA);
		mobjThread.IsBackground = true;
		mobjThread.Start();
		Assert.True(WaitFor(delegate { return utility.gobjMain != null && utility.gobjMain.IsHandleCreated && Ui(delegate { return utility.gobjMain.Visible; }); }, 60));
	}

	public static bool WaitFor(Func<bool> pobjCondition, int pintSeconds)
	{
		DateTime datEnd = DateTime.Now.AddSeconds(pintSeconds);
		while (DateTime.Now < datEnd)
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
		}
		return false;
	}

	/// <summary>Runs on the program's UI thread.</summary>
	public static T Ui<T>(Func<T> pobjAction)
	{
		return (T)utility.gobjMain.Invoke(pobjAction);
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
