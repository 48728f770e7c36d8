using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A socat pty pair: the program's side linked as COM&lt;n&gt; in Folder (the working
/// directory, where Mono's SerialPort looks for it), the far side as COM&lt;n&gt;.peer.</summary>
public class PtyPair : IDisposable
{
	public string Folder;
	public string Peer;
	private Process mobjSocat;

	public PtyPair(int pintPort) : this(AppDomain.CurrentDomain.BaseDirectory, pintPort) { }

	public PtyPair(string pstrFolder, int pintPort)
	{
		Folder = pstrFolder;
		string strLink = Path.Combine(Folder, "COM" + pintPort);
		Peer = strLink + ".peer";
		File.Delete(strLink);
		File.Delete(Peer);
		mobjSocat = Process.Start(new ProcessStartInfo("socat",
			"pty,raw,echo=0,link=" + strLink + " pty,raw,echo=0,link=" + Peer) { UseShellExecute = false });
		for (int i = 0; i < 100 && !(File.Exists(strLink) && File.Exists(Peer)); i++)
			Thread.Sleep(50);
		Environment.CurrentDirectory = Folder;
	}

	public void Dispose()
	{
		try { mobjSocat.Kill(); mobjSocat.WaitForExit(); } catch { }
	}
}

/// <summary>The controller board stand-in on the far end of a pty pair.</summary>
public class BoardProcess : IDisposable
{
	public PtyPair Pty;
	public string Settings;
	private Process mobjBoard;
	private int mintChanges;
	private string mstrBase;

	public BoardProcess(int pintPort, string pstrSettings) : this(AppDomain.CurrentDomain.BaseDirectory, pintPort, pstrSettings) { }

	public BoardProcess(string pstrFolder, int pintPort, string pstrSettings)
	{
		Pty = new PtyPair(pstrFolder, pintPort);
		Settings = Path.Combine(Pty.Folder, "board" + pintPort + ".txt");
		mstrBase = pstrSettings;
		File.WriteAllText(Settings, pstrSettings);
		mobjBoard = Process.Start(new ProcessStartInfo("mono",
			"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Board.exe") + "\" \"" + Pty.Peer + "\" \"" + Settings + "\"")
			{ UseShellExecute = false, RedirectStandardError = true });
		StreamWriter objLog = new StreamWriter(new FileStream(Settings + ".out", FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
		mobjBoard.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (objLog) objLog.WriteLine(e.Data); };
		mobjBoard.BeginErrorReadLine();
		Thread.Sleep(700);
	}

	/// <summary>How many times the board has been sent this command.</summary>
	public int Count(string pstrCmd)
	{
		int n = 0;
		foreach (string l in File.ReadAllLines(Settings + ".out"))
			if (l.StartsWith("board: " + pstrCmd + " "))
				n++;
		return n;
	}

	/// <summary>Changes the model from the starting one; the board reads the file again when it
	/// changes.</summary>
	public void Set(string pstrSettings)
	{
		File.WriteAllText(Settings + ".new", mstrBase + pstrSettings);
		File.SetLastWriteTimeUtc(Settings + ".new", DateTime.UtcNow.AddSeconds(mintChanges++ % 2 + 1));
		File.Delete(Settings);
		File.Move(Settings + ".new", Settings);
		Thread.Sleep(100);
	}

	public void Dispose()
	{
		try { mobjBoard.Kill(); mobjBoard.WaitForExit(); } catch { }
		Pty.Dispose();
	}
}

/// <summary>Collects what arrives at the far end of the PC link's pty (the printer's side).</summary>
public class PortReader : IDisposable
{
	public System.Collections.Generic.List<byte> Bytes = new System.Collections.Generic.List<byte>();
	private System.IO.Ports.SerialPort mobjPort;
	private Thread mobjThread;
	private volatile bool mblnRun = true;

	public PortReader(string pstrPath)
	{
		mobjPort = new System.IO.Ports.SerialPort(pstrPath);
		mobjPort.ReadTimeout = 200;
		mobjPort.Open();
		mobjThread = new Thread(delegate()
		{
			byte[] arrBuffer = new byte[4096];
			while (mblnRun)
			{
				try
				{
					int n = mobjPort.Read(arrBuffer, 0, arrBuffer.Length);
					lock (Bytes)
						for (int i = 0; i < n; i++)
							Bytes.Add(arrBuffer[i]);
				}
				catch (TimeoutException)
				{
				}
			}
		});
		mobjThread.Start();
	}

	public int Count
	{
		get { lock (Bytes) return Bytes.Count; }
	}

	public void Dispose()
	{
		mblnRun = false;
		mobjThread.Join();
		mobjPort.Close();
	}
}
