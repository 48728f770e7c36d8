/*
 * Tests the PC link command handling of DallenoControl. Each test gets a new instance: its field
 * initialisers open pty 41, and its constructor sets the control up on it, puts a ProActiv on the
 * pty's peer end and empties a pcfiles folder beside the test binaries. ProActiv sends an XML
 * command and returns the response element, and ProActiv.Error reads its status number. Dispose
 * closes the PC side first, then the control, then the pty.
 */
using System;
using System.IO;
using System.Xml;
using Dalleno.CE.Control;
using Xunit;

/// <summary>The PC link as the program sets it up: DallenoControl.Setup on a pty, the ProActiv
/// stand-in on the other end.</summary>
public class DallenoControlTests : IDisposable
{
	/// <summary>
	/// Created with the instance, before the constructor calls Setup(41).
	/// </summary>
	private PtyPair mobjPty = new PtyPair(41);
	private DallenoControl mobjControl = new DallenoControl();
	private ProActiv mobjPC;
	private string mstrDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pcfiles");

	public DallenoControlTests()
	{
		Assert.True(mobjControl.Setup(41, "UTF8"));
		mobjPC = new ProActiv(mobjPty.Peer);
		// Clears whatever an earlier test left, so file lists and existence checks start from an
		// empty folder.
		if (Directory.Exists(mstrDir))
			Directory.Delete(mstrDir, true);
		Directory.CreateDirectory(mstrDir);
	}

	public void Dispose()
	{
		mobjPC.Dispose();
		mobjControl.Dispose();
		mobjPty.Dispose();
	}

	[Fact]
	public void WhoIs_AnswersFromHandler_OrErrorWithoutOne()
	{
		// With no ERequestWhoIsEvent handler, the status is 1.
		Assert.Equal(1, ProActiv.Error(mobjPC.Send("WHOIS", "")));
		// The handler's xml becomes the content of the response's DATA element.
		mobjControl.ERequestWhoIsEvent += delegate(ref string xml) { xml = "<VENDOR>V</VENDOR>"; };
		XmlElement rsp = mobjPC.Send("WHOIS", "");
		Assert.Equal(0, ProActiv.Error(rsp));
		Assert.Equal("V", rsp["DATA"]["VENDOR"].InnerText);
	}

	[Fact]
	public void GetFileList_ListsFoldersAndFilesWithSizes()
	{
		Directory.CreateDirectory(Path.Combine(mstrDir, "sub"));
		File.WriteAllText(Path.Combine(mstrDir, "a.txt"), "12345");
		XmlElement rsp = mobjPC.Send("GETFILELIST", "<PATH>" + mstrDir + "</PATH>");
		Assert.Equal("sub", rsp["DATA"]["DIRECTORY"].GetAttribute("DISPLAY"));
		// SIZE is the length in bytes: five ASCII characters give 5.
		Assert.Equal("5", rsp["DATA"]["FILE"].GetAttribute("SIZE"));

		// A name with an ampersand and an apostrophe still gives a list that parses.
		File.WriteAllText(Path.Combine(mstrDir, "R&D's.txt"), "1");
		rsp = mobjPC.Send("GETFILELIST", "<PATH>" + mstrDir + "</PATH>");
		// The XPath picks the file by SIZE 1, since a.txt has 5, and its DISPLAY must come back
		// unescaped.
		Assert.Equal("R&D's.txt", ((XmlElement)rsp.SelectSingleNode("DATA/FILE[@SIZE='1']")).GetAttribute("DISPLAY"));
	}

	[Fact]
	public void ReceiveFileThenSendFile_RoundTripsSeveralBlocks()
	{
		// Two full blocks plus a short third block of 777 bytes; seed 5 gives the same bytes on
		// every run.
		byte[] arrFile = new byte[ProActiv.BlockSize * 2 + 777];
		new Random(5).NextBytes(arrFile);
		// The in folder doesn't exist yet; the received file must still be written there.
		string strRemote = Path.Combine(mstrDir, "in", "file.bin");
		Assert.Equal(0, ProActiv.Error(mobjPC.ReceiveFile(arrFile, strRemote)));
		Assert.Equal(arrFile, File.ReadAllBytes(strRemote));
		Assert.Equal(arrFile, mobjPC.SendFile(strRemote));
		// Asking for a file that doesn't exist gives status 4.
		Assert.Equal(4, ProActiv.Error(mobjPC.Send("SENDFILE", "<FILENAME>" + strRemote + ".none</FILENAME><OFFSET>0</OFFSET>")));
	}

	[Fact]
	public void ReceiveFile_CrcMismatchIsError1()
	{
		// Built by hand so the CRC, 1, doesn't match the three data bytes; the status is 1 and no
		// file is written.
		string strCmd = ProActiv.Command("RECEIVEFILE", "<FILENAME>" + Path.Combine(mstrDir, "x") + "</FILENAME><FILESIZE>3</FILESIZE><BLOCK>0</BLOCK>",
			"<BIN><BDATA>" + Convert.ToBase64String(new byte[] { 1, 2, 3 }) + "</BDATA><CRC>1</CRC></BIN>");
		Assert.Equal(1, ProActiv.Error(ProActiv.Parse(mobjPC.SendRaw(strCmd, 20000))));
		Assert.False(File.Exists(Path.Combine(mstrDir, "x")));
	}

	[Fact]
	public void FolderAndFileCommands_WorkAndRefuseBadTargets()
	{
		string strSub = Path.Combine(mstrDir, "new");
		Assert.Equal(0, ProActiv.Error(mobjPC.Send("MKDIR", "<DIRNAME>" + strSub + "</DIRNAME>")));
		// Status 3 is returned for each bad target: a folder that already exists, a rename onto an
		// existing file, a missing file or folder, and a file x that isn't there to execute.
		Assert.Equal(3, ProActiv.Error(mobjPC.Send("MKDIR", "<DIRNAME>" + strSub + "</DIRNAME>")));
		File.WriteAllText(Path.Combine(strSub, "a"), "a");
		File.WriteAllText(Path.Combine(strSub, "c"), "c");
		Assert.Equal(0, ProActiv.Error(mobjPC.Send("RENAMEFILE", "<FROMNAME>" + Path.Combine(strSub, "a") + "</FROMNAME><TONAME>" + Path.Combine(strSub, "b") + "</TONAME>")));
		Assert.True(File.Exists(Path.Combine(strSub, "b")));
		Assert.Equal(3, ProActiv.Error(mobjPC.Send("RENAMEFILE", "<FROMNAME>" + Path.Combine(strSub, "b") + "</FROMNAME><TONAME>" + Path.Combine(strSub, "c") + "</TONAME>")));
		Assert.Equal(0, ProActiv.Error(mobjPC.Send("DELETEFILE", "<FILENAME>" + Path.Combine(strSub, "b") + "</FILENAME>")));
		Assert.Equal(3, ProActiv.Error(mobjPC.Send("DELETEFILE", "<FILENAME>" + Path.Combine(strSub, "b") + "</FILENAME>")));
		Assert.Equal(0, ProActiv.Error(mobjPC.Send("DELETEDIR", "<DIRNAME>" + strSub + "</DIRNAME>")));
		Assert.False(Directory.Exists(strSub));
		Assert.Equal(3, ProActiv.Error(mobjPC.Send("DELETEDIR", "<DIRNAME>" + strSub + "</DIRNAME>")));
		Assert.Equal(3, ProActiv.Error(mobjPC.Send("EXECUTEFILE", "<FILENAME>x</FILENAME>")));
	}

	[Fact]
	public void UnknownCommand_GoesToRequestHandler()
	{
		string strSeen = "";
		mobjControl.ERequestEvent += delegate(DallenoControl s, string cmd, string data, out string rsp, out bool send)
		{
			strSeen = cmd + ":" + data; rsp = "<X>1</X>"; send = true;
			// Returning 0 accepts PING; any other command returns FAILURE_UNRECOGNIZED, which the
			// PC side reads as the status.
			return cmd == "PING" ? 0 : (int)DallenoControl.eRspStatus.FAILURE_UNRECOGNIZED;
		};
		XmlElement rsp1 = mobjPC.Send("PING", "<A>b</A>");
		Assert.Equal("PING:<A>b</A>", strSeen);
		Assert.Equal("1", rsp1["DATA"]["X"].InnerText);
		Assert.Equal((int)DallenoControl.eRspStatus.FAILURE_UNRECOGNIZED, ProActiv.Error(mobjPC.Send("OTHER", "")));
	}
}
