/*
 * Checks that a measurement left in Data\tmp when the program stops is offered again on the next
 * start. The test measures one cell, copies tmp aside, cancels (which empties tmp), and copies the
 * files back. It then reruns frmMain's Load handler by reflection as the next start. The reopened
 * form must carry the same string and record, and saving it must write exactly one test file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class ResumeTests
{
	private ProgramFixture mobjProgram;

	public ResumeTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	/// <summary>
	/// Copies only the top-level files, overwriting any that already exist; subfolders are not
	/// copied.
	/// </summary>
	private static void CopyDir(string pstrFrom, string pstrTo)
	{
		Directory.CreateDirectory(pstrTo);
		foreach (string f in Directory.GetFiles(pstrFrom))
			File.Copy(f, Path.Combine(pstrTo, Path.GetFileName(f)), true);
	}

	[Fact]
	public void Resume_LeftoverTmpTestReopensAsContinueWithTest()
	{
		frmMeasurement frm = MeasureTests.OpenNewTest(mobjProgram.Board, "Mill", "Cells");
		Screen.Click(frm, "mnuMeasure");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Field<bool>(frm, "mbMeasure"); }, 20));
		Assert.Equal("Done", MeasureTests.Measure(mobjProgram.Board, frm, "Touch=C\nCellImpedance=0.0005\nCellVolts=2.2\n"));

		// The program stops with the test still in Data\tmp.
		string strTmp = Path.Combine(utility.gobjInfo.Location, "Data", "tmp");
		string strKeep = Path.Combine(utility.gobjInfo.Location, "kept");
		// The copy must happen before the cancel, which removes the tmp test.
		CopyDir(strTmp, strKeep);
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null && Screen.Find<frmSelectString>(0) == null; }, 20));
		Assert.False(clsStringTest.TmpExists());
		// Restoring the copy recreates the state of a program that stopped mid-test.
		CopyDir(strKeep, strTmp);
		Directory.Delete(strKeep, true);

		// The next start: frmMain's Load.
		utility.gobjMain.BeginInvoke(new MethodInvoker(delegate
		{
			// Invoked through BeginInvoke because Load may open the measurement form; the test
			// then finds that form.
			typeof(frmMain).GetMethod("frmMain_Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(utility.gobjMain, new object[] { null, EventArgs.Empty });
		}));
		frmMeasurement frmResumed = Screen.Find<frmMeasurement>(20);
		Assert.Contains("Continue with Test", ProgramFixture.Ui(delegate { return frmResumed.mnuMain.Text; }));
		Assert.Equal("Cells", frmResumed.mclsStringTest.String);
		Assert.Equal(1, frmResumed.mclsStringTest.mcolRecords.Count);
		// The board's CellImpedance of 0.0005 is stored as about 0.5 in the record, a factor of
		// 1000, checked with a tolerance of 0.01.
		Assert.InRange(((stDataRecord)frmResumed.mclsStringTest.mcolRecords[0]).Impedance, 0.49f, 0.51f);
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(frmResumed, "mnuSave");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));
		// Exactly one file must exist for Mill\Cells, so the resumed test is saved once.
		Assert.Single(Directory.GetFiles(Path.Combine(utility.gobjInfo.DataPath, "Data", "Mill", "Cells")));
	}
}
