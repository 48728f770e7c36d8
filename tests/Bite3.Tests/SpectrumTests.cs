/*
 * Opens the spectrum analyzer and measures a strap ripple and then a CT ripple through the board
 * model. After each measurement it locates the strongest spectrum bin with Peak. It then toggles
 * the bandwidth, prints to the COM1 peer and closes the form.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Bite3;
using Xunit;

[Collection("Program")]
public class SpectrumTests
{
	private ProgramFixture mobjProgram;

	public SpectrumTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	/// <summary>
	/// Scans DFTMag bins 1 to 599, skipping bin 0, and returns the first index holding the largest
	/// magnitude; a 120 Hz ripple peaks at bin 120, so a bin is 1 Hz wide here.
	/// </summary>
	private int Peak(frmSpectrum pobjForm, out double pdblMax)
	{
		double[] arrMag = Screen.Field<double[]>(pobjForm, "DFTMag");
		int intPeak = 1;
		for (int i = 1; i < 600; i++)
			if (arrMag[i] > arrMag[intPeak])
				intPeak = i;
		pdblMax = arrMag[intPeak];
		return intPeak;
	}

	[Fact]
	public void SpectrumAnalyzer_ShowsRipplePeak_OnStrapAndCT_TogglesBandwidth_Prints()
	{
		mobjProgram.Board.Set("Touch=L\n");
		Screen.Click(utility.gobjMain, "mnuSpectrumAnalyzer");
		frmSpectrum frm = Screen.Find<frmSpectrum>(20);
		double dblMax;

		// Strap: the V channel.
		Assert.Equal("Done", MeasureTests.Measure(mobjProgram.Board, frm, "Touch=S\nStrapResistance=0.0002\nRippleAmps=1\nRippleHz=120\n"));
		// A measurement fills 1200 input samples.
		Assert.Equal(1200, Screen.Field<float[]>(frm, "mDataIn").Length);
		Assert.Equal(120, Peak(frm, out dblMax));

		// CT: the X channel, in RMS amps.
		Assert.Equal("Done", MeasureTests.Measure(mobjProgram.Board, frm, "Touch=S\nCTType=1\nStrapResistance=0.0002\nRippleAmps=2\nRippleHz=180\n"));
		Assert.Equal(180, Peak(frm, out dblMax));
		// A 2 A ripple must show a peak magnitude between 1.9 and 2.1.
		Assert.InRange(dblMax, 1.9, 2.1);

		Assert.False(Screen.Field<bool>(frm, "mbWide"));
		Screen.Click(frm, "menuBandwidth");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Field<bool>(frm, "mbWide"); }, 20));

		using (PortReader printer = new PortReader(mobjProgram.PC.Peer))
		{
			Screen.Click(frm, "menuPrint");
			// The print is treated as finished once more than 1000 bytes have arrived and the
			// status panel is hidden again; the first byte must be 27.
			Assert.True(ProgramFixture.WaitFor(delegate { return printer.Count > 1000 && !ProgramFixture.Ui(delegate { return Screen.Field<Panel>(frm, "pnlStatus").Visible; }); }, 60));
			Assert.Equal(27, printer.Bytes[0]);
		}
		// Escape is sent before the Close click.
		Dialogs.Key(frm, Keys.Escape);
		Screen.Click(frm, "menuClose");
		Assert.True(ProgramFixture.WaitFor(delegate { return Screen.Find<frmSpectrum>(0) == null; }, 20));
	}
}
