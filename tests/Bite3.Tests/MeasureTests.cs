/*
 * Measurement tests, and the helpers other classes use to drive a measurement screen. Measure
 * lifts the leads, waits for Searching, applies a board model, waits for Waiting for Trigger and
 * presses the red button, and WaitResult polls the status until it settles. NewTest builds on
 * these to record a string through Measure > New Test and save it. Tests reload saved files with
 * clsStringTest and compare each record with the model values within 2 %. Other tests cover
 * quick-test auto trigger, the test-parameter CSV under a comma-decimal culture, and appending to
 * and editing a saved test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class MeasureTests
{
	private ProgramFixture mobjProgram;

	public MeasureTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	/// <summary>Lifts the leads, puts them on what pstrModel describes and presses the red
	/// button; returns the status the screen (frmMeasurement or frmSpectrum) ends with.</summary>
	public static string Measure(BoardProcess pobjBoard, Form pobjForm, string pstrModel)
	{
		// Lifting the leads first makes the screen pass through Searching, so the Waiting for
		// Trigger seen next belongs to pstrModel rather than the previous reading.
		pobjBoard.Set("Touch=L\n");
		Assert.True(Screen.WaitText(pobjForm, "lblStatus", "Searching...", 20), Screen.Text(pobjForm, "lblStatus"));
		pobjBoard.Set(pstrModel);
		Assert.True(Screen.WaitText(pobjForm, "lblStatus", "Waiting for Trigger...", 20), Screen.Text(pobjForm, "lblStatus"));
		Screen.RedButton();
		return WaitResult(pobjForm);
	}

	public static string WaitResult(Form pobjForm)
	{
		// The WaitFor result is ignored: after 60 the current status is returned anyway, so the
		// caller's assertion shows what the screen ended on.
		ProgramFixture.WaitFor(delegate
		{
			string s = Screen.Text(pobjForm, "lblStatus");
			return s == "Done" || s.StartsWith("ERR") || s == "Low Signal Levels" || s == "Repeat Measurement";
		}, 60);
		return Screen.Text(pobjForm, "lblStatus");
	}

	public static clsString AddString(string pstrSite, string pstrName)
	{
		clsString objString = new clsString(0);
		objString.Site = pstrSite;
		objString.Name = pstrName;
		Assert.True(ProgramFixture.Ui(delegate { return utility.gobjConfigStrings.AddString(objString); }));
		return objString;
	}

	/// <summary>A new string, then Measure > New Test > Select and Continue on it.</summary>
	public static frmMeasurement OpenNewTest(BoardProcess pobjBoard, string pstrSite, string pstrString)
	{
		// The string must exist before Select String can pick it.
		AddString(pstrSite, pstrString);
		pobjBoard.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuMeasureNewTest");
		frmSelectString frmSelect = Screen.Find<frmSelectString>(20);
		Dialogs.Pick(frmSelect, "dmnSites", pstrSite);
		Dialogs.Pick(frmSelect, "dmnStrings", pstrString);
		Screen.Click(frmSelect, "mnuSelect");
		return Screen.Find<frmMeasurement>(20);
	}

	/// <summary>Measure > New Test on a three-cell string, Save and Close; returns the saved file.</summary>
	public static string NewTest(ProgramFixture pobjProgram, string pstrSite, string pstrString)
	{
		BoardProcess board = pobjProgram.Board;
		frmMeasurement frm = OpenNewTest(board, pstrSite, pstrString);
		// Holds the test the screen fills, so records and currents can be read without saving.
		clsStringTest objTest = frm.mclsStringTest;

		// Current mode first, on the strap: ripple and float current.
		Assert.Equal("Done", Measure(board, frm, "Touch=S\nStrapResistance=0.0002\nFloatAmps=10\nRippleAmps=0.5\nRippleHz=120\n"));
		// Both readings must be within 2 % of the model's 0.5 A ripple and 10 A float current.
		Assert.InRange(objTest.RippleCurrent, 0.49f, 0.51f);
		Assert.InRange(objTest.FloatCurrent, 9.8f, 10.2f);
		// Then the program switches itself to impedance.
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Field<bool>(frm, "mbMeasure"); }, 20));
		Assert.Equal("Done", Measure(board, frm, "Touch=C\nCellImpedance=0.0004\nCellVolts=2.10\n"));
		Assert.Equal("Done", Measure(board, frm, "Touch=S\nStrapResistance=0.0002\n"));
		Assert.Equal("Done", Measure(board, frm, "Touch=C\nCellImpedance=0.0006\nCellVolts=2.12\n"));
		Assert.Equal("Done", Measure(board, frm, "Touch=C\nCellImpedance=0.0008\nCellVolts=2.14\n"));
		// The strap counts as a record, so cell, strap, cell, cell give 4; the current-mode
		// reading is not among them.
		Assert.Equal(4, objTest.mcolRecords.Count);

		// Comments, typed in frmComments.
		Screen.Click(frm, "mnuComments");
		frmComments frmC = Screen.Find<frmComments>(20);
		ProgramFixture.Ui(delegate { Screen.Field<TextBox>(frmC, "txtComments").Text = "west row"; return 0; });
		Screen.Click(frmC, "mnuSave");
		Assert.True(ProgramFixture.WaitFor(delegate { return objTest.Comments == "west row"; }, 20));

		// A fourth cell, discarded again.
		Assert.Equal("Done", Measure(board, frm, "Touch=C\nCellImpedance=0.0009\nCellVolts=2.0\n"));
		Assert.Equal(5, objTest.mcolRecords.Count);
		Screen.Click(frm, "mnuDiscard");
		Assert.Equal("BITE 3", Dialogs.Answer("Yes", 20));
		// Discard drops the last record, bringing the count back to 4.
		Assert.True(ProgramFixture.WaitFor(delegate { return objTest.mcolRecords.Count == 4; }, 20));

		Screen.Click(frm, "mnuSave");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));
		string strDir = Path.Combine(utility.gobjInfo.DataPath, "Data", pstrSite, pstrString);
		// A new string's folder holds just the saved test, so the first file is that test.
		return Directory.GetFiles(strDir)[0];
	}

	[Fact]
	public void NewTest_MeasuresStringAndSavesModelledValues()
	{
		string strFile = NewTest(mobjProgram, "Plant", "StringA");
		clsStringTest objSaved = ProgramFixture.Ui(delegate { return new clsStringTest(strFile); });
		Assert.Equal("StringA", objSaved.String);
		Assert.Equal("west row", objSaved.Comments);
		Assert.InRange(objSaved.FloatCurrent, 9.8f, 10.2f);
		// Expected values are in mΩ and volts: the model's 0.0004 Ω reads as 0.4. Index 1 is the
		// strap, whose 0 volts are not checked.
		float[] arrZ = { 0.4f, 0.2f, 0.6f, 0.8f };
		float[] arrV = { 2.10f, 0f, 2.12f, 2.14f };
		for (int i = 0; i < 4; i++)
		{
			stDataRecord r = (stDataRecord)objSaved.mcolRecords[i];
			Assert.Equal(i == 1, r.IsStrap);
			// ±2 %: for example, 0.4 mΩ may read from 0.392 to 0.408.
			Assert.InRange(r.IsStrap ? r.StrapResistance : r.Impedance, arrZ[i] * 0.98f, arrZ[i] * 1.02f);
			if (!r.IsStrap)
				Assert.InRange(r.DCVolts, arrV[i] - 0.01f, arrV[i] + 0.01f);
		}
		// Saving leaves no temporary test file behind.
		Assert.False(clsStringTest.TmpExists());
	}

	[Fact]
	public void QuickTest_AutoTriggerShowsReadingFromBoard()
	{
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuQuickTest");
		frmMeasurement frm = Screen.Find<frmMeasurement>(20);
		Assert.True(Screen.WaitText(frm, "lblStatus", "Searching...", 20));
		int intAuto = utility.gobjInfo.AutoTrigger;
		// AutoTrigger 1 lets the reading start once the leads touch, with no red button.
		utility.gobjInfo.AutoTrigger = 1;
		mobjProgram.Board.Set("Touch=C\nCellVolts=2.15\nCellImpedance=0.0005\n");
		string strStatus = WaitResult(frm);
		// Restored before the assertions, so a failing assertion leaves the setting as it was.
		utility.gobjInfo.AutoTrigger = intAuto;
		Assert.Equal("Done", strStatus);
		// 0.0005 Ω shows as 0.500 mΩ, and 2.15 V as 2.150.
		Assert.Equal("0.500", Screen.Text(frm, "lblValue2"));
		Assert.Equal("2.150", Screen.Text(frm, "lblValue3"));
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));
	}

	[Fact]
	public void TestParameters_CsvSentToTheBoardRoundTripsUnderCommaDecimalCulture()
	{
		CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;
		// de-DE writes 50.5 as "50,5"; the CSV must still split into 27 fields and read back
		// exactly.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			stTestParams objSent = new stTestParams();
			objSent.Freq0 = 50.5f;
			objSent.Amplitude = 0.25f;
			objSent.LS_ID = 2;
			Assert.Equal(27, objSent.CSV.Split(',').Length);
			stTestParams objRead = new stTestParams();
			objRead.CSV = objSent.CSV;
			Assert.Equal(50.5f, objRead.Freq0);
			Assert.Equal(0.25f, objRead.Amplitude);
			Assert.Equal(2, objRead.LS_ID);
		}
		finally
		{
			// Puts the thread's culture back even when an assertion throws.
			Thread.CurrentThread.CurrentCulture = objCulture;
		}
	}

	[Fact]
	public void AppendToTest_ContinuesSavedTest_WithTriggerLeadsetAndEditKeys()
	{
		string strFile = NewTest(mobjProgram, "Depot", "Bank2");
		// Leadset 1 is the trigger leadset used below; Trigger=1 in the model presses its button.
		mobjProgram.Board.Set("Touch=L\nLeadset=1\n");
		Screen.Click(utility.gobjMain, "mnuMeasureAppendTest");
		frmSelectTest frmSelect = Screen.Find<frmSelectTest>(20);
		Dialogs.Pick(frmSelect, "dmnSites", "Depot");
		Dialogs.Pick(frmSelect, "dmnStrings", "Bank2");
		Screen.Click(frmSelect, "mnuSelect");
		frmMeasurement frm = Screen.Find<frmMeasurement>(20);
		Assert.Equal(4, frm.mclsStringTest.mcolRecords.Count);

		// Leads on nothing but themselves, or reversed: the program's messages, no reading.
		Assert.True(Screen.WaitText(frm, "lblStatus", "Searching...", 20));
		Screen.RedButton();
		// Pressing with the leads on nothing asks to confirm a strap instead of measuring.
		Assert.True(Screen.WaitText(frm, "lblStatus", "*** Confirm Strap ***", 20));
		mobjProgram.Board.Set("Touch=R\nLeadset=1\n");
		Assert.True(Screen.WaitText(frm, "lblStatus", "ERR: Reverse Polarity", 20));
		// Neither message adds a record.
		Assert.Equal(4, frm.mclsStringTest.mcolRecords.Count);

		// A fifth cell from the trigger leadset's button.
		mobjProgram.Board.Set("Touch=L\nLeadset=1\n");
		Assert.True(Screen.WaitText(frm, "lblStatus", "Searching...", 20));
		mobjProgram.Board.Set("Touch=C\nLeadset=1\nCellImpedance=0.0007\nCellVolts=2.11\n");
		Assert.True(Screen.WaitText(frm, "lblStatus", "Waiting for Trigger...", 20));
		// Trigger=1 in the model starts the reading, with no red button.
		mobjProgram.Board.Set("Touch=C\nLeadset=1\nTrigger=1\nCellImpedance=0.0007\nCellVolts=2.11\n");
		Assert.Equal("Done", WaitResult(frm));
		Assert.Equal(5, frm.mclsStringTest.mcolRecords.Count);
		Assert.Equal("4", ((stDataRecord)frm.mclsStringTest.mcolRecords[4]).Number);

		// Up to cell 3, Right to edit it, measure it again, Left back to append.
		mobjProgram.Board.Set("Touch=L\nLeadset=2\n");
		Assert.True(Screen.WaitText(frm, "lblStatus", "Searching...", 20));
		Dialogs.Key(frm, Keys.Up);
		Dialogs.Key(frm, Keys.Up);
		Dialogs.Key(frm, Keys.Right);
		Assert.True(Screen.Field<bool>(frm, "mbEdit"));
		Assert.Equal("Done", Measure(mobjProgram.Board, frm, "Touch=C\nCellImpedance=0.0010\nCellVolts=2.13\n"));
		Dialogs.Key(frm, Keys.Left);
		Assert.False(Screen.Field<bool>(frm, "mbEdit"));
		// Editing replaced the record, so the count stays at 5.
		Assert.Equal(5, frm.mclsStringTest.mcolRecords.Count);

		Screen.Click(frm, "mnuSave");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));
		clsStringTest objSaved = ProgramFixture.Ui(delegate { return new clsStringTest(strFile); });
		Assert.Equal(5, objSaved.mcolRecords.Count);
		// Index 3, the edited cell, now reads 1.0 mΩ; index 4 is 0.7 mΩ within 2 %, that is 0.686
		// to 0.714.
		Assert.InRange(((stDataRecord)objSaved.mcolRecords[3]).Impedance, 0.98f, 1.02f);
		Assert.InRange(((stDataRecord)objSaved.mcolRecords[4]).Impedance, 0.686f, 0.714f);
	}
}
