// Stand-in for the instrument's internal controller board, on the far end of the COMInternal
// pty. It speaks clsInterProcIO's framing (command line "CMD[ params]\n", binary commands
// "CMD n\n" + n bytes; reply [raw bytes] "=ec[ data]\n", 128 = OK) and models one battery and
// the instrument's own state from key=value settings (command line, or a settings file that is
// read again whenever it changes):
//   CellVolts, CellImpedance (ohm), StrapResistance (ohm), Touch (C cell, S strap, L leads only,
//   R reversed, O over-voltage, E fault), Leadset (1-6), CTType (0-6), Trigger (a change to 1 is
//   a press of the trigger leadset's button, held until CT 0 resets it),
//   RippleAmps and RippleHz (ripple current through the string), FloatAmps (DC float current
//   through the strap), BattVolts (raw, before
//   the program's BATTV factor), Temperature, BattLevel (tenths), Firmware.
// PM computes I, V and X samples from the last LP parameters and LW waveform: the DAC waveform
// drives the test current (1 A per volt, 1048 DAC codes per volt), V is the current through the
// touched impedance, X is the CT current or the DC voltage; each channel is a count of
// physical value / the hardware's slope for the gain index in LP.
//   Board <port path> [settings file] [key=value ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

public class Board
{
	// Hardware slopes per gain index (physical unit per count), as the instrument's amplifiers give.
	static readonly double[] I_SLOPE = { 1.01e-4 };
	static readonly double[] V_SLOPE = { 1, 5.89e-5, 9.82e-6, 1.62e-6, 2.71e-7, 4.5e-8 };
	static readonly double[] DCV_SLOPE = { 1, 8.79e-3, 2.99e-3, 2.21e-3, 1.04e-3, 2.61e-4, 4.36e-5, 6.98e-6, 1.24e-6 };
	static readonly double[] CT_SLOPE = { 0.0245, 0.00418, 0.00072, 0.000131, 0.0000244 };
	const double DAC_CODES_PER_VOLT = 1048;
	const double AMPS_PER_VOLT = 1;

	Dictionary<string, string> mSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	Dictionary<string, string> mArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	string mSettingsFile;
	DateTime mSettingsTime;
	string[] mLP = new string[0];
	ushort[] mWave = new ushort[0];
	short[] mFrames = new short[0];
	string mTriggerSetting = "0";
	bool mTriggerLatched;

	public static int Main(string[] args)
	{
		Board b = new Board();
		for (int i = 1; i < args.Length; i++)
		{
			int eq = args[i].IndexOf('=');
			if (eq > 0)
				b.mArgs[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
			else
				b.mSettingsFile = args[i];
		}
		SerialPort port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
		port.Encoding = Encoding.GetEncoding(28591);
		port.Open();
		Console.Error.WriteLine("board stand-in on " + args[0]);
		StringBuilder line = new StringBuilder();
		while (true)
		{
			int c = port.ReadByte();
			if (c < 0)
				break;
			if (c == '\r')
				continue;
			if (c != '\n')
			{
				line.Append((char)c);
				continue;
			}
			string cmd = line.ToString();
			line.Length = 0;
			if (cmd == "")
				continue;
			string[] parts = cmd.Split(new char[] { ' ' }, 2);
			byte[] bin = null;
			if (parts[0] == "LW" && parts.Length > 1)
			{
				bin = new byte[int.Parse(parts[1])];
				for (int n = 0; n < bin.Length; n++)
					bin[n] = (byte)port.ReadByte();
			}
			byte[] raw = null;
			string reply;
			try
			{
				reply = b.Answer(parts[0], parts.Length > 1 ? parts[1] : "", bin, out raw);
			}
			catch (Exception ex)
			{
				reply = "=129 " + ex.Message;
			}
			if (raw != null)
				port.Write(raw, 0, raw.Length);
			port.Write(reply + "\n");
		}
		return 0;
	}

	string Get(string key, string def)
	{
		if (mSettingsFile != null && File.Exists(mSettingsFile) && File.GetLastWriteTimeUtc(mSettingsFile) != mSettingsTime)
		{
			mSettingsTime = File.GetLastWriteTimeUtc(mSettingsFile);
			mSettings.Clear();
			foreach (string l in File.ReadAllLines(mSettingsFile))
			{
				int eq = l.IndexOf('=');
				if (eq > 0)
					mSettings[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
			}
		}
		string v;
		if (mArgs.TryGetValue(key, out v) || mSettings.TryGetValue(key, out v))
			return v;
		return def;
	}

	double Num(string key, double def)
	{
		return double.Parse(Get(key, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
	}

	int LP(int index)
	{
		return (int)double.Parse(mLP[index], CultureInfo.InvariantCulture);
	}

	public string Answer(string cmd, string args, byte[] bin, out byte[] raw)
	{
		raw = null;
		Console.Error.WriteLine("board: " + cmd + " " + (bin != null ? bin.Length + " bytes" : args));
		switch (cmd)
		{
			case "RS": return "=128 " + Get("Firmware", "1.0.0.0");
			case "BP": return "=128 " + Get("BattLevel", "10");
			case "VT":
				return "=128 " + Num("Temperature", 25).ToString("0.0", CultureInfo.InvariantCulture) + "," +
					Num("BattVolts", 1.9).ToString("0.00", CultureInfo.InvariantCulture);
			case "CC": return "=128 " + Get("Touch", "C") + "," + Get("Leadset", "2") + "," + Get("CTType", "0");
			case "CT":
				string trigger = Get("Trigger", "0");
				if (trigger != mTriggerSetting && trigger == "1")
					mTriggerLatched = true;
				mTriggerSetting = trigger;
				if (args != "1")
					mTriggerLatched = false;
				return "=128 " + (mTriggerLatched ? "1" : "0");
			case "LB": case "ES": case "ET": case "SE": return "=128";
			case "RP": return "=128 " + string.Join(", ", mLP);
			case "LP":
				string[] lp = args.Split(',');
				if (lp.Length < 27)
					return "=129 " + lp.Length + " parameters";
				mLP = lp;
				return "=128";
			case "LW":
				if (bin == null || bin.Length < 6)
					return "=129 no waveform";
				mWave = new ushort[(bin.Length - 6) / 2];
				for (int i = 0; i < mWave.Length; i++)
					mWave[i] = (ushort)(bin[6 + 2 * i] | bin[7 + 2 * i] << 8);
				return "=128";
			case "PM":
				if (mLP.Length < 27)
					return "=129 no parameters";
				Measure();
				return "=128";
			case "RR":
				string[] rr = args.Split(',');
				int start = int.Parse(rr[0]), count = int.Parse(rr[1]);
				raw = new byte[count * 6];
				for (int i = 0; i < count * 3 && (start * 3 + i) < mFrames.Length; i++)
				{
					raw[2 * i] = (byte)(mFrames[start * 3 + i] & 0xFF);
					raw[2 * i + 1] = (byte)((ushort)mFrames[start * 3 + i] >> 8);
				}
				return "=128";
			default: return "=129 unknown command";
		}
	}

	/// <summary>Fills mFrames with SampleCount frames of I, V, X counts.</summary>
	void Measure()
	{
		int adc3mux = LP(0), isource = LP(1), iGain = LP(3), vGain = LP(4), dcvGain = LP(5), eiGain = LP(7);
		double sampleFreq = LP(21);
		int count = LP(18);
		string touch = Get("Touch", "C");
		double z = touch == "C" || touch == "R" ? Num("CellImpedance", 0.0005) : touch == "S" ? Num("StrapResistance", 0.0002) : 0;
		double dc = touch == "C" ? Num("CellVolts", 2.1) : touch == "R" ? -Num("CellVolts", 2.1) : touch == "O" ? 100 : touch == "S" ? Num("FloatAmps", 0) * z : 0;
		double ripple = Num("RippleAmps", 0) * Math.Sqrt(2), rippleHz = Num("RippleHz", 120);
		double mean = 0;
		foreach (ushort w in mWave)
			mean += w;
		mean = mWave.Length > 0 ? mean / mWave.Length : 0;
		mFrames = new short[count * 3];
		for (int i = 0; i < count; i++)
		{
			double t = i / sampleFreq;
			double amps = (isource != 0 && mWave.Length > 0) ? (mWave[i % mWave.Length] - mean) / DAC_CODES_PER_VOLT * AMPS_PER_VOLT : 0;
			double rippleNow = ripple * Math.Sin(2 * Math.PI * rippleHz * t);
			mFrames[3 * i] = Count(amps, I_SLOPE, iGain);
			mFrames[3 * i + 1] = Count((amps + rippleNow) * z, V_SLOPE, vGain);
			mFrames[3 * i + 2] = adc3mux == 0 ? Count(rippleNow, CT_SLOPE, eiGain) : Count(dc, DCV_SLOPE, dcvGain);
		}
	}

	static short Count(double value, double[] slopes, int gain)
	{
		double c = value / slopes[Math.Min(Math.Max(gain, 0), slopes.Length - 1)];
		return (short)Math.Max(-8192, Math.Min(8191, Math.Round(c)));
	}
}
