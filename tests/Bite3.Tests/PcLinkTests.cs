/*
 * Drives the running program's PC link from the far end of the COM1 pty and checks each reply,
 * plus the files, settings and screen text the command changed. Each command is an XML request
 * sent through a client built on the fixture's peer path. Each test opens its own client in a
 * using block, so the peer is released before the next test opens it. The one shared program
 * instance outlives every test, so tests that change the friendly name, status text or firmware
 * minimum set them back at the end. Success is read as error code 0, and refused requests are
 * checked against specific non-zero codes.
 */
using System;
using System.IO;
using System.Xml;
using Bite3;
using Xunit;

/// <summary>The PC program's commands against the running program (clsPCInterface on
/// DallenoControl, as clsSystem sets it up on COM1).</summary>
[Collection("Program")]
public class PcLinkTests
{
	/// <summary>
	/// The collection-wide fixture that xUnit passes in; it supplies the COM1 peer path and the
	/// board process used below.
	/// </summary>
	private ProgramFixture mobjProgram;

	public PcLinkTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	[Fact]
	public void FileCommands_AndWhoIs_AgainstTheProgram()
	{
		// PC.Peer is the far side of the program's COM1 pty; the using block disposes the client
		// before any later test opens the same path.
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			XmlElement rsp = pc.Send("WHOIS", "");
			// WHOIS nests its identity fields under DATA/HEADER; each one is compared with the
			// program's own info object rather than a fixed string.
			XmlElement hdr = rsp["DATA"]["HEADER"];
			Assert.Equal(utility.gobjInfo.Vendor, hdr["VENDOR"].InnerText);
			Assert.Equal(utility.gobjInfo.Product, hdr["PRODUCT"].InnerText);
			Assert.Equal(utility.gobjInfo.Catalog, hdr["CATALOG"].InnerText);
			Assert.Equal(utility.gobjInfo.InstrVersion, hdr["VERSION"].InnerText);
			Assert.Equal(utility.gobjInfo.SerialNumber, hdr["SERIALNUMBER"].InnerText);
			// Only the sign of DISKSPACE is checked, because the free space depends on the machine
			// running the tests.
			Assert.True(Convert.ToInt64(hdr["DISKSPACE"].InnerText) > 0);

			// The fixed seed 3 makes the 7000-byte payload the same on every run, so a mismatch
			// can be reproduced.
			byte[] arrFile = new byte[7000];
			new Random(3).NextBytes(arrFile);
			// ReceiveFile pushes the bytes into the program and SendFile reads them back; the
			// round trip must give identical bytes.
			Assert.Equal(0, ProActiv.Error(pc.ReceiveFile(arrFile, "[APPPATH]\\pc\\in.bin")));
			Assert.Equal(arrFile, pc.SendFile("[APPPATH]\\pc\\in.bin"));
			// GETFILELIST finds in.bin under Screen.Location("pc"), which shows that [APPPATH]
			// resolves to the program's Location folder.
			XmlElement list = pc.Send("GETFILELIST", "<PATH>" + Screen.Location("pc") + "</PATH>");
			// Only the first FILE element is read, so in.bin has to be the only file in the pc
			// folder.
			Assert.Equal("in.bin", list["DATA"]["FILE"].GetAttribute("DISPLAY"));
			Assert.Equal(0, ProActiv.Error(pc.Send("MKDIR", "<DIRNAME>" + Screen.Location("pc2") + "</DIRNAME>")));
			// The rename moves the file into the pc2 folder made just above; the delete then
			// removes the moved copy, leaving pc2 empty for DELETEDIR.
			Assert.Equal(0, ProActiv.Error(pc.Send("RENAMEFILE", "<FROMNAME>[APPPATH]\\pc\\in.bin</FROMNAME><TONAME>[APPPATH]\\pc2\\in.bin</TONAME>")));
			Assert.Equal(0, ProActiv.Error(pc.Send("DELETEFILE", "<FILENAME>[APPPATH]\\pc2\\in.bin</FILENAME>")));
			Assert.Equal(0, ProActiv.Error(pc.Send("DELETEDIR", "<DIRNAME>" + Screen.Location("pc2") + "</DIRNAME>")));
			// The folder's removal is confirmed on disk, not only through the reply code.
			Assert.False(Directory.Exists(Screen.Location("pc2")));
			// Asking the program to execute its own executable is expected to be refused with code
			// 3.
			Assert.Equal(3, ProActiv.Error(pc.Send("EXECUTEFILE", "<FILENAME>[APPPATH]\\Bite3.exe</FILENAME>")));
		}
	}

	/// <summary>
	/// Reads the configuration, changes FriendlyName and sends it back, then checks the home-screen
	/// header and instr.xml before restoring an empty name.
	/// </summary>
	[Fact]
	public void InstrumentConfig_GetAndSet_SavedAndShownOnHomeScreen()
	{
		// The configuration carries the log files; earlier tests' logs are left out.
		ProgramFixture.Ui(delegate { utility.DeleteLogFiles(); return 0; });
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			XmlElement rsp = pc.Send("INSTRUMENTCONFIG_GET", "");
			Assert.Equal(0, ProActiv.Error(rsp));
			// DATA holds a whole BITE3.CONFIG document, so its inner XML can be loaded and edited
			// as a separate XmlDocument.
			string strXml = rsp["DATA"].InnerXml;
			Assert.Contains("<BITE3.CONFIG>", strXml);
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(strXml);
			// Only the first FriendlyName element is changed; the rest of the configuration goes
			// back as it was received.
			doc.GetElementsByTagName("FriendlyName")[0].InnerText = "FromPC";
			Assert.Equal(0, ProActiv.Error(pc.Send("INSTRUMENTCONFIG_SET", doc.OuterXml)));
		}
		// The header changes on the UI thread some time after the reply, so it is polled for up to
		// 20 s; the expected text is the name, a space, then the product, e.g. "FromPC " followed
		// by Product.
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Text(utility.gobjMain, "lblHeader1") == "FromPC " + utility.gobjInfo.Product; }, 20));
		Assert.Contains("FromPC", File.ReadAllText(Screen.Location("instr.xml")));
		// Clears the name, saves instr.xml and redraws the welcome screen on the UI thread, so
		// later tests in this process see the default header.
		ProgramFixture.Ui(delegate { utility.gobjInfo.FriendlyName = ""; utility.gobjInfo.Save(); utility.gobjMain.UpdateWelcomeScreen(); return 0; });
	}

	[Fact]
	public void DataCommands_ListGetSetDelete_OnSavedTests()
	{
		// AddString creates the site and string configuration; the UI-thread delegate then saves
		// one record under it.
		clsString objString = MeasureTests.AddString("PcSite", "PcString");
		string strFile = ProgramFixture.Ui(delegate
		{
			// One record for cell 1; its impedance of 0.42 is what DATA_GETFILE must later return
			// as the text "0.42".
			clsStringTest t = new clsStringTest(objString);
			stDataRecord r = new stDataRecord();
			r.CellNumber = 1;
			r.StrapNumber = "";
			r.Impedance = 0.42f;
			r.DCVolts = 2.1f;
			t.mcolRecords.Add(r);
			t.SaveStringTest(false);
			// Refreshes the program's test list so DATA_GETLIST includes the file just saved.
			utility.gobjConfigStrings.RefreshAllTests();
			// The saved file's name is generated, so it is taken as the first file in
			// Data\PcSite\PcString, the only one saved there in this test.
			return Directory.GetFiles(Path.Combine(utility.gobjInfo.DataPath, "Data", "PcSite", "PcString"))[0];
		});
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			XmlElement list = pc.Send("DATA_GETLIST", "");
			Assert.Equal(0, ProActiv.Error(list));
			string strPath = null;
			// The path comes from a FilePath child when one exists, otherwise from the element's
			// whole text; if several TEST entries mention PcString, the last one wins.
			foreach (XmlElement t in list.GetElementsByTagName("TEST"))
				if (t.InnerXml.Contains("PcString"))
					strPath = t["FilePath"] != null ? t["FilePath"].InnerText : t.InnerText;
			Assert.NotNull(strPath);

			// DATA_GETFILE takes a bare path as its payload, unlike the tag-wrapped file commands
			// in the first test.
			XmlElement test = pc.Send("DATA_GETFILE", Path.Combine(utility.gobjInfo.DataPath, "Data", "PcSite", "PcString", Path.GetFileName(strFile)));
			Assert.Equal(0, ProActiv.Error(test));
			XmlElement data = (XmlElement)test.GetElementsByTagName("BITE3.DATA")[0];
			// The impedance is compared as text, so it must round-trip as exactly "0.42".
			Assert.Equal("0.42", data["DATA"]["RECORD"]["Impedance"].InnerText);

			// The same test sent back under another string is saved there.
			data["HEADER"]["String"].InnerText = "PcCopy";
			// DATA_SETFILE files the test by its header's site and string, so it lands in
			// Data\PcSite\PcCopy under the original file name.
			Assert.Equal(0, ProActiv.Error(pc.Send("DATA_SETFILE", data.OuterXml)));
			string strCopy = Path.Combine(utility.gobjInfo.DataPath, "Data", "PcSite", "PcCopy", Path.GetFileName(strFile));
			Assert.True(File.Exists(strCopy));
			Assert.Equal(0, ProActiv.Error(pc.Send("DATA_DELETEFILE", strCopy)));
			// Deleting the only test in PcCopy also removes the now-empty string folder.
			Assert.False(Directory.Exists(Path.GetDirectoryName(strCopy)));
			// A second delete of the same, now missing, path reports code 1.
			Assert.Equal(1, ProActiv.Error(pc.Send("DATA_DELETEFILE", strCopy)));
		}
	}

	[Fact]
	public void StringConfig_GetClearSet()
	{
		MeasureTests.AddString("CfgSite", "CfgString");
		string strConfig = Path.Combine(utility.gobjInfo.DataPath, "Config");
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			XmlElement rsp = pc.Send("STRINGCONFIG_GET", "");
			// The BITE3.STRINGS element is kept so it can be sent back after the clear.
			XmlElement strings = (XmlElement)rsp.GetElementsByTagName("BITE3.STRINGS")[0];
			Assert.Contains("CfgString", strings.InnerXml);
			// The file count is taken before the clear; after SET at least that many files must
			// exist again.
			int intCount = Directory.GetFiles(strConfig).Length;
			Assert.Equal(0, ProActiv.Error(pc.Send("STRINGCONFIG_CLEAR", "")));
			// CLEAR leaves the Config folder with no files at all.
			Assert.Empty(Directory.GetFiles(strConfig));
			Assert.Equal(0, ProActiv.Error(pc.Send("STRINGCONFIG_SET", strings.OuterXml)));
			Assert.True(Directory.GetFiles(strConfig).Length >= intCount);
			bool blnFound = false;
			// File names are not predicted, so any file in Config that contains CfgString
			// satisfies the check.
			foreach (string f in Directory.GetFiles(strConfig))
				blnFound |= File.ReadAllText(f).Contains("CfgString");
			Assert.True(blnFound);
		}
	}

	[Fact]
	public void StatusUpdateFwMinRegisterWrite_AndUnknownCommand()
	{
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			// The STATUS payload is plain text, which must appear in lblStatus within 20 s.
			Assert.Equal(0, ProActiv.Error(pc.Send("STATUS", "Hello from the PC")));
			Assert.True(Screen.WaitText(utility.gobjMain, "lblStatus", "Hello from the PC", 20));
			// The status text colour must differ from the info panel's background, so the message
			// is visible.
			Assert.NotEqual(Screen.Field<System.Windows.Forms.Control>(utility.gobjMain, "pnlInfo").BackColor, Screen.Field<System.Windows.Forms.Control>(utility.gobjMain, "lblStatus").ForeColor);
			// UPDATE, then a file pushed into Updates, then UPDATECOMPLETE; the last step must
			// leave a "complete" marker file in Updates.
			Assert.Equal(0, ProActiv.Error(pc.Send("UPDATE", "")));
			Assert.Equal(0, ProActiv.Error(pc.ReceiveFile(new byte[] { 1, 2, 3 }, "[APPPATH]\\Updates\\new.bin")));
			Assert.Equal(0, ProActiv.Error(pc.Send("UPDATECOMPLETE", "")));
			Assert.True(File.Exists(Screen.Location(Path.Combine("Updates", "complete"))));
			// FWMIN refuses a payload that does not parse as a version with code 1, and stores a
			// valid one in the info object.
			Assert.Equal(1, ProActiv.Error(pc.Send("FWMIN", "not a version")));
			Assert.Equal(0, ProActiv.Error(pc.Send("FWMIN", "1.0.0.0")));
			Assert.Equal("1.0.0.0", utility.gobjInfo.FWVersionMinimum);
			Assert.Equal(0, ProActiv.Error(pc.Send("REGISTER_WRITE", "147")));
			// The control register keeps its last written byte in a private field, read here by
			// reflection: 147 written must read back as 147.
			Assert.Equal((byte)147, (byte)typeof(clsControlRegister).GetField("mbytRegister", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(utility.gobjSystem.mobjControlRegister));
			XmlElement rsp = pc.Send("NOSUCHCOMMAND", "");
			// An unknown command fails with FAILURE_UNRECOGNIZED and the fixed ERRORMSG text.
			Assert.Equal((int)Dalleno.CE.Control.DallenoControl.eRspStatus.FAILURE_UNRECOGNIZED, ProActiv.Error(rsp));
			Assert.Equal("Command not recognized", rsp["ERRORMSG"].InnerText);
		}
		// Clears the status overlay left by the STATUS command.
		ProgramFixture.Ui(delegate { utility.gobjMain.DisplayStatus("", true); return 0; });
	}

	[Fact]
	public void UpdateFirmware_ControlNow_ThroughVersionCheckAndFlashWriter()
	{
		int intRS;
		using (ProActiv pc = new ProActiv(mobjProgram.PC.Peer))
		{
			Assert.Equal(0, ProActiv.Error(pc.ReceiveFile(System.Text.Encoding.ASCII.GetBytes("FirmwareVersion=2.0.0.0\r\nFirmwareFile=bite3.hex\r\n"), "[APPPATH]\\firmware\\firmware.ini")));
			Assert.Equal(0, ProActiv.Error(pc.ReceiveFile(System.Text.Encoding.ASCII.GetBytes(":00000001FF\r\n"), "[APPPATH]\\firmware\\bite3.hex")));
			// Control value 4 creates the donotupdate marker in the firmware folder and value 0
			// removes it again; the marker is gone before UPDATEFIRMWARE_NOW is sent.
			Assert.Equal(0, ProActiv.Error(pc.Send("UPDATEFIRMWARE_CONTROL", "4")));
			Assert.True(File.Exists(Screen.Location(Path.Combine("firmware", "donotupdate"))));
			Assert.Equal(0, ProActiv.Error(pc.Send("UPDATEFIRMWARE_CONTROL", "0")));
			Assert.False(File.Exists(Screen.Location(Path.Combine("firmware", "donotupdate"))));
			// The board's 1.2.3.4 is below the new minimum: the version check asks for the update.
			Assert.Equal(0, ProActiv.Error(pc.Send("FWMIN", "2.0.0.0")));
			// The board's RS count is taken before the update, so the reconnect afterwards shows
			// as a higher count.
			intRS = mobjProgram.Board.Count("RS");
			Assert.Equal(0, ProActiv.Error(pc.Send("UPDATEFIRMWARE_NOW", "0")));
		}
		// The update runs in the background; its success is read from the program's event log for
		// up to 60 s.
		Assert.True(ProgramFixture.WaitFor(delegate { return File.ReadAllText(Screen.Location("~bite3.event.log")).Contains("Updating Toshiba: succeeded"); }, 60));
		// The link to the board comes back afterwards: the version is asked again.
		Assert.True(ProgramFixture.WaitFor(delegate { return mobjProgram.Board.Count("RS") > intRS && utility.gobjSystem.InternalCommsOK && utility.gobjSystem.Toshiba.FWVersion == "1.2.3.4"; }, 60));
		ProgramFixture.Ui(delegate { utility.gobjInfo.FWVersionMinimum = "1.0.0.0"; utility.gobjInfo.Save(); utility.gobjSystem.ResetToshiba(); return 0; });
		Assert.True(utility.gobjSystem.Toshiba.IsOK);
	}
}
