/*
 * Walks the calibration wizard of the running program from start to end, using mcolSteps to set
 * the board model for each status the wizard shows and to type the matching reading. It then
 * checks that calib.xml and the serial number are stored and that a later quick test applies the
 * new gains, and ends by deleting the calibration through its menu. The class is in the Program
 * collection, so xUnit runs it one at a time with the other classes there and passes each the same
 * ProgramFixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class CalibrateTests
{
	private ProgramFixture mobjProgram;

	public CalibrateTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	/// <summary>What the calibration fixture connects for each step, and the meter reading (or
	/// shunt value) the operator types, in the step's units.</summary>
	private static readonly Dictionary<string, string[]> mcolSteps = new Dictionary<string, string[]>
	{
		{ "Calibrating DAC (push)", new[] { "Touch=C\nCellImpedance=0.0005\n", "50.2" } },
		{ "Calibrating IC gain0", new[] { "Touch=C\nCellImpedance=0.0005\n", "50.2" } },
		{ "Calibrating V gain2", new[] { "Touch=C\nCellImpedance=0.1\n", "100" } },
		{ "Calibrating V gain3", new[] { "Touch=C\nCellImpedance=0.012\n", "12" } },
		// The operator types 2.2 mOhm for the 2 mOhm shunt: V gain 4 comes out 10 % high.
		{ "Calibrating V gain4", new[] { "Touch=C\nCellImpedance=0.002\n", "2.2" } },
		{ "Calibrating V gain5", new[] { "Touch=C\nCellImpedance=0.000333\n", "0.333" } },
		{ "Calibrating DCV gain1", new[] { "Touch=C\nCellVolts=24\n", "24" } },
		{ "Calibrating DCV gain2", new[] { "Touch=C\nCellVolts=12\n", "12" } },
		{ "Calibrating DCV gain3", new[] { "Touch=C\nCellVolts=12\n", "12" } },
		{ "Calibrating DCV gain4", new[] { "Touch=C\nCellVolts=2\n", "2" } },
		{ "Calibrating DCV gain5", new[] { "Touch=C\nCellVolts=1.4\n", "1.4" } },
		{ "Calibrating DCV gain6", new[] { "Touch=C\nCellVolts=0.24\n", "240" } },
		{ "Calibrating DCV gain7", new[] { "Touch=C\nCellVolts=0.04\n", "40" } },
		{ "Calibrating DCV gain8", new[] { "Touch=C\nCellVolts=0.007\n", "7" } },
		{ "Calibrating EI gain0", new[] { "Touch=C\nCTType=1\nRippleAmps=75\nRippleHz=50\n", "75" } },
		{ "Calibrating EI gain1", new[] { "Touch=C\nCTType=1\nRippleAmps=12\nRippleHz=50\n", "12" } },
		{ "Calibrating EI gain2", new[] { "Touch=C\nCTType=1\nRippleAmps=2\nRippleHz=50\n", "2" } },
		{ "Calibrating EI gain3", new[] { "Touch=C\nCTType=1\nRippleAmps=0.3\nRippleHz=50\n", "300" } },
		{ "Calibrating EI gain4", new[] { "Touch=C\nCTType=1\nRippleAmps=0.05\nRippleHz=50\n", "50" } },
		{ "Calibrating V gain1", new[] { "Touch=C\nCellImpedance=0.1\nRippleAmps=3\nRippleHz=50\n", "100" } },
		{ "Calibrating Battery Voltage", new[] { "Touch=L\nBattVolts=1.90\n", "6.27" } },
	};

	/// <summary>
	/// Reads the Text of a form control found by reflection on its field name.
	/// Type.GetField(string) sees only public fields, so a private or misspelt name gives null and
	/// a NullReferenceException inside the UI call.
	/// </summary>
	private static string Label(frmCalibrate f, string pstrName)
	{
		return ProgramFixture.Ui(delegate { return ((Control)typeof(frmCalibrate).GetField(pstrName).GetValue(f)).Text; });
	}

	[Fact]
	public void Calibrate_WizardWithTypedReadings_WritesCalibXmlUsedByNextMeasurement_ThenDelete()
	{
		// calib.xml sits in the program's location folder; it must appear once the wizard closes
		// and be gone after the delete.
		string strCalib = Path.Combine(utility.gobjInfo.Location, "calib.xml");
		Screen.Click(utility.gobjMain, "mnuCalibrationCalibrate");
		frmCalibrate frm = Screen.Find<frmCalibrate>(20);
		Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelStatusText") == "Ready"; }, 20));
		Screen.RedButton();
		Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelStatusText") == "Calibrating DAC (push)"; }, 20), Label(frm, "labelStatusText"));
		// Next and Previous step through the wizard.
		Screen.Click(frm, "mnuNext");
		Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelStatusText") == "Calibrating IC gain0"; }, 20));
		Screen.Click(frm, "mnuPrevious");
		Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelStatusText") == "Calibrating DAC (push)"; }, 20));

		// Each pass handles the status shown, presses the red button and waits for the status to
		// change. The 40 passes cap the walk: a wizard that never reaches Done leaves the form
		// open, so the check after the loop fails.
		for (int i = 0; i < 40; i++)
		{
			string strLabel = Label(frm, "labelStatusText");
			// A status ending in " (unfiltered)" uses the same table entry as the step of that
			// name without it.
			string strStep = strLabel.Replace(" (unfiltered)", "");
			if (strStep == "Serial Number")
			{
				ProgramFixture.Ui(delegate { frm.textData.Text = "SN42"; return 0; });
				Screen.RedButton();
			}
			else if (strStep == "Done")
			{
				Screen.RedButton();
				break;
			}
			else
			{
				// An unknown status fails with the status as its message, so a step missing from
				// mcolSteps shows up here.
				Assert.True(mcolSteps.ContainsKey(strStep), strStep);
				// The current source runs at the instrument's line frequency, which the filtered
				// steps measure at.
				mobjProgram.Board.Set(mcolSteps[strStep][0].Replace("RippleHz=50", "RippleHz=" + ProgramFixture.Ui(delegate { return new stTestParams().Freq0; })));
				Screen.RedButton();
				// The wizard asks for the reading only after its own measurement, hence the longer
				// 60 wait.
				Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelActionText") == "Enter results"; }, 60), strStep + ": " + Label(frm, "labelActionText"));
				ProgramFixture.Ui(delegate { frm.textData.Text = mcolSteps[strStep][1]; return 0; });
				Screen.RedButton();
			}
			// The Serial Number and measured steps both end with this wait; Done breaks out before
			// reaching it.
			Assert.True(ProgramFixture.WaitFor(delegate { return Label(frm, "labelStatusText") != strLabel; }, 30), strLabel + ": " + Label(frm, "labelActionText"));
		}
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmCalibrate>(0) == null; }, 20));
		Assert.True(File.Exists(strCalib));
		Assert.Equal("SN42", utility.gobjInfo.SerialNumber);
		Assert.True(utility.gobjSystem.Calibration.IsCalibrated());

		// The next measurement uses it: 0.5 mOhm reads 10 % high on V gain 4.
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuQuickTest");
		frmMeasurement frmMeasure = Screen.Find<frmMeasurement>(20);
		Assert.Equal("Done", MeasureTests.Measure(mobjProgram.Board, frmMeasure, "Touch=C\nCellImpedance=0.0005\n"));
		// Typing 2.2 for the 2 mΩ shunt scales V gain 4 by 2.2 / 2 = 1.1, so the 0.5 mΩ cell shows
		// 0.500 × 1.1 = 0.550.
		Assert.Equal("0.550", Screen.Text(frmMeasure, "lblValue2"));
		Screen.Click(frmMeasure, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmMeasurement>(0) == null; }, 20));

		// Calibration Delete.
		Screen.Click(utility.gobjMain, "mnuCalibrationDelete");
		// Two dialogs follow the menu item: the first is answered Yes, the next OK.
		Assert.NotNull(Dialogs.Answer("Yes", 20));
		Assert.NotNull(Dialogs.Answer("OK", 20));
		Assert.False(File.Exists(strCalib));
		// Runs once calib.xml is gone, so calibration is set up again without the file this test
		// wrote, for the other tests sharing this program.
		ProgramFixture.Ui(delegate { utility.gobjSystem.Calibration.SetupCalibration(); return 0; });
	}
}
