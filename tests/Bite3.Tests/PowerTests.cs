/*
 * Runs the program as a separate Mono process through the Driver executable, one run per job, with
 * fresh COM1 and COM2 ptys and a board process in the Driver's own folder. Run starts the driver,
 * can act once it prints "started", and waits up to 150 s for it to exit. It returns the exit code
 * and the driver's merged stdout and stderr. Every test expects exit code 0 and checks the printed
 * text or the files left in the driver folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The jobs that end the program's process (or would, on a fault), each run on its own
/// copy (tests/Driver) with its own ptys and board stand-in.</summary>
[Collection("Program")]
public class PowerTests
{
	/// <summary>
	/// Four levels up from the test output folder, then into the Driver project's Debug net48
	/// output; used as working directory, pty folder and data folder.
	/// </summary>
	private static readonly string mstrDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Driver", "bin", "Debug", "net48"));

	/// <summary>Runs the driver; returns its exit code and what it and the stand-ins printed.</summary>
	private static int Run(string pstrArgs, Action pobjWhileRunning, out string pstrOutput)
	{
		// PtyPair's constructor sets the current directory to its folder; the saved value is
		// restored once both pairs exist, so the shared fixture's process keeps its own folder.
		string strCwd = Environment.CurrentDirectory;
		using (BoardProcess board = new BoardProcess(mstrDir, 2, "Touch=L\n"))
		using (PtyPair pc = new PtyPair(mstrDir, 1))
		{
			Environment.CurrentDirectory = strCwd;
			// pstrArgs is the job text each test passes, such as "menu mnuSystemPowerOff", "wait",
			// "idle 1" or a "dialogs" sequence.
			ProcessStartInfo psi = new ProcessStartInfo("mono", "Driver.exe " + pstrArgs);
			psi.WorkingDirectory = mstrDir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_CONFIG"] = Path.Combine(mstrDir, "mono.config");
			Process p = Process.Start(psi);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Both output handlers run on pool threads and may fire together, so every append and
			// the final read lock the same builder.
			p.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (sb) sb.AppendLine(e.Data); };
			p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (sb) sb.AppendLine(e.Data); };
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			if (pobjWhileRunning != null)
			{
				// The callback runs only after "started" appears or 60 s pass; the wait's result
				// is not checked.
				ProgramFixture.WaitFor(delegate { lock (sb) return sb.ToString().Contains("started"); }, 60);
				pobjWhileRunning();
			}
			// After the 150 s limit the process is killed; the parameterless WaitForExit then also
			// waits for the redirected streams to finish, so the builder is complete before it is
			// read.
			if (!p.WaitForExit(150000))
				p.Kill();
			p.WaitForExit();
			lock (sb) pstrOutput = sb.ToString();
			return p.ExitCode;
		}
	}

	[Fact]
	public void PowerOff_FromMenu_CleansUpAndEnds()
	{
		string strOut;
		Assert.Equal(0, Run("menu mnuSystemPowerOff", null, out strOut));
		// The LCD goes off (bits 5 and 6) before the control register's power-off bit.
		Assert.Contains("port 0x184 <- 0xff", strOut);
		// With "\r" removed, the pattern needs three consecutive lines: one 0x182 write, then a
		// 0x182 write whose last hex digit is 8 to f (bit 3 set), then "power off".
		Assert.Matches("port 0x182 <- 0x.*\\n.*port 0x182 <- 0x[0-9a-f]*[89a-f]\\n.*power off", strOut.Replace("\r", ""));
	}

	[Fact]
	public void PowerButton_F11_CleansUpAndEnds()
	{
		string strOut;
		Assert.Equal(0, Run("wait", delegate
		{
			// Pauses 2 s after "started" before moving the pointer and pressing F11.
			System.Threading.Thread.Sleep(2000);
			// With no window manager the keyboard follows the pointer: onto the program, then F11.
			Process.Start("xdotool", "mousemove 100 100 key F11").WaitForExit();
		}, out strOut));
		Assert.Contains("power off", strOut);
	}

	[Fact]
	public void Watchdog_IdlePowerOffAfterConfiguredTime()
	{
		string strOut;
		DateTime datStart = DateTime.Now;
		// The elapsed time, measured from before the driver started, has to fall between 30 and
		// 120 seconds.
		Assert.Equal(0, Run("idle 1", null, out strOut));
		Assert.Contains("power off", strOut);
		Assert.InRange((DateTime.Now - datStart).TotalSeconds, 30, 120);
	}

	[Fact]
	public void InitializeAll_WipesDataAndSettingsAndRestarts()
	{
		// A site folder and a calib.xml are seeded so the wipe has something to remove.
		Directory.CreateDirectory(Path.Combine(mstrDir, "Data", "Site", "String"));
		File.WriteAllText(Path.Combine(mstrDir, "calib.xml"), "<x/>");
		string strOut;
		// The job answers "Yes" and then "OK" to the two boxes; the driver's output must report
		// the OK answer.
		Assert.Equal(0, Run("menu mnuSystemInitAll Yes OK", null, out strOut));
		Assert.Contains("answered OK", strOut);
		Assert.False(File.Exists(Path.Combine(mstrDir, "calib.xml")));
		Assert.False(Directory.Exists(Path.Combine(mstrDir, "Data", "Site")));
	}

	[Fact]
	public void NestedDialogs_ClosedAndCollected_ProgramKeepsRunning()
	{
		string strOut;
		Directory.CreateDirectory(Path.Combine(mstrDir, "Config"));
		// One saved string configuration, so the pickers in the dialog chain have an entry to
		// select and modify.
		File.WriteAllText(Path.Combine(mstrDir, "Config", "string_1.xml"), "<BITE3.STRING><SITE>Plant</SITE><NAME>Row1</NAME><GUID></GUID><BASELINE>0.5</BASELINE><WARNPERC>15</WARNPERC><FAILPERC>30</FAILPERC><CHANGEPERC>20</CHANGEPERC><DEVPERC>5</DEVPERC></BITE3.STRING>");
		// Opens and cancels nested forms in order, then saves a measurement; the driver must print
		// "collected" and exit with code 0.
		Assert.Equal(0, Run("dialogs frmMain.mnuConfigureStrings frmSelectString.mnuNew frmConfigureString.mnuCancel frmSelectString.mnuModify frmConfigureString.mnuCancel frmSelectString.mnuCancel frmMain.mnuMeasureNewTest frmSelectString.mnuSelect frmMeasurement.mnuComments frmComments.mnuCancel frmMeasurement.mnuSave", null, out strOut));
		Assert.Contains("collected", strOut);
	}

	[Fact]
	public void FirmwareRestart_AndShutdown_FromThePC_EndTheProgram()
	{
		string strFirmware = Path.Combine(mstrDir, "firmware");
		Directory.CreateDirectory(strFirmware);
		// The marker is removed first, so finding it afterwards shows this run created it.
		File.Delete(Path.Combine(strFirmware, "updatetoshiba"));
		string strOut;
		Assert.Equal(0, Run("wait", delegate
		{
			// The driver copy's own COM1 peer in its folder, not the shared fixture's.
			using (ProActiv pc = new ProActiv(Path.Combine(mstrDir, "COM1.peer")))
				Assert.Equal(0, ProActiv.Error(pc.Send("UPDATEFIRMWARE_RESTART", "1")));
		}, out strOut));
		// The restart request must have left the marker file in the firmware folder before the
		// program ended.
		Assert.True(File.Exists(Path.Combine(strFirmware, "updatetoshiba")));
		// A second run ends through the PC's SHUTDOWN command and must also exit with code 0.
		Assert.Equal(0, Run("wait", delegate
		{
			using (ProActiv pc = new ProActiv(Path.Combine(mstrDir, "COM1.peer")))
				Assert.Equal(0, ProActiv.Error(pc.Send("SHUTDOWN", "")));
		}, out strOut));
	}
}
