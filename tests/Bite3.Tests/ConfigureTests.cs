/*
 * Drives the Configure menus of the running program through its screens, using typed text, key
 * presses and menu clicks. It checks the results in instr.xml, in the string_*.xml files under the
 * data path's Config folder, in the culture object and on the System Status screen. Each test puts
 * back the settings it changed, because the program and its files are shared with the other
 * classes in the Program collection. SetText writes a control's Text on the UI thread.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class ConfigureTests
{
	private ProgramFixture mobjProgram;

	public ConfigureTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	private static void SetText(Form pobjForm, string pstrControl, string pstrText)
	{
		ProgramFixture.Ui(delegate { Screen.Field<Control>(pobjForm, pstrControl).Text = pstrText; return 0; });
	}

	[Fact]
	public void Instrument_SavesToInstrXmlAndReadsBackAtStart()
	{
		string strUserLog = Path.Combine(utility.gobjInfo.Location, "~bite3.user.log");
		string strErrorLog = Path.Combine(utility.gobjInfo.Location, "~bite3.error.log");
		// Records the log lengths before the test; later checks read only the text past these
		// offsets, so older entries can neither satisfy nor fail them. A missing log counts as
		// length 0.
		int intUser = File.Exists(strUserLog) ? File.ReadAllText(strUserLog).Length : 0;
		int intError = File.Exists(strErrorLog) ? File.ReadAllText(strErrorLog).Length : 0;
		Screen.Click(utility.gobjMain, "mnuConfigureInstrument");
		frmConfigureInstrument frm = Screen.Find<frmConfigureInstrument>(20);
		SetText(frm, "txtFriendlyName", "Unit7");
		// Each key press steps one field by one item; the values this gives are checked below
		// through clsInfo.
		Dialogs.Key(Screen.Field<Control>(frm, "upFrequency"), Keys.Down);
		Dialogs.Key(Screen.Field<Control>(frm, "upCTMode"), Keys.Up);
		Dialogs.Key(Screen.Field<Control>(frm, "nudMM"), Keys.Up);
		Screen.Click(frm, "mnuClose");
		// The form closing shows that the save on mnuClose has finished, so instr.xml can be read.
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmConfigureInstrument>(0) == null; }, 20));
		Assert.Contains("Unit7", File.ReadAllText(Path.Combine(utility.gobjInfo.Location, "instr.xml")));
		// The friendly name is put in front of the main header text.
		Assert.Equal("Unit7 BITE 3", Screen.Text(utility.gobjMain, "lblHeader1"));

		// The next start reads instr.xml.
		clsInfo objRead = ProgramFixture.Ui(delegate { clsInfo i = new clsInfo(); i.Refresh("", true); return i; });
		Assert.Equal("Unit7", objRead.FriendlyName);
		Assert.Equal(0, objRead.Frequency);
		Assert.Equal(1, objRead.CTMode);
		Assert.Equal(0, objRead.AutoTrigger);
		// A data folder that exists is kept.
		string strDataCard = Directory.CreateDirectory(Path.Combine(utility.gobjInfo.Location, "DataCard")).FullName;
		// Here the settings come from the XML passed in, with false. The DataPath named in it
		// already exists, so it is kept, and a Data folder must exist under it afterwards.
		objRead = ProgramFixture.Ui(delegate { clsInfo i = new clsInfo(); i.Refresh("<BITE3.CONFIG><DataPath>" + strDataCard + "</DataPath></BITE3.CONFIG>", false); return i; });
		Assert.Equal(strDataCard, objRead.DataPath);
		Assert.True(Directory.Exists(Path.Combine(strDataCard, "Data")));
		// The save handler ran to its end, the clock included: its user-log line, no error.
		Assert.Contains("Changing instrument configuration", File.ReadAllText(strUserLog).Substring(intUser));
		// No new error-log text may name the form; an absent log counts as empty.
		Assert.DoesNotContain("frmConfigureInstrument", File.Exists(strErrorLog) ? File.ReadAllText(strErrorLog).Substring(intError) : "");

		// Puts Frequency and CTMode back and saves them to instr.xml; the friendly name stays
		// Unit7.
		ProgramFixture.Ui(delegate { utility.gobjInfo.Frequency = 1; utility.gobjInfo.CTMode = 0; utility.gobjInfo.Save(); return 0; });
	}

	[Fact]
	public void Strings_NewModifyCancelDelete_InConfigFiles()
	{
		// String files live in the Config folder of the data path and are found below by their
		// content, not their name.
		string strConfig = Path.Combine(utility.gobjInfo.DataPath, "Config");
		Screen.Click(utility.gobjMain, "mnuConfigureStrings");
		frmSelectString frmSelect = Screen.Find<frmSelectString>(20);

		// New: Save and New, then Save and Close.
		Screen.Click(frmSelect, "mnuNew");
		frmConfigureString frm = Screen.Find<frmConfigureString>(20);
		// The keypad's backspace (Left) deletes a pending first letter.
		SetText(frm, "txtSite", "");
		Dialogs.Key(Screen.Field<Control>(frm, "txtSite"), Keys.D2);
		Assert.Equal("A", Screen.Text(frm, "txtSite"));
		Dialogs.Key(Screen.Field<Control>(frm, "txtSite"), Keys.Left);
		Assert.Equal("", Screen.Text(frm, "txtSite"));
		SetText(frm, "txtSite", "North");
		SetText(frm, "txtString", "N1");
		SetText(frm, "txtBaseline", "0.45");
		Screen.Click(frm, "mnuNew");
		// mnuNew saves N1 and empties the string name, ready for the next string.
		Assert.True(Screen.WaitText(frm, "txtString", "", 20));
		SetText(frm, "txtString", "N2");
		Screen.Click(frm, "mnuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmConfigureString>(0) == null; }, 20));
		string strN1 = null, strN2 = null;
		// If no file holds a name, its variable stays null and the ReadAllText below throws.
		foreach (string f in Directory.GetFiles(strConfig, "string_*.xml"))
		{
			string x = File.ReadAllText(f);
			if (x.Contains(">N1<")) strN1 = f;
			if (x.Contains(">N2<")) strN2 = f;
		}
		Assert.Contains("0.45", File.ReadAllText(strN1));

		// Modify with Save and Close, then Modify with Cancel.
		Dialogs.Pick(frmSelect, "dmnSites", "North");
		Dialogs.Pick(frmSelect, "dmnStrings", "N1");
		Screen.Click(frmSelect, "mnuModify");
		frm = Screen.Find<frmConfigureString>(20);
		SetText(frm, "txtBaseline", "0.55");
		Screen.Click(frm, "mnuClose");
		// Polls the file, since the save may land after the click returns.
		Assert.True(ProgramFixture.WaitFor(delegate { return File.ReadAllText(strN1).Contains("0.55"); }, 20));
		Dialogs.Pick(frmSelect, "dmnSites", "North");
		Dialogs.Pick(frmSelect, "dmnStrings", "N1");
		Screen.Click(frmSelect, "mnuModify");
		frm = Screen.Find<frmConfigureString>(20);
		SetText(frm, "txtBaseline", "0.99");
		Screen.Click(frm, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmConfigureString>(0) == null; }, 20));
		// Cancel leaves the file at the value last saved, not 0.99.
		Assert.Contains("0.55", File.ReadAllText(strN1));

		// Delete: refused for a string with data, done for one without.
		ProgramFixture.Ui(delegate
		{
			foreach (clsString s in utility.gobjConfigStrings.AllStrings(false))
				if (s.Name == "N1")
					new clsStringTest(s).SaveStringTest(false);
			utility.gobjConfigStrings.RefreshAllTests();
			return 0;
		});
		Dialogs.Pick(frmSelect, "dmnSites", "North");
		Dialogs.Pick(frmSelect, "dmnStrings", "N1");
		Screen.Click(frmSelect, "mnuDelete");
		// Deleting N1 brings a dialog answered OK, and its file stays.
		Assert.Equal("BITE 3", Dialogs.Answer("OK", 20));
		Assert.True(File.Exists(strN1));
		Dialogs.Pick(frmSelect, "dmnStrings", "N2");
		Screen.Click(frmSelect, "mnuDelete");
		// N2 has no data: its dialog is answered Yes and the file goes.
		Assert.Equal("BITE 3", Dialogs.Answer("Yes", 20));
		Assert.True(ProgramFixture.WaitFor(delegate { return !File.Exists(strN2); }, 20));
		Screen.Click(frmSelect, "mnuCancel");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmSelectString>(0) == null; }, 20));
	}

	[Fact]
	public void Display_UnitsLanguageDateAndDecimal_AppliedToScreens()
	{
		Screen.Click(utility.gobjMain, "mnuConfigureDisplay");
		frmConfigureDisplay frm = Screen.Find<frmConfigureDisplay>(20);
		// English first, then the two-letter culture folders beside the program.
		Assert.Equal("English", utility.gobjInfo.mcolLanguagesItems[0]);
		Assert.Equal(utility.gobjInfo.CultureOptions.Length, utility.gobjInfo.mcolLanguagesItems.Count);
		// Up once on temperature units gives F, twice on date format gives yyyy-MM-dd, and once on
		// the decimal gives item 1, as checked after closing.
		Dialogs.Key(Screen.Field<Control>(frm, "udTempUnits"), Keys.Up);
		Dialogs.Key(Screen.Field<Control>(frm, "udDateFormat"), Keys.Up);
		Dialogs.Key(Screen.Field<Control>(frm, "udDateFormat"), Keys.Up);
		Dialogs.Key(Screen.Field<Control>(frm, "udDecimal"), Keys.Up);
		Screen.Click(frm, "mnuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmConfigureDisplay>(0) == null; }, 20));
		Assert.Equal("F", utility.gobjInfo.mcolTempUnitsItems[utility.gobjInfo.Temperature]);
		Assert.Equal("yyyy-MM-dd", utility.gobjCI.DateTimeFormat.ShortDatePattern);
		Assert.Equal(utility.gobjInfo.mcolDecimalItems[1], utility.gobjCI.NumberFormat.NumberDecimalSeparator);
		// FormatNumber with true writes three decimals using the separator just chosen: 2.5
		// becomes 2, separator, 500.
		Assert.Equal("2" + utility.gobjCI.NumberFormat.NumberDecimalSeparator + "500", utility.FormatNumber(2.5f, enuUnits.None, true));

		// System > Status shows the board's temperature in the chosen unit.
		ProgramFixture.Ui(delegate { utility.gobjInfo.FactoryMode = true; return 0; });
		mobjProgram.Board.Set("Touch=L\nLeadset=5\nCTType=1\nTemperature=25.0\nBattVolts=1.90\n");
		Screen.Click(utility.gobjMain, "mnuSystemStatus");
		frmSystemStatus frmStatus = Screen.Find<frmSystemStatus>(20);
		Assert.True(Screen.WaitText(frmStatus, "lblTempUnits", "F", 20));
		// The board model's 25.0 °C shows as 25 × 9 / 5 + 32 = 77.00 in F.
		Assert.Equal("77" + utility.gobjCI.NumberFormat.NumberDecimalSeparator + "00", Screen.Text(frmStatus, "lblTempValue"));
		Assert.Equal("6" + utility.gobjCI.NumberFormat.NumberDecimalSeparator + "270", Screen.Text(frmStatus, "lblBattValue"));
		Assert.Equal("Quick Disconnect", Screen.Text(frmStatus, "lblLeadValue"));
		Assert.Equal("Standard", Screen.Text(frmStatus, "lblCTValue"));
		// Enter closes the status screen.
		Dialogs.Key(frmStatus, Keys.Enter);
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmSystemStatus>(0) == null; }, 20));

		ProgramFixture.Ui(delegate
		{
			utility.gobjInfo.FactoryMode = false;
			utility.gobjInfo.Temperature = 0;
			utility.gobjInfo.DateFormat = 0;
			utility.gobjInfo.DecimalSeparator = 0;
			utility.gobjInfo.Save();
			// SetCultureInfo runs last, after the restored values are saved, so gobjCI formats
			// follow them again.
			utility.SetCultureInfo();
			return 0;
		});
	}
}
