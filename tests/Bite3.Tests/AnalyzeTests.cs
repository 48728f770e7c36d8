using System;
using System.IO;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class AnalyzeTests
{
	private ProgramFixture mobjProgram;

	public AnalyzeTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	[Fact]
	public void Analyze_ReportsAgainstBaselineAndPreviousTest_PrintsAndKeyCancels()
	{
		string strFile = MeasureTests.NewTest(mobjProgram, "Yard", "Rack");
		string strDisplay = "";
		ProgramFixture.Ui(delegate
		{
			// The previous test: the same string a month earlier, every impedance 20 % lower.
			clsStringTest objPrev = new clsStringTest(strFile);
			objPrev.TestDate = objPrev.TestDate.AddDays(-30);
			foreach (stDataRecord r in objPrev.mcolRecords)
				r.Impedance *= 0.8f;
			objPrev.SaveStringTest(false);
			clsStringTest objCur = new clsStringTest(strFile);
			objCur.Baseline = 0.5f;
			objCur.SaveStringTest(false);
			utility.gobjConfigStrings.RefreshAllTests();
			foreach (clsStringTestStub s in utility.gobjConfigStrings.AllTests)
				if (s.FilePath == strFile)
					strDisplay = s.DisplayDate;
			return 0;
		});

		Screen.Click(utility.gobjMain, "mnuAnalyze2");
		frmSelectTest frmSelect = Screen.Find<frmSelectTest>(20);
		Dialogs.Pick(frmSelect, "dmnSites", "Yard");
		Dialogs.Pick(frmSelect, "dmnStrings", "Rack");
		Dialogs.Pick(frmSelect, "dmnTests", strDisplay);
		Screen.Click(frmSelect, "mnuSelect");
		frmAnalyze frm = Screen.Find<frmAnalyze>(20);
		stDataRecord objCell1 = frm.mclsStringTest.RecordByNumber("1");
		Assert.InRange(objCell1.PercVar, -21f, -19f);
		Assert.InRange(objCell1.PercChange, 24f, 26f);

		// Down scrolls the report.
		Dialogs.Key(frm, Keys.Down);
		Assert.True(ProgramFixture.Ui(delegate { return Screen.Field<Panel>(frm, "pnlDisplay").Top < 0; }));

		// Print sends the report out of COM1, a strip every 1.5 s; a key cancels it.
		using (PortReader printer = new PortReader(mobjProgram.PC.Peer))
		{
			Screen.Click(frm, "mnuPrint");
			Assert.True(ProgramFixture.WaitFor(delegate { return printer.Count > 1000; }, 30));
			Assert.Equal(27, printer.Bytes[0]);
			Dialogs.Key(frm, Keys.Escape);
			Assert.Equal("BITE 3", Dialogs.Answer("OK", 20));
		}

		Screen.Click(frm, "mnuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmAnalyze>(0) == null; }, 20));
		Screen.Click(frmSelect, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmSelectTest>(0) == null; }, 20));
	}
}
