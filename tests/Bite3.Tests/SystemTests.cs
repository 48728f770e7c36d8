/*
 * Drives the main window's System, Calibration, log and debug menus in the shared program and
 * checks forms, settings, files and the board's received commands. Keys go through Dialogs.Key,
 * message boxes through Dialogs.Answer, and the board's behaviour changes through Board.Set.
 * Board.Count("PM") and Count("RS") show that readings or reconnects happened. Tests that switch a
 * mode on switch it off before they end, because later tests in the collection share the same
 * program. SystemTests2 is a second class in the same collection.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class SystemTests
{
	private ProgramFixture mobjProgram;

	public SystemTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	/// <summary>
	/// Each character is cast straight to Keys, which works for digits because '0' to '9' share
	/// their values with Keys.D0 to Keys.D9.
	/// </summary>
	private static void TypeKeys(Control pobjControl, string pstrDigits)
	{
		foreach (char c in pstrDigits)
			Dialogs.Key(pobjControl, (Keys)c);
	}

	[Fact]
	public void Factory_PasswordShowsAndHidesFactoryItems()
	{
		// The System menu's item collection; whether the calibration item is in it shows if
		// factory items are visible.
		Menu.MenuItemCollection colSystem = Screen.Field<MenuItem>(utility.gobjMain, "mnuSystem").MenuItems;
		MenuItem objCalibration = Screen.Field<MenuItem>(utility.gobjMain, "mnuSystemCalibration");
		Assert.False(colSystem.Contains(objCalibration));

		Screen.Click(utility.gobjMain, "mnuSystemFactory");
		frmPassword frm = Screen.Find<frmPassword>(20);
		// A wrong password yields a box captioned "BITE 3" and leaves the items hidden.
		TypeKeys(Screen.Field<Control>(frm, "txtPassword"), "1234");
		Dialogs.Key(Screen.Field<Control>(frm, "txtPassword"), Keys.Return);
		Assert.Equal("BITE 3", Dialogs.Answer("OK", 20));
		Assert.False(colSystem.Contains(objCalibration));

		Screen.Click(utility.gobjMain, "mnuSystemFactory");
		frm = Screen.Find<frmPassword>(20);
		// The accepted password adds the factory items.
		TypeKeys(Screen.Field<Control>(frm, "txtPassword"), "56580");
		Dialogs.Key(Screen.Field<Control>(frm, "txtPassword"), Keys.Return);
		// The flag is set after the items are added: waited for, not read at once.
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjInfo.FactoryMode; }, 20));
		Assert.True(colSystem.Contains(objCalibration));

		// A second Factory click leaves factory mode with no password form, and the items are
		// removed.
		Screen.Click(utility.gobjMain, "mnuSystemFactory");
		Assert.True(ProgramFixture.WaitFor(delegate { return !utility.gobjInfo.FactoryMode; }, 20));
		Assert.False(colSystem.Contains(objCalibration));
	}

	[Fact]
	public void About_ShowsVersionSerialStorageAndBattery()
	{
		Screen.Click(utility.gobjMain, "mnuSystemAbout");
		frmAbout frm = Screen.Find<frmAbout>(20);
		// Only the battery text is exact; the other labels are checked by prefix because their
		// values depend on the machine.
		Assert.True(Screen.WaitText(frm, "lblBattery", "Battery level: 100%", 20));
		Assert.StartsWith("Storage space: ", Screen.Text(frm, "lblStorage"));
		Assert.StartsWith("Serial number: ", Screen.Text(frm, "lblSerial"));
		Assert.StartsWith("Version: ", Screen.Text(frm, "lblVersion"));
		Screen.Click(frm, "mnuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmAbout>(0) == null; }, 20));
	}

	[Fact]
	public void DeleteTests_RemovesTheChosenTest()
	{
		// Saves a test with no records under Shed\Old and returns its file path for the deletion
		// check.
		clsString objString = MeasureTests.AddString("Shed", "Old");
		string strFile = ProgramFixture.Ui(delegate
		{
			clsStringTest t = new clsStringTest(objString);
			t.SaveStringTest(false);
			utility.gobjConfigStrings.RefreshAllTests();
			return Directory.GetFiles(Path.Combine(utility.gobjInfo.DataPath, "Data", "Shed", "Old"))[0];
		});
		Screen.Click(utility.gobjMain, "mnuSystemDelete");
		frmSelectTest frm = Screen.Find<frmSelectTest>(20);
		// Both pickers must show the wanted entry before Delete; Pick asserts that they do.
		Dialogs.Pick(frm, "dmnSites", "Shed");
		Dialogs.Pick(frm, "dmnStrings", "Old");
		Screen.Click(frm, "mnuDelete");
		// Delete asks for confirmation; "Yes" must remove the file within 20 s.
		Assert.Equal("BITE 3", Dialogs.Answer("Yes", 20));
		Assert.True(ProgramFixture.WaitFor(delegate { return !File.Exists(strFile); }, 20));
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmSelectTest>(0) == null; }, 20));
	}

	[Fact]
	public void AdjustLeadset_RedButtonStartsAndStopsStrapReadings()
	{
		// A strap resistance of 0.0003 must show as "0.300", a factor of 1000.
		mobjProgram.Board.Set("Touch=S\nStrapResistance=0.0003\n");
		Screen.Click(utility.gobjMain, "mnuCalibrationAdjust");
		frmAdjustLeadset frm = Screen.Find<frmAdjustLeadset>(20);
		System.Threading.Thread.Sleep(1000);
		Screen.RedButton();
		Assert.True(Screen.WaitText(frm, "lblInstructions", "<< Press Red Button to Stop >>", 20));
		Assert.True(Screen.WaitText(frm, "lblValue", "0.300", 30), Screen.Text(frm, "lblValue"));
		Screen.RedButton();
		Assert.True(Screen.WaitText(frm, "lblInstructions", "<< Press Red Button to Start >>", 20));
		// The PM count is taken 1.5 s after stopping and must not grow over the next 2 s, which
		// shows the readings stopped.
		System.Threading.Thread.Sleep(1500);
		int intReadings = mobjProgram.Board.Count("PM");
		System.Threading.Thread.Sleep(2000);
		Assert.Equal(intReadings, mobjProgram.Board.Count("PM"));
		Screen.Click(frm, "mnuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmAdjustLeadset>(0) == null; }, 20));
	}

	[Fact]
	public void Debug_AsciiLogDebugAndPassThrough()
	{
		Screen.Click(utility.gobjMain, "mnuSystemASCII");
		// Each click flips COMEncoding between "ASCII" and "UTF8".
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjInfo.COMEncoding == "ASCII"; }, 20));
		Screen.Click(utility.gobjMain, "mnuSystemASCII");
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjInfo.COMEncoding == "UTF8"; }, 20));

		// Log Debug Info: the PC link logs the requests it handles.
		Screen.Click(utility.gobjMain, "mnuSystemLogDebug");
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
			Assert.Equal(0, ProActiv.Error(pc.Send("WHOIS", "")));
		// With debug logging on, the control library's event log must record the WHOIS request.
		Assert.Contains("Handling XML request", File.ReadAllText(Screen.Location("~Dalleno.CE.Control.event.log")));
		Screen.Click(utility.gobjMain, "mnuSystemLogDebug");

		// PassThrough Mode: the PC side talks to the board directly.
		Screen.Click(utility.gobjMain, "mnuSystemPassThrough");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Field<MenuItem>(utility.gobjMain, "mnuSystemPassThrough").Checked; }, 20));
		// In pass-through the peer is opened as a raw serial port; "RS" sent there must be
		// answered by the board with a line starting "=128 1.".
		using (SerialPort pc = new SerialPort(mobjProgram.PC.Peer))
		{
			pc.ReadTimeout = 5000;
			pc.NewLine = "\n";
			pc.Open();
			pc.Write("RS\n");
			Assert.StartsWith("=128 1.", pc.ReadLine());
		}
		Screen.Click(utility.gobjMain, "mnuSystemPassThrough");
		// Off again: both of the program's own links come back.
		Assert.True(ProgramFixture.WaitFor(delegate { return ProgramFixture.Ui(delegate { return utility.gobjSystem.SendCMD("RS", "", 5, 0, true); }); }, 20), utility.gobjSystem.ErrorStr);
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
			Assert.Equal(0, ProActiv.Error(pc.Send("WHOIS", "")));
	}

	[Fact]
	public void LogFiles_LogSwitchesWriteTheirLogs_ViewSendsThem_DeleteRemoves()
	{
		// Each click flips one log switch; this run turns the four on and the later loop turns
		// them off.
		foreach (string strItem in new string[] { "mnuLogVT", "mnuLogTest", "mnuLogData", "mnuLogTestAll" })
			Screen.Click(utility.gobjMain, strItem);
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjSystem.mbLogVT && utility.gobjSystem.mbLogTestAll; }, 20));
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuQuickTest");
		frmMeasurement frm = Screen.Find<frmMeasurement>(20);
		Assert.Equal("Done", MeasureTests.Measure(mobjProgram.Board, frm, "Touch=C\n"));
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));
		foreach (string strItem in new string[] { "mnuLogVT", "mnuLogTest", "mnuLogData", "mnuLogTestAll" })
			Screen.Click(utility.gobjMain, strItem);
		Assert.True(ProgramFixture.WaitFor(delegate { return !utility.gobjSystem.mbLogVT && !utility.gobjSystem.mbLogTestAll; }, 20));
		// The event log must hold a reading with T=25, the board's Temperature setting, after the
		// quick test.
		Assert.Contains("V=6.27 T=25", File.ReadAllText(Screen.Location("~bite3.event.log")));
		Assert.True(File.Exists(Screen.Location("test.log")));
		Assert.True(File.Exists(Screen.Location("data.log")));
		Assert.True(File.Exists(Screen.Location("testall.log")));

		// View shows each log, then sends them all out of COM1.
		using (PortReader pc = new PortReader(mobjProgram.PC.Peer))
		{
			Screen.Click(utility.gobjMain, "mnuSystemLogView");
			// Answers OK boxes until none appears for 5 s, one box per log shown.
			while (Dialogs.Answer("OK", 5) != null)
			{
			}
			Assert.True(ProgramFixture.WaitFor(delegate { return Encoding.UTF8.GetString(pc.Bytes.ToArray()).Contains("test.log:"); }, 20));
		}

		Screen.Click(utility.gobjMain, "mnuSystemLogDelete");
		// Delete raises a confirmation and then a result box; both must appear.
		Assert.NotNull(Dialogs.Answer("Yes", 20));
		Assert.NotNull(Dialogs.Answer("OK", 20));
		Assert.False(File.Exists(Screen.Location("test.log")) || File.Exists(Screen.Location("testall.log")) || File.Exists(Screen.Location("~bite3.event.log")));
	}
}

[Collection("Program")]
public class SystemTests2
{
	private ProgramFixture mobjProgram;

	public SystemTests2(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	[Fact]
	public void RunTest_WritesBandPassWaveformsToTest2()
	{
		// An old test2.txt is removed, so the checks read this run's output.
		string strFile = Path.Combine(utility.gobjInfo.Location, "test2.txt");
		if (File.Exists(strFile))
			File.Delete(strFile);
		// menuItem5 writes test2.txt and reports with a box captioned "BITE 3", answered within 30
		// s.
		Screen.Click(utility.gobjMain, "menuItem5");
		Assert.Equal("BITE 3", Dialogs.Answer("OK", 30));
		string[] arrLines = File.ReadAllLines(strFile);
		Assert.True(arrLines.Length > 100);
		Assert.Equal(2, arrLines[10].Split(',').Length);
	}

	[Fact]
	public void BootLoad_RestartsControllerLinkInBootMode()
	{
		// The RS count must rise after the boot-load item, and the link and board must then report
		// OK again.
		int intRS = mobjProgram.Board.Count("RS");
		Screen.Click(utility.gobjMain, "mnuSystemInitBoot");
		Assert.True(ProgramFixture.WaitFor(delegate { return mobjProgram.Board.Count("RS") > intRS; }, 30));
		Assert.True(ProgramFixture.WaitFor(delegate { return ProgramFixture.Ui(delegate { return utility.gobjSystem.InternalCommsOK && utility.gobjSystem.Toshiba.IsOK; }); }, 30));
	}

	[Fact]
	public void LocalizationChina_HidesAndRestoresTheBrand()
	{
		Screen.Click(utility.gobjMain, "mnuLocalChina");
		// The China setting sets Vendor to "*", hides the brand label and writes CultureSetting
		// true to instr.xml; a second click restores all of them.
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjInfo.Vendor == "*"; }, 20));
		Assert.False(ProgramFixture.Ui(delegate { return Screen.Field<Control>(utility.gobjMain, "lblDalleno").Visible; }));
		Assert.Contains("<CultureSetting>True", File.ReadAllText(Path.Combine(utility.gobjInfo.Location, "instr.xml")), StringComparison.OrdinalIgnoreCase);
		Screen.Click(utility.gobjMain, "mnuLocalChina");
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjInfo.Vendor == "Dalleno"; }, 20));
		Assert.True(ProgramFixture.Ui(delegate { return Screen.Field<Control>(utility.gobjMain, "lblDalleno").Visible; }));
	}

	[Fact]
	public void ContinuousTest_MeasuresAgainWhileLeadsStayOn()
	{
		Screen.Click(utility.gobjMain, "mnuContinuous");
		Assert.True(ProgramFixture.WaitFor(delegate { return utility.gobjSystem.mbContinuous; }, 20));
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuQuickTest");
		frmMeasurement frm = Screen.Find<frmMeasurement>(20);
		Assert.True(Screen.WaitText(frm, "lblStatus", "Searching...", 20));
		// AutoTrigger is set only after the form shows "Searching...", then the leads are reported
		// on the cells.
		utility.gobjInfo.AutoTrigger = 1;
		mobjProgram.Board.Set("Touch=C\n");
		Assert.True(Screen.WaitText(frm, "lblStatus", "Done", 60));
		int intPM = mobjProgram.Board.Count("PM");
		// Another PM command within 30 s after "Done" shows a repeated measurement; the result is
		// asserted only after AutoTrigger and Continuous are turned off, so a failure does not
		// leave them on.
		bool blnAgain = ProgramFixture.WaitFor(delegate { return mobjProgram.Board.Count("PM") > intPM; }, 30);
		utility.gobjInfo.AutoTrigger = 0;
		Screen.Click(utility.gobjMain, "mnuContinuous");
		Assert.True(blnAgain);
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null && !utility.gobjSystem.mbContinuous; }, 30));
	}

	[Fact]
	public void Watchdog_ExpiresStatusOverlay_PollsBattery()
	{
		ProgramFixture.Ui(delegate { utility.gobjMain.DisplayStatus("Hello", true); return 0; });
		Panel objInfo = Screen.Field<Panel>(utility.gobjMain, "pnlInfo");
		Assert.True(ProgramFixture.Ui(delegate { return objInfo.Visible; }));
		// Backdates the status display time by 16 s so the next watchdog tick finds the overlay
		// expired.
		typeof(frmMain).GetField("mdatStatusDisplay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(utility.gobjMain, DateTime.Now.AddSeconds(-16));
		mobjProgram.Board.Set("Touch=L\nBattLevel=7\n");
		// Backdates the battery timer by one check period so the same tick polls the battery.
		typeof(clsSystem).GetField("mdatBatteryTimer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(utility.gobjSystem, DateTime.Now.AddSeconds(-utility.gobjSystem.mintBattCheckFreq));
		// A watchdog tick, on a pool thread as the timer runs it.
		System.Threading.Tasks.Task.Run(delegate { utility.gobjSystem.OnTimerWatchdog(null); }).Wait(30000);
		Assert.False(ProgramFixture.Ui(delegate { return objInfo.Visible; }));
		// BattLevel=7 must read as 70%, and the check period must afterwards be 420.
		Assert.Equal(70, utility.gobjInfo.BatteryRemainingPerc);
		Assert.Equal(420, utility.gobjSystem.mintBattCheckFreq);
		mobjProgram.Board.Set("Touch=L\nBattLevel=10\n");
		// BattLevel=10 is set back and polled once more, so later tests see 100% again.
		System.Threading.Tasks.Task.Run(delegate { utility.gobjSystem.Toshiba.CheckBatteryStatus(); }).Wait(30000);
		Assert.Equal(100, utility.gobjInfo.BatteryRemainingPerc);
	}
}
