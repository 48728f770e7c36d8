// Stand-in for the PC program "ProActiv": sends one DALLENO.COMMAND to a serial port path and
// prints the DALLENO.RESPONSE. RECEIVEFILE sends a local file in base64 blocks with their CRC;
// SENDFILE fetches a file block by block, checks each CRC and joins the blocks.
//   ProActiv <port> <CMD> [DATA-xml]
//   ProActiv <port> RECEIVEFILE <local file> <instrument file>
//   ProActiv <port> SENDFILE <instrument file> <local file>
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Xml;

public class ProActiv : IDisposable
{
	public const int BlockSize = 5120;
	private SerialPort mobjPort;

	public ProActiv(string pstrPort)
	{
		mobjPort = new SerialPort(pstrPort, 115200, Parity.None, 8, StopBits.One);
		mobjPort.Handshake = Handshake.RequestToSend;
		mobjPort.Encoding = new UTF8Encoding();
		mobjPort.ReadTimeout = 500;
		mobjPort.Open();
	}

	public void Dispose()
	{
		mobjPort.Close();
	}

	public static string Command(string pstrCmd, string pstrData, string pstrBin)
	{
		return "<DALLENO.COMMAND><CMD>" + pstrCmd + "</CMD><DATA>" + pstrData + "</DATA>" + pstrBin + "</DALLENO.COMMAND>";
	}

	/// <summary>Writes raw text and returns the first whole response, or "" after the timeout.</summary>
	public string SendRaw(string pstrText, int pintTimeoutMs)
	{
		byte[] arrData = Encoding.UTF8.GetBytes(pstrText);
		mobjPort.Write(arrData, 0, arrData.Length);
		StringBuilder sb = new StringBuilder();
		DateTime datEnd = DateTime.Now.AddMilliseconds(pintTimeoutMs);
		byte[] arrBuffer = new byte[8192];
		while (DateTime.Now < datEnd)
		{
			int intEnd = sb.ToString().IndexOf("</DALLENO.RESPONSE>");
			if (intEnd >= 0)
				return sb.ToString().Substring(0, intEnd + "</DALLENO.RESPONSE>".Length);
			try
			{
				int n = mobjPort.Read(arrBuffer, 0, arrBuffer.Length);
				sb.Append(Encoding.UTF8.GetString(arrBuffer, 0, n));
			}
			catch (TimeoutException)
			{
			}
		}
		return "";
	}

	public XmlElement Send(string pstrCmd, string pstrData)
	{
		return Parse(SendRaw(Command(pstrCmd, pstrData, ""), 20000));
	}

	public static XmlElement Parse(string pstrResponse)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(pstrResponse);
		return doc.DocumentElement;
	}

	public static int Error(XmlElement pobjRsp)
	{
		return Convert.ToInt32(pobjRsp["ERROR"].InnerText);
	}

	/// <summary>Sends a local file to the instrument; returns the last response.</summary>
	public XmlElement ReceiveFile(byte[] parrFile, string pstrRemote)
	{
		XmlElement rsp = null;
		int intBlock = 0;
		for (int intPos = 0; intPos < parrFile.Length || intBlock == 0; intPos += BlockSize, intBlock++)
		{
			byte[] arrBlock = new byte[Math.Min(BlockSize, parrFile.Length - intPos)];
			Array.Copy(parrFile, intPos, arrBlock, 0, arrBlock.Length);
			string strBin = "<BIN><BDATA>" + Convert.ToBase64String(arrBlock) + "</BDATA><CRC>" + Crc16(arrBlock) + "</CRC></BIN>";
			rsp = Parse(SendRaw(Command("RECEIVEFILE", "<FILENAME>" + pstrRemote + "</FILENAME><FILESIZE>" + parrFile.Length +
				"</FILESIZE><BLOCK>" + intBlock + "</BLOCK>", strBin), 20000));
			if (Error(rsp) != 0)
				break;
		}
		return rsp;
	}

	/// <summary>Fetches a file from the instrument; null when a response fails or a CRC is wrong.</summary>
	public byte[] SendFile(string pstrRemote)
	{
		MemoryStream ms = new MemoryStream();
		long lngSize = 1;
		while (ms.Length < lngSize)
		{
			XmlElement rsp = Send("SENDFILE", "<FILENAME>" + pstrRemote + "</FILENAME><OFFSET>" + ms.Length + "</OFFSET>");
			if (Error(rsp) != 0)
				return null;
			lngSize = Convert.ToInt64(rsp["DATA"]["FILESIZE"].InnerText);
			if (lngSize == 0)
				break;
			byte[] arrBlock = Convert.FromBase64String(rsp["BIN"]["BDATA"].InnerText);
			if (Crc16(arrBlock).ToString() != rsp["BIN"]["CRC"].InnerText.Trim())
				return null;
			ms.Write(arrBlock, 0, arrBlock.Length);
		}
		return ms.ToArray();
	}

	/// <summary>The CRC the instrument's library uses (Dalleno.CE.Control.Crc).</summary>
	public static ushort Crc16(byte[] parrData)
	{
		return Dalleno.CE.Control.Crc.generate_crc(parrData);
	}

	public static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: ProActiv <port> <CMD> [DATA-xml] | RECEIVEFILE <local> <remote> | SENDFILE <remote> <local>");
			return 2;
		}
		using (ProActiv pc = new ProActiv(args[0]))
		{
			string strCmd = args[1].ToUpper();
			if (strCmd == "RECEIVEFILE" && args.Length > 3)
			{
				XmlElement rsp = pc.ReceiveFile(File.ReadAllBytes(args[2]), args[3]);
				Console.WriteLine(rsp.OuterXml);
				return Error(rsp) == 0 ? 0 : 1;
			}
			if (strCmd == "SENDFILE" && args.Length > 3)
			{
				byte[] arrFile = pc.SendFile(args[2]);
				if (arrFile == null)
				{
					Console.WriteLine("SENDFILE failed");
					return 1;
				}
				File.WriteAllBytes(args[3], arrFile);
				Console.WriteLine(arrFile.Length + " bytes written to " + args[3]);
				return 0;
			}
			string strRsp = pc.SendRaw(Command(strCmd, args.Length > 2 ? args[2] : "", ""), 20000);
			Console.WriteLine(strRsp == "" ? "no response" : strRsp);
			return strRsp == "" ? 1 : 0;
		}
	}
}
