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
