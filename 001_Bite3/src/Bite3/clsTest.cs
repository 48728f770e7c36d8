/*
 * Runs one measurement pass of a hardware self-test over a serial command link and turns the
 * sampled current, voltage and third-channel readings into calibrated values. The constructor
 * picks gain indices, source and sample settings from a test-type number, and for some types it
 * builds a band-pass kernel that also sets the sample rate and count. DoTest hooks a per-byte
 * handler, sends the parameter string, the waveform and the start command, then asks for readback.
 * ProcessBinaryDataAvailable fills the three sample arrays and running sums; DoTest then removes
 * the mean, takes RMS values with optional filtering, and applies calibration and temperature
 * compensation. The UpdateGain methods read the last raw arrays and RMS values to step a gain
 * index for the next pass, while static helpers send simple enable, trigger, connection and LED
 * commands.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using Dalleno.CE.DeviceIO;

namespace Bite3
{
    /// <summary>
    /// Holds the state of one test: the parameter struct, the raw, mean-removed and filtered sample
    /// arrays, the running sums, and the byte-assembly counters shared between DoTest and the data
    /// handler.
    /// </summary>
    public class clsTest : IDisposable
    {

        #region Variables
        /// <summary>
        /// Test types 0 to 9 each have a case, and any other value keeps the struct's defaults.
        /// Cases 0, 1 and 3 call GenerateBandPassKernel, which overwrites SampleFreq and
        /// SampleCount and turns filtering on. Cases 2, 4, 5, 6 and 8 instead set 400 (0x190) or
        /// 800 (0x320) samples at a rate setting of 800. Case 7 sets only Isource, and case 9 sets
        /// nothing.
        /// </summary>
        public  clsTest( int iTestType )
        {
            miTestType = iTestType;
            mintCounter = 0;
            mintIndex = 0;
            mbFilter = false;
            // Each field a case below does not assign keeps the default value of a freshly
            // constructed stTestParams.
            mTestParams = new stTestParams();
            switch (miTestType)
            {
                case 0:      //I2, V3, EIX2, IPmode
                    mTestParams.IGainIndex = 0;
                    mTestParams.VGainIndex = 4;
                    mTestParams.EIGainIndex = 3;
                    mTestParams.Isource = 3;
                    // This case does not set Freq0, so the kernel is built from the Freq0 value
                    // the struct already holds.
                    GenerateBandPassKernel();
                    break;

                case 1:      //I1, V3, Offset, IHmode
                    mTestParams.IGainIndex = 0;
                    mTestParams.VGainIndex = 4;
                    mTestParams.Offset = 0.81f;
                    mTestParams.Isource = 2;
                    GenerateBandPassKernel();
                    break;

                case 2:      //PreDCV0, DCV0
                    mTestParams.Adc3mux = 0x2;
                    mTestParams.DCVGainIndex = 0x4;

                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;

                    mTestParams.Isource = 0;
                    // With these values DoTest allocates 400 entries per channel and asks for 400
                    // × 6 = 2400 bytes of readback.
                    mTestParams.SampleCount = 0x190;
                    mTestParams.SampleFreq = 0x320;
                    break;

                case 3:      //Vpdr, VpdrHR
                    GenerateBandPassKernel();
                    break;

                case 4:      //EIV
                    mTestParams.VGainIndex = 4;

                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;

                    mTestParams.Isource = 0;
                    mTestParams.SampleCount = 0x320;
                    mTestParams.SampleFreq = 0x320;
                    break;

                case 5:      //VIV
                    mTestParams.EIGainIndex = 2;

                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;

                    mTestParams.Isource = 0;
                    mTestParams.SampleCount = 0x320;
                    mTestParams.SampleFreq = 0x320;
                    break;

                case 6:      //EIX, HV
                    mTestParams.Adc3mux = 0x2;
                    mTestParams.DCVGainIndex = 0x6;

                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;

                    mTestParams.Isource = 0;
                    mTestParams.SampleCount = 0x190;
                    mTestParams.SampleFreq = 0x320;
                    break;

                case 7:      //VLX
                    mTestParams.Isource = 0;
                    break;

                case 8:      //Vtrig
                    mTestParams.EIGainIndex = 2;
                    mTestParams.VGainIndex = 3;

                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;

                    mTestParams.Isource = 0;
                    mTestParams.SampleCount = 0x320;
                    mTestParams.SampleFreq = 0x320;
                    break;

                case 9:  // Vnoise
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Results of the last successful DoTest. The raw values are RMS of the arrays with DC
        /// still in, except X without a CT, which is the DC mean. The filt values are RMS after
        /// mean removal and optional filtering. Irms, Vrms and X are the calibrated,
        /// temperature-compensated values.
        /// </summary>
        public float mfIraw;
        public float mfVraw;
        public float mfXraw;
        public float mfIfilt;
        public float mfVfilt;
        public float mfXfilt;
        public float mfIrms;
        public float mfVrms;
        public float mfX;

        public stTestParams mTestParams;
        /// <summary>
        /// Running totals that ProcessBinaryDataAvailable adds to as samples arrive; DoTest divides
        /// each by its array length to get the mean that RemoveDC subtracts.
        /// </summary>
        private float mfIsum;
        private float mfVsum;
        private float mfXsum;
        /// <summary>
        /// Raw samples, sized to SampleCount when DoTest starts and filled by
        /// ProcessBinaryDataAvailable; the UpdateGain methods index them up to SampleCount.
        /// </summary>
        private float[] marrI;
        private float[] marrV;
        private float[] marrX;

        /// <summary>
        /// Filter kernel of iSamplesI + 1 taps, built by GenerateBandPassKernel; it stays null
        /// until a kernel is generated.
        /// </summary>
        private float[] marrH;
        /// <summary>
        /// Filtered outputs, each shorter than its input by the kernel length minus one, so they
        /// cover only the later samples.
        /// </summary>
        private float[] marrIfilt;
        private float[] marrVfilt;
        private float[] marrXfilt;
        /// <summary>
        /// Copies of the raw arrays with the mean subtracted; filtering and the filtered RMS work
        /// on these, not on the raw arrays.
        /// </summary>
        private float[] marrI1;
        private float[] marrV1;
        private float[] marrX1;

        /// <summary>
        /// mintCounter is the byte position 0 to 5 within one six-byte sample frame, and mintIndex
        /// is the sample slot that the next complete frame fills.
        /// </summary>
        private int mintCounter;
        private int mintIndex;
        /// <summary>
        /// Keeps the low byte of a 16-bit value until its high byte arrives on the next call.
        /// </summary>
        private UInt16 muiTemp;
        private int miTestType;
        /// <summary>
        /// Set only by GenerateBandPassKernel, and only when that method finishes without an
        /// exception.
        /// </summary>
        private bool mbFilter;
        #endregion

        #region Destructor
        /// <summary>
        /// Drops the sample array references so a later data byte makes ProcessBinaryDataAvailable
        /// return at once. The kernel and the parameter struct stay in place.
        /// </summary>
        public void Dispose()
        {
            try
            {
                marrI = null;
                marrV = null;
                marrX = null;
                marrI1 = null;
                marrV1 = null;
                marrX1 = null;
                marrIfilt = null;
                marrVfilt = null;
                marrXfilt = null;
                GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies the system's current parameter string into the struct's CSV. An empty string
        /// returns false and leaves CSV as it was. A null string is not equal to "", so it is
        /// copied and returns true.
        /// </summary>
        public Boolean GetTestParams()
        {
            String strParameters = utility.gobjSystem.Toshiba.TestParameters;
            if (strParameters != "")
            {
                mTestParams.CSV = strParameters;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends "ET" with "1" and returns only SendCMD's success flag; DisableTest is the same
        /// call with "0".
        /// </summary>
        public static Boolean EnableTest()
        {
            Boolean bOK = utility.gobjSystem.SendCMD("ET", "1", 10u, 0u, true);
            return bOK;
        }

        public static Boolean DisableTest()
        {
            Boolean bOK = utility.gobjSystem.SendCMD("ET", "0", 10u, 0u, true);
            return bOK;
        }

        /// <summary>
        /// Sends "SE" with "3" and passes back SendCMD's result unchanged.
        /// </summary>
        public static Boolean AckTrigger()
        {
            Boolean bOK = utility.gobjSystem.SendCMD("SE", "3", 5u, 0u, true);
            return bOK;
        }

        /// <summary>
        /// Sends "CC" and reads three single characters from the reply: position 0 is the status,
        /// and positions 2 and 4 are digits for the leadset and CT types. The reply must therefore
        /// hold at least five characters, with digits at 2 and 4. Example: a reply "A,3,7" gives
        /// status "A", leadset 3 and CT 0, because 7 is outside 1 to 6.
        /// </summary>
        public static Boolean CheckConnection(out string strStatus, out int iLeadset, out int iCT)
        {
            Boolean bOK = false;
            strStatus = "E";
            iLeadset = 0;
            iCT = 0;

            // Clears the reply first, so the non-empty check below sees only a reply to this
            // command and not a stale one.
            utility.gobjSystem.Toshiba.ReponseText = "";

            if (utility.gobjSystem.SendCMD("CC", "", 5u, 0u, true) && utility.gobjSystem.Toshiba.ReponseText != "")
            {
                strStatus = Convert.ToString(utility.gobjSystem.Toshiba.ReponseText[0]);

                // Read Leadset Type
                iLeadset = Convert.ToInt32(utility.gobjSystem.Toshiba.ReponseText[2].ToString());
                // Any type number outside 1 to 6 is reported as 0.
                if (iLeadset < 1 || iLeadset > 6)
                {
                    iLeadset = 0;
                }
                // Read CT Type
                iCT = Convert.ToInt32(utility.gobjSystem.Toshiba.ReponseText[4].ToString());
                if (iCT < 1 || iCT > 6)
                {
                    iCT = 0;
                }
                bOK = true;
            }

            return bOK;
        }

        /// <summary>
        /// A reset request sends "CT" with "0", otherwise "1". The status is the first character of
        /// the reply, and it stays "0" when the send fails or no reply text arrives.
        /// </summary>
        public static Boolean CheckTrigger(Boolean bReset, out string strStatus)
        {
            Boolean bOK = false;
            string strValue = (bReset) ? "0" : "1";
            strStatus = "0";

            utility.gobjSystem.Toshiba.ReponseText = "";

            if (utility.gobjSystem.SendCMD("CT", strValue, 5u, 0u, true) && utility.gobjSystem.Toshiba.ReponseText != "")
            {
                strStatus = Convert.ToString(utility.gobjSystem.Toshiba.ReponseText[0]);
                bOK = true;
            }

            return bOK;
        }

        // LED control
        private static LED mLEDstate = LED.Invalid;

        /// <summary>
        /// mLEDstate is static, so every instance shares one cached state, and "LB" is sent only
        /// when the requested state differs from it. LED.Invalid as the start value makes the first
        /// call send. The first digit is the colour (1 green, 2 red, 3 yellow, 0 off) and the
        /// second is 1 for blinking; unlisted values map to off.
        /// </summary>
        public static void SetLEDstate( LED LEDvalue )
        {
            if (mLEDstate != LEDvalue)
            {
                string strState;
                switch(LEDvalue)
                {
                    case LED.Off:
                        strState = "0,0";
                        break;

                    case LED.Red:
                        strState = "2,0";
                        break;

                    case LED.Green:
                        strState = "1,0";
                        break;

                    case LED.Yellow:
                        strState = "3,0";
                        break;

                    case LED.BlinkRed:
                        strState = "2,1";
                        break;

                    case LED.BlinkGreen:
                        strState = "1,1";
                        break;

                    case LED.BlinkYellow:
                        strState = "3,1";
                        break;

                    default:
                        strState = "0,0";
                        break;
                }

                // The cache below is updated whether or not SendCMD reports success, so repeating
                // the same value sends nothing.
                utility.gobjSystem.SendCMD("LB", strState, 5u, 0u, true);
                mLEDstate = LEDvalue;
            }
        }

        /// <summary>
        /// Makes up to three attempts. Each attempt subscribes the byte handler, then sends in
        /// order: the parameter string (LP), the generated waveform (LW), the start command (PM)
        /// and the readback request (RR). The first attempt whose readback succeeds computes and
        /// logs the results and ends the loop. The out values stay 0 and the method returns false
        /// if no attempt succeeds.
        /// </summary>
        public Boolean DoTest(Boolean bUseCT, out float fIrms, out float fVrms, out float fX)
        {
            Boolean bOK = false;
            fIrms = 0.0f;
            fVrms = 0.0f;
            fX = 0.0f;

            // allocate memory for new arrays
            marrI = new float[mTestParams.SampleCount];
            marrV = new float[mTestParams.SampleCount];
            marrX = new float[mTestParams.SampleCount];

            // clear sums
            mfIsum = 0.0f;
            mfVsum = 0.0f;
            mfXsum = 0.0f;

            // The arrays and sums above are set up once, before the first attempt, and each
            // attempt refills the arrays from slot 0.
            for (int iGainRange = 0; iGainRange < 3; iGainRange++)
            {
                // These gain fields are forced before the parameter string is sent: Adc3mux is set
                // to 0 in CT mode and EIGainIndex to 0 otherwise.
                if (bUseCT)  // CT GAIN SETTINGS
                {
                    mTestParams.Adc3mux = 0;
                }
                else  // NON CT GAIN SETTINGS
                {
                    mTestParams.EIGainIndex = 0;
                }

                // setup event handlers, we need this to read serial out
                Dalleno.CE.DeviceIO.clsInterProcIO.BinDataAvailable eventHandler = new Dalleno.CE.DeviceIO.clsInterProcIO.BinDataAvailable(ProcessBinaryDataAvailable);
                // The handler is attached only for this attempt and removed at its end, so bytes
                // arriving outside an attempt do not reach the arrays.
                utility.gobjSystem.mobjProcessorIO.EBinDataAvailable += eventHandler;
                              
                // do the test

                Boolean bSuccess = utility.gobjSystem.SendCMD("LP", mTestParams.CSV, 5u, 0u, true);
                byte[] arrData = null;
                // Each step runs only if every earlier step succeeded; a failed step skips the
                // rest of this attempt and goes straight to removing the handler.
                if (bSuccess)
                {
                    bSuccess = mTestParams.CreateWave(out arrData);
                }
                if (bSuccess)
                {
                    bSuccess = utility.gobjSystem.SendBinaryCMD("LW", arrData, 5u, 0u, true);
                }
                if (bSuccess)
                { 
                    bSuccess = utility.gobjSystem.SendCMD("PM", "", 10u, 0u, true);
                }                
                // Resetting both counters before RR makes the first readback byte the low byte of
                // sample 0's current value.
                if (bSuccess)
                { 
                    // read back the data and analyze it                    
                    mintCounter = 0;
                    mintIndex = 0;

                    // The last value passed is six bytes per sample, matching the three two-byte
                    // values ProcessBinaryDataAvailable assembles per frame. For example, 800
                    // samples give 4800.
                    bSuccess = utility.gobjSystem.SendCMD("RR", "0," + Convert.ToString(mTestParams.SampleCount), 5u, (uint)(mTestParams.SampleCount * 3 * 2), true);

                    // The mean is sum / length; for example, samples 10, 12 and 14 give a mean of
                    // 12 and mean-removed values -2, 0 and 2. The length checks stop a division by
                    // zero when SampleCount is 0.
                    if (bSuccess)
                    { 
                        // raw pdr measurements
                        if (marrI.Length > 0)
                            RemoveDC( mfIsum / marrI.Length, ref marrI, out marrI1 );

                        if (marrV.Length > 0)
                            RemoveDC( mfVsum / marrV.Length, ref marrV, out marrV1 );

                        if (marrX.Length > 0)
                            RemoveDC( mfXsum / marrX.Length, ref marrX, out marrX1 );

                        // Raw RMS uses the arrays with DC still in. Without a CT, X is the plain
                        // average instead, because that channel is read as a DC level.
                        mfIraw = CalculateRMS(ref marrI);
                        mfVraw = CalculateRMS(ref marrV);
                        mfXraw = (bUseCT) ? CalculateRMS(ref marrX) : CalculateDC(ref marrX);

                        // signal processing
                        if (mbFilter)   // filtering
                        {
                            // Filtering runs on the mean-removed copies with the shared kernel; if
                            // the filter throws, its output is null.
                            ApplyBandPassFilter(ref marrI1, ref marrH, out marrIfilt);
                            mfIfilt = CalculateRMS(ref marrIfilt);

                            ApplyBandPassFilter(ref marrV1, ref marrH, out marrVfilt);
                            mfVfilt = CalculateRMS(ref marrVfilt);

                            if (bUseCT)
                            {
                                ApplyBandPassFilter(ref marrX1, ref marrH, out marrXfilt);
                                mfXfilt = CalculateRMS(ref marrXfilt);
                            }
                            else
                            {
                                // Without a CT there is no AC signal to filter on X, so its
                                // processed value is the DC mean itself.
                                mfXfilt = mfXraw;
                            }
                        }
                        else    // no filtering
                        {
                            mfIfilt = CalculateRMS(ref marrI1);
                            mfVfilt = CalculateRMS(ref marrV1);

                            if (bUseCT)
                            {
                                mfXfilt = CalculateRMS(ref marrX1);
                            }
                            else
                            {
                                mfXfilt = mfXraw;
                            }
                        }

                        // Convert raw into engineering unit
                        float fT = utility.gobjInfo.InternalTemperature;

                        // Each channel is calibrated as filt × slope[gain] + offset[gain] with the
                        // current gain index, then passed through temperature compensation at the
                        // internal temperature. Example: Vfilt 1000 with VM 0.01 and VB 0.5 gives
                        // 10.5 before compensation.
                        mfVrms = mfVfilt * utility.gobjSystem.Calibration.VM[mTestParams.VGainIndex] + utility.gobjSystem.Calibration.VB[mTestParams.VGainIndex];
                        mfVrms = utility.gobjSystem.Calibration.CompensateTemp(mfVrms, fT);

                        mfIrms = mfIfilt * utility.gobjSystem.Calibration.IM[mTestParams.IGainIndex] + utility.gobjSystem.Calibration.IB[mTestParams.IGainIndex];
                        mfIrms = utility.gobjSystem.Calibration.CompensateTemp(mfIrms, fT);

                        // X uses three calibration tables: EIM/EIB for filtered CT data, EIMU/EIBU
                        // for unfiltered CT data, and DCVM/DCVB when no CT is used.
                        if (bUseCT)
                        {
                            if (mbFilter)
                            {
                                mfX = mfXfilt * utility.gobjSystem.Calibration.EIM[mTestParams.EIGainIndex] + utility.gobjSystem.Calibration.EIB[mTestParams.EIGainIndex];
                            }
                            else
                            {
                                mfX = mfXfilt * utility.gobjSystem.Calibration.EIMU[mTestParams.EIGainIndex] + utility.gobjSystem.Calibration.EIBU[mTestParams.EIGainIndex];
                            }
                        }
                        else
                        {
                            mfX = mfXfilt * utility.gobjSystem.Calibration.DCVM[mTestParams.DCVGainIndex] + utility.gobjSystem.Calibration.DCVB[mTestParams.DCVGainIndex];
                        }

                        mfX = utility.gobjSystem.Calibration.CompensateTemp(mfX, fT);

                        // return values
                        fIrms = mfIrms;
                        fVrms = mfVrms;
                        fX = mfX;

                        // Each log flag is independent, so one test can write to test.log,
                        // data.log and testall.log together.
                        if (utility.gobjSystem.mbLogTest)
                        {
                            LogTest();
                        }

                        if (utility.gobjSystem.mbLogData)
                        {
                            LogData();
                        }

                        if ( utility.gobjSystem.mbLogTestAll )
                        {
                            LogTestAll();
                        }

                        // stop retrying
                        iGainRange = 3;
                        // Reaching here marks success; the loop variable was set to 3 just above
                        // so the for loop exits after this attempt.
                        bOK = true;
                    }
                }

                // cleanup the event handler                
                utility.gobjSystem.mobjProcessorIO.EBinDataAvailable -= eventHandler;
            }
            return bOK;
        }

        /// <summary>
        /// Called once per received byte. Even counter positions store a low byte; odd positions
        /// join it as high &lt;&lt; 8 | low and cast to Int16, so the result is signed. Example:
        /// low 0x10 then high 0x02 gives 528, and low 0x00 then high 0x80 gives -32768. The order
        /// per frame is I, V, X, and the sample index advances only after X.
        /// </summary>
        private void ProcessBinaryDataAvailable( byte pbytData )
        {
            try
            {
                // Bytes that arrive before DoTest allocates the arrays, or after Dispose, are
                // ignored.
                if ( marrI == null )
                    return;
         
                switch (mintCounter)
                {
                    case 0:
                        muiTemp = pbytData;
                        break;

                    case 1:
                        marrI[mintIndex] = (Int16)(pbytData << 8 | muiTemp);
                        mfIsum += marrI[mintIndex];
                        break;

                    case 2:
                        muiTemp = pbytData;
                        break;

                    case 3:
                        marrV[mintIndex] = (Int16)(pbytData << 8 | muiTemp);
                        mfVsum += marrV[mintIndex];
                        break;

                    case 4:
                        muiTemp = pbytData;
                        break;

                    case 5:
                        marrX[mintIndex] = (Int16)(pbytData << 8 | muiTemp);
                        mfXsum += marrX[mintIndex];
                        mintIndex++;
                        break;
                }

                // increase counter
                mintCounter++;
                // Wrapping after six bytes starts the next frame at the current channel's low
                // byte.
                if (mintCounter >= 6)  // three sets of 2-byte data
                {
                    // reset counter
                    mintCounter = 0;
                }
            }
            catch ( System.Exception excep ) 
            {
                // Any exception, such as more samples arriving than the arrays hold, is logged and
                // not rethrown, so the event source keeps running.
                utility.LogError("clsTest.ProcessBinaryDataAvailable", excep.Message  );
            }
        }

        /// <summary>
        /// Rewrites test.log from scratch on each call, with a summary and then one line per raw
        /// sample. Z is Vrms / Irms; with float division a zero Irms gives infinity or NaN rather
        /// than an exception. Returns false and logs the message if anything throws.
        /// </summary>
        public Boolean LogTest()
        {
            try
            {
                int iLengthI = 0;
                int iLengthIfilt = 0;

                // create and open a file for writing
                FileInfo fi = new FileInfo(utility.gobjInfo.Location + "\\test.log");
                // Deleting first makes this file hold only the latest test, unlike the appended
                // data.log and testall.log.
                if (fi.Exists)
                {
                    fi.Delete();
                }
                StreamWriter srWriter = fi.CreateText();

                // details
                srWriter.WriteLine(DateTime.Now.ToLongTimeString());
                srWriter.WriteLine("Test Parameters: " + mTestParams.CSV);
                srWriter.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                srWriter.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                srWriter.WriteLine("DCVraw: " + Convert.ToString(mfXraw));
                srWriter.WriteLine("Irms: " + Convert.ToString(mfIrms));
                srWriter.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                srWriter.WriteLine("DCV: " + Convert.ToString(mfX));
                srWriter.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                srWriter.WriteLine("#: I, V, X, If, Vf");

                // datra
                iLengthI = marrI.Length;
                // The filtered columns exist only when filtering ran; with no filtering
                // iLengthIfilt stays 0 and every line has three columns.
                if (mbFilter)
                {
                    iLengthIfilt = marrIfilt.Length;
                }

                for (int iIndex = 0; iIndex < iLengthI; iIndex++)
                {
                    // The filtered arrays are shorter than the raw ones by the kernel length minus
                    // one, so only the first indices get the If and Vf columns. Those filtered
                    // values belong to later input samples, not to the raw values on the same
                    // line.
                    if (iIndex < iLengthIfilt)
                    {
                        // original
                        srWriter.WriteLine(iIndex.ToString() + ": " + marrI[iIndex].ToString() + ", " + marrV[iIndex].ToString() + ", " + marrX[iIndex].ToString()
                            + ", " + marrIfilt[iIndex].ToString() + ", " + marrVfilt[iIndex].ToString());
                    }
                    else
                    {
                        // original
                        srWriter.WriteLine(iIndex.ToString() + ": " + marrI[iIndex].ToString() + ", " + marrV[iIndex].ToString() + ", " + marrX[iIndex].ToString());
                    }
                }

                // close the stream
                srWriter.Close();

                return true;
            }
            catch ( System.Exception excep )
            {
                utility.LogError("clsTest.LogTest", excep.Message );
                return false;
            }
        }


        /// <summary>
        /// Appends a summary block to data.log with no per-sample data. The block includes the
        /// slopes from the calibration tables at the gain indices currently in the parameter
        /// struct. The entries in the Z line follow the same float division rules as in LogTest.
        /// </summary>
        public Boolean LogData()
        {
            try
            {
                // create and open a file for writing
                FileInfo fi = new FileInfo(utility.gobjInfo.Location + "\\data.log");
                // AppendText creates the file if it does not exist, so no existence check is
                // needed here.
                StreamWriter srWriter = fi.AppendText();

                // details
                srWriter.WriteLine("============");
                srWriter.WriteLine("Time Stamp: " + DateTime.Now.ToLongTimeString());
                srWriter.WriteLine("Test Parameters: " + mTestParams.CSV);
                srWriter.WriteLine("Software Filter: " + (( mbFilter ) ? "ON" : "OFF"));
                srWriter.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                srWriter.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                srWriter.WriteLine("Irms: " + Convert.ToString(mfIrms));
                srWriter.WriteLine("Ical: " + Convert.ToString(utility.gobjSystem.Calibration.IM[mTestParams.IGainIndex]));
                srWriter.WriteLine("Igain: " + Convert.ToString(mTestParams.IGainIndex));
                srWriter.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                srWriter.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                srWriter.WriteLine("Vcal: " + Convert.ToString(utility.gobjSystem.Calibration.VM[mTestParams.VGainIndex]));
                srWriter.WriteLine("Vgain: " + Convert.ToString(mTestParams.VGainIndex));
                srWriter.WriteLine("DCV/EIraw: " + Convert.ToString(mfXraw));
                srWriter.WriteLine("DCV/EI: " + Convert.ToString(mfX));
                srWriter.WriteLine("DCVcal: " + Convert.ToString(utility.gobjSystem.Calibration.DCVM[mTestParams.DCVGainIndex]));
                srWriter.WriteLine("EIcal: " + Convert.ToString(utility.gobjSystem.Calibration.EIM[mTestParams.EIGainIndex]));
                srWriter.WriteLine("DCVgain: " + Convert.ToString(mTestParams.DCVGainIndex));
                srWriter.WriteLine("EIgain: " + Convert.ToString(mTestParams.EIGainIndex));
                srWriter.WriteLine("============");

                srWriter.Close();

                return true;
            }
            catch ( System.Exception excep )
            {
                utility.LogError("clsTest.LogData", excep.Message );
                return false;
            }
        }

        /// <summary>
        /// Writes the same content as LogTest followed by a separator line, but appends to
        /// testall.log so results from earlier tests are kept.
        /// </summary>
        public Boolean LogTestAll()
        {
            try
            {
                int iLengthI = 0;
                int iLengthIfilt = 0;

                // create and open a file for writing
                FileInfo fi = new FileInfo(utility.gobjInfo.Location + "\\testall.log");
                StreamWriter srWriter = fi.AppendText();

                // details
                srWriter.WriteLine(DateTime.Now.ToLongTimeString());
                srWriter.WriteLine("Test Parameters: " + mTestParams.CSV);
                srWriter.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                srWriter.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                srWriter.WriteLine("DCVraw: " + Convert.ToString(mfXraw));
                srWriter.WriteLine("Irms: " + Convert.ToString(mfIrms));
                srWriter.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                srWriter.WriteLine("DCV: " + Convert.ToString(mfX));
                srWriter.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                srWriter.WriteLine("#: I, V, X, If, Vf");

                // datra
                iLengthI = marrI.Length;
                if (mbFilter)
                {
                    iLengthIfilt = marrIfilt.Length;
                }

                for (int iIndex = 0; iIndex < iLengthI; iIndex++)
                {
                    if (iIndex < iLengthIfilt)
                    {
                        // original
                        srWriter.WriteLine(iIndex.ToString() + ": " + marrI[iIndex].ToString() + ", " + marrV[iIndex].ToString() + ", " + marrX[iIndex].ToString()
                            + ", " + marrIfilt[iIndex].ToString() + ", " + marrVfilt[iIndex].ToString());
                    }
                    else
                    {
                        // original
                        srWriter.WriteLine(iIndex.ToString() + ": " + marrI[iIndex].ToString() + ", " + marrV[iIndex].ToString() + ", " + marrX[iIndex].ToString());
                    }
                }
                srWriter.WriteLine("============");

                // close the stream
                srWriter.Close();

                return true;
            }
            catch ( System.Exception excep )
            {
                utility.LogError("clsTest.LogTestAll", excep.Message );
                return false;
            }
        }

        /// <summary>
        /// Overwrites test2.txt with iLength lines of "arr1, arr2". Both arrays must hold at least
        /// iLength entries.
        /// </summary>
        private void SaveData2(Int32 iLength, float[] arr1, float[] arr2)
        {
            // create and open a file for writing
            FileInfo fi = new FileInfo(utility.gobjInfo.Location + "\\test2.txt");
            if (fi.Exists)
            {
                fi.Delete();
            }
            StreamWriter srWriter = fi.CreateText();

            // original
            for (int iIndex = 0; iIndex < iLength; iIndex++)
            {
                srWriter.WriteLine(arr1[iIndex].ToString() + ", " + arr2[iIndex].ToString());
            }

            // close the stream
            srWriter.Close();
        }

        /// <summary>
        /// Returns the square root of the mean of squares. Example: 3, -3, 3, -3 gives sqrt(36 / 4)
        /// = 3. An empty array gives 0 / 0, which in float is NaN.
        /// </summary>
        private float CalculateRMS(ref float[] arr)
        {
            float fSum = 0.0f;
            for (int iIndex = 0; iIndex < arr.Length; iIndex++)
            {
                fSum += (arr[iIndex] * arr[iIndex]);
            }
            fSum = (float)Math.Sqrt(fSum / arr.Length);

            return fSum;
        }

        /// <summary>
        /// Averages over arr's length while reading marrX entries; its only caller passes marrX. An
        /// empty array returns 0 instead of dividing.
        /// </summary>
        private float CalculateDC(ref float[] arr)
        {
            float fSum = 0.0f;
            for (int iIndex = 0; iIndex < arr.Length; iIndex++)
            {
                fSum += marrX[iIndex];
            }
            if (arr.Length > 0) fSum /= arr.Length;

            return fSum;
        }

        /// <summary>
        /// Builds a new array with fAvg subtracted from each entry; arrIn itself is left unchanged
        /// even though it is passed by ref.
        /// </summary>
        private void RemoveDC( float fAvg, ref float[] arrIn, out float[] arrOut )
        {
            int iLength = arrIn.Length;
            arrOut = new float[iLength];

            for (int iIndex = 0; iIndex < iLength; iIndex++)
            {
                arrOut[iIndex] = arrIn[iIndex] - fAvg;
            }
        }

        /// <summary>
        /// Replaces only the CSV string; the gain and sample fields keep their values.
        /// </summary>
        private void UpdateTestParams(string strParams)
        {
            mTestParams.CSV = strParams;
        }

        /// <summary>
        /// Decides the next current gain from the last raw data. Hits are samples beyond +8190 or
        /// -8191, and the allowed hits are Freq0 × SampleCount / SampleFreq / 2, with a minimum of
        /// 10. Example: 50, 800 and 800 give 25 allowed hits. bFreeze blocks index changes, but the
        /// over-range error is still reported. Returns 1 on error and 0 otherwise; iChange is +1,
        /// -1 or 0.
        /// </summary>
        public int UpdateGainI(Boolean bFreeze, out int iChange )
        {
            int iError = 0;
            iChange = 0;

            // Check number of sample at max
            int iHitNumberMax = Convert.ToInt32((mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2));
            // minimum 10 hits
            if ( iHitNumberMax < 10 ) 
                iHitNumberMax = 10;

            // Counts samples at the clipping limits of the raw data; this loop needs marrI to hold
            // at least SampleCount entries from a completed DoTest.
            int iHits = 0;
            for (int iIndex = 0; iIndex < mTestParams.SampleCount; iIndex++)
            {
                if (marrI[iIndex] > 0x1FFE || marrI[iIndex] < -0x1FFF)  // ReadFactoryCal::CheckRawData
                {
                    iHits++;
                }
            }
          
            // System's level is out of range
            if (mfIraw < 0x320 && iHits <= iHitNumberMax )
            {
                // too small, need amp up
                if (mTestParams.IGainIndex < 0 && bFreeze == false)  // ReadFactoryCal::GainI_MIN  
                {
                    mTestParams.IGainIndex += 1;
                    iChange = 1;
                }
            }
            else if (mfIraw > 0x1518 || iHits > iHitNumberMax )
            {
                // too big, need amp down
                if (mTestParams.IGainIndex > 0)  // ReadFactoryCal::GainI_MAX
                {
                    if (bFreeze == false)
                    {
                        mTestParams.IGainIndex -= 1;
                        iChange = -1;
                    }
                }
                else
                {
                    // At the lowest index no further step down is possible, so raw RMS above 5790
                    // (0x169E) or too many hits is reported as an over-range error.
                    if ( mfIraw > 0x169E || iHits > iHitNumberMax  )
                    {
                        iError = 1;
                    }
                }
            }

            // Log error condition
            if (iError > 0)
            {
                utility.LogEvent("Over-range I:" + mfIraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.IGainIndex.ToString() );
            }

            // The error is logged only when iError is 1; a plain gain change writes nothing.
            return iError;
        }

        /// <summary>
        /// Same scheme as UpdateGainI on the voltage channel, with VGainIndex limited to 1 to 5.
        /// Step up when raw RMS is under 800 with few hits; step down when it is above 5400 or hits
        /// exceed the limit. At index 1, RMS above 5790 or too many hits is an error.
        /// </summary>
        public int UpdateGainV(Boolean bFreeze, out int iChange)
        {
            int iError = 0;
            iChange = 0;

            // Check number of sample at max
            int iHitNumberMax = Convert.ToInt32((mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2));
            // minimum 10 hits
            if (iHitNumberMax < 10)
                iHitNumberMax = 10;

            // Counts voltage samples beyond +8190 or -8191 in the last readback.
            int iHits = 0;
            for (int iIndex = 0; iIndex < mTestParams.SampleCount; iIndex++)
            {
                if (marrV[iIndex] > 0x1FFE || marrV[iIndex] < -0x1FFF)  // ReadFactoryCal::CheckRawData
                {
                    iHits++;
                }
            }

            // System's level is out of range
            if (mfVraw < 0x320 && iHits <= iHitNumberMax)
            {
                // too small, need amp up
                if (mTestParams.VGainIndex < 5 && bFreeze == false)
                {
                    iChange = 1;
                    mTestParams.VGainIndex += 1;
                }
            }
            else if (mfVraw > 0x1518 || iHits > iHitNumberMax )
            {
                // too big, need amp down
                if (mTestParams.VGainIndex > 1)
                {
                    if (bFreeze == false)
                    {
                        iChange = -1;
                        mTestParams.VGainIndex -= 1;
                    }
                }
                else
                {
                    if ( mfVraw > 0x169E || iHits > iHitNumberMax )
                    {
                        iError = 1;
                    }
                }
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfVraw < 0x14 && iHits <= iHitNumberMax && mTestParams.VGainIndex < 5 && bFreeze == false)
            {
                // These extra checks run after the main one, so a single call can move the index
                // twice. Example: Vraw 10 at index 2 steps to 3 above and to 4 here, with iChange
                // still 1. Likewise, Vraw 8500 at index 4 ends at 2.
                iChange = 1;
                mTestParams.VGainIndex += 1;
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfVraw > 0x1F40 && mTestParams.VGainIndex > 1 && bFreeze == false)
            {
                iChange = -1;
                mTestParams.VGainIndex -= 1;
            }

            // Log error condition
            if (iError > 0)
            {
                utility.LogEvent("Over-range V:" + mfVraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.VGainIndex.ToString() );
            }

            return iError;
        }

        /// <summary>
        /// Gain control for the third channel in DC mode, using DCVGainIndex from 1 to 8. The
        /// thresholds are 1200 (0x4B0) to step up and 7800 (0x1E78) to step down, with an error
        /// above 8180 (0x1FF4) at the lowest index. The extra checks are 30 and 8190. mfXraw is the
        /// signed DC mean here, so a negative level counts as too small.
        /// </summary>
        public int UpdateGainDC(Boolean bFreeze, out int iChange)
        {
            int iError = 0;
            iChange = 0;

            // Check number of sample at max
            int iHitNumberMax = Convert.ToInt32((mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2));
            // minimum 10 hits
            if (iHitNumberMax < 10)
                iHitNumberMax = 10;

            // Counts X samples beyond +8190 or -8191 in the last readback.
            int iHits = 0;
            for (int iIndex = 0; iIndex < mTestParams.SampleCount; iIndex++)
            {
                if (marrX[iIndex] > 0x1FFE || marrX[iIndex] < -0x1FFF)  // ReadFactoryCal::CheckRawData
                {
                    iHits++;
                }
            }
        
            // System's level is out of range
            if (mfXraw < 0x4B0 && iHits <= iHitNumberMax )
            {
                // too small, need amp up
                if (mTestParams.DCVGainIndex < 8 && bFreeze == false)  // ReadFactoryCal::GainDCV_MIN  
                {
                    mTestParams.DCVGainIndex += 1;
                    iChange = 1;
                }
            }
            else if (mfXraw > 0x1E78 || iHits > iHitNumberMax )
            {
                // too big, need amp down
                if (mTestParams.DCVGainIndex > 1)  // ReadFactoryCal::GainDCV_MAX
                {
                    if (bFreeze == false)
                    {
                        mTestParams.DCVGainIndex -= 1;
                        iChange = -1;
                    }
                }
                else
                {
                    if ( mfXraw > 0x1FF4 || iHits > iHitNumberMax )
                    {
                        iError = 1;
                    }
                }
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfXraw < 0x1E && iHits <= iHitNumberMax && mTestParams.DCVGainIndex < 8 && bFreeze == false)
            {
                iChange = 1;
                mTestParams.DCVGainIndex += 1;
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfXraw > 0x1FFE && mTestParams.DCVGainIndex > 1 && bFreeze == false)
            {
                iChange = -1;
                mTestParams.DCVGainIndex -= 1;
            }

            // Log error condition
            if (iError > 0)
            {
                // The message carries the gain index after any steps made in this call, not the
                // index used for the test.
                utility.LogEvent("Over-range DCV:" + mfXraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.DCVGainIndex.ToString() );
            }

            return iError;
        }

        /// <summary>
        /// Gain control for the third channel in CT mode, using EIGainIndex from 0 to 4. The
        /// thresholds are the same as for current: 800 to step up, 5400 to step down, and 5790 for
        /// an error at index 0. The extra checks use 20 and 8000 and can add a second step in the
        /// same call.
        /// </summary>
        public int UpdateGainCT(Boolean bFreeze, out int iChange)
        {
            int iError = 0;
            iChange = 0;

            // Check number of sample at max
            int iHitNumberMax = Convert.ToInt32((mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2));
            // minimum 10 hits
            if (iHitNumberMax < 10)
                iHitNumberMax = 10;

            int iHits = 0;
            for (int iIndex = 0; iIndex < mTestParams.SampleCount; iIndex++)
            {
                if (marrX[iIndex] > 0x1FFE || marrX[iIndex] < -0x1FFF)  // ReadFactoryCal::CheckRawData
                {
                    iHits++;
                }
            }

            // System's level is out of range
            if (mfXraw < 0x320 && iHits <= iHitNumberMax )
            {
                // too small, need amp up
                if (mTestParams.EIGainIndex < 4 && bFreeze == false)
                {
                    mTestParams.EIGainIndex += 1;
                    iChange = 1;
                }
            }
            else if (mfXraw > 0x1518 || iHits > iHitNumberMax )
            {
                // too big, need amp down
                if (mTestParams.EIGainIndex > 0)
                {
                    if (bFreeze == false)
                    {
                        mTestParams.EIGainIndex -= 1;
                        iChange = -1;
                    }
                }
                else
                {
                    if ( mfXraw > 0x169E || iHits > iHitNumberMax )
                    {
                        iError = 1;
                    }
                }
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfXraw < 0x14 && iHits <= iHitNumberMax && mTestParams.EIGainIndex < 4 && bFreeze == false)
            {
                iChange = 1;
                mTestParams.EIGainIndex += 1;
            }

            // 5/17/10 - not sure where this came from, not described in spec paper
            if (mfXraw > 0x1F40 && mTestParams.EIGainIndex > 0 && bFreeze == false)
            {
                iChange = -1;
                mTestParams.EIGainIndex -= 1;
            }

            // Log error condition
            if (iError > 0)
            {
                utility.LogEvent("Over-range CT:" + mfXraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.EIGainIndex.ToString() );
            }

            return iError;
        }

        // BPF
        private void ApplyBandPassFilter( ref float[] arrIn, ref float[] arrKernel, out float[] arrOut )
        {
            try
            {
                // Declare variables
                int iIndex;
                int iSubIndex;
                int iFilterSampleCount;
                int iInputSampleCount;
                int iIndexOut;

                // GEt array length
                iInputSampleCount = arrIn.Length;
                // iFilterSampleCount is the number of taps minus one. Only inputs that have a full
                // kernel's worth of history behind them produce output. Example: 800 inputs and
                // 401 taps give 400 outputs.
                iFilterSampleCount = arrKernel.Length - 1;

                // Create array out
                arrOut = new float[iInputSampleCount - iFilterSampleCount];

                // Create filtered signal - algorithm 7-2
                for (iIndex = iFilterSampleCount; iIndex < iInputSampleCount; iIndex++)
                {
                    // Output j corresponds to input j + taps - 1 and is the sum of in[j + taps - 1
                    // - s] × kernel[s] over every tap s.
                    iIndexOut = iIndex - iFilterSampleCount;
                    arrOut[iIndexOut] = 0;

                    for (iSubIndex = 0; iSubIndex <= iFilterSampleCount; iSubIndex++)
                    {
                        arrOut[iIndexOut] += arrIn[iIndex - iSubIndex] * arrKernel[iSubIndex];
                    }
                }

            }
            catch ( System.Exception excep )
            {
                // An input shorter than the kernel gives a negative array size, and a null kernel
                // gives a null reference; both exceptions land here, and callers get a null
                // output.
                utility.LogError("clsTest.ApplyBandPassFilter", excep.Message );
                arrOut = null;
            }

        }

        // Band pass kernel centered on Freq0
        // Method: 7.4.1 Window response method 
        //         (but with 0.42 (not 0.54) and 0.8 (not 0.46))
        private void GenerateBandPassKernel()
        {
            // Builds the band-pass kernel from two windowed sincs and stores it in marrH. It also
            // sets SampleFreq to 16 × round(Freq0) and SampleCount to twice the kernel order, and
            // turns filtering on. Example: Freq0 50 gives a rate of 800, cut-offs of 44/800 and
            // 56/800, and fB = 0.01. That makes 4 / fB = 400, already a multiple of 16, so the
            // kernel has 401 taps and SampleCount is 800. If an exception occurs, marrH, the
            // sample settings and mbFilter are left as they were.
            try
            {
                int iIndex;
                float fwc;
                int iM;
                float fw1;
                float fw2;
                float fSumHP;
                float fSumLP;

                // Algorithm:  http://www.dspguide.com/ch16/2.htm
                // Step 1: Specify parameters
                //  + Sample frequency is 16 times of Freq0
                //  + Cut-off frequencies are Freq0 - 6 and Freq0 + 6
                int iFreq = Convert.ToInt32(mTestParams.Freq0);
                // Convert.ToInt32 above rounds Freq0 to the nearest whole number, so the kernel
                // and the sample rate use an integer frequency.
                float fPI = 3.1415927f;
                int iSampleFrequency = 16 * iFreq;
                float fHPcut = (iFreq - 2f - 4f) / iSampleFrequency;
                float fLPcut = (iFreq + 2f + 4f) / iSampleFrequency;
                // Fpp = 8Hz
                float fB = 8f / iSampleFrequency;

                // Step 2: Calculate the order of filter
                // #Samples = 4 / fb, rounded down to a multiple of 16
                Int32 iSamplesI = Convert.ToInt32(4f / fB) / 16 * 16;
                // Sampling twice the kernel order means the filtered output is about as long as
                // the kernel, since the first iSamplesI samples only fill the filter history.
                Int32 iSamples = iSamplesI * 2;

                // Step 3 (a): windowed sinc for the high pass cut-off
                float[] arrHP = new float[iSamplesI + 1];
                // arrHP is a low-pass windowed sinc at the lower cut-off; fwc is that cut-off in
                // radians per sample, and iM is the centre tap.
                fwc = 2f * fPI * fHPcut;
                iM = iSamplesI / 2;
                fw1 = 2f * fPI / iSamplesI;
                fw2 = 2f * fw1;
                fSumHP = 0f;

                for (iIndex = 0; iIndex <= iSamplesI; iIndex++)
                {
                    if (iIndex - iM == 0)
                    {
                        // At the centre tap sin(fwc × x) / x has the limit fwc, which avoids
                        // dividing by zero.
                        arrHP[iIndex] = fwc;
                    }
                    else
                    {
                        arrHP[iIndex] = (float)(Math.Sin(fwc * (iIndex - iM)) / (iIndex - iM));
                    }

                    arrHP[iIndex] *= (float)(0.42 - 0.5 * Math.Cos(fw1 * iIndex) + 0.8 * Math.Cos(fw2 * iIndex));
                    // The sum of the taps is the filter's DC gain, so dividing by it below gives
                    // unit gain at DC.
                    fSumHP += arrHP[iIndex];
                }

                // Step 3 (b): windowed sinc for the low pass cut-off
                float[] arrLP = new float[iSamplesI + 1];
                // arrLP is a low-pass windowed sinc at the upper cut-off; its taps are summed with
                // a minus sign.
                fwc = 2f * fPI * fLPcut;
                fSumLP = 0f;

                for (iIndex = 0; iIndex <= iSamplesI; iIndex++)
                {
                    if (iIndex - iM == 0)
                    {
                        arrLP[iIndex] = fwc;
                    }
                    else
                    {
                        arrLP[iIndex] = (float)(Math.Sin(fwc * (iIndex - iM)) / (iIndex - iM));
                    }

                    arrLP[iIndex] *= (float)(0.42 - 0.5 * Math.Cos(fw1 * iIndex) + 0.8 * Math.Cos(fw2 * iIndex));
                    // The negative sum makes the normalisation divide flip every tap's sign,
                    // leaving a negated unit-gain low-pass.
                    fSumLP -= arrLP[iIndex];
                }

                // Normalize
                for (iIndex = 0; iIndex <= iSamplesI; iIndex++)
                {
                    // After this loop both arrays have a DC gain of 1 in magnitude, arrHP positive
                    // and arrLP negative.
                    arrHP[iIndex] /= fSumHP;
                    arrLP[iIndex] /= fSumLP;
                }

                // Tranform 
                arrLP[iM] += 1.0f;

                // Adding 1 at the centre just above turned the negated low-pass in arrLP into a
                // high-pass at the upper cut-off.
                marrH = new float[iSamplesI + 1];
                for (iIndex = 0; iIndex <= iSamplesI; iIndex++)
                {
                    // Low-pass plus high-pass gives a band-reject response. Negating it here and
                    // adding 1 at the centre below inverts that into the band-pass between the two
                    // cut-offs.
                    marrH[iIndex] = -(arrHP[iIndex] + arrLP[iIndex]);
                }

                // I'm not sure about this command, but without it, the amp of filtered signal will be not correct
                marrH[iM] += 1.0f;

                // These writes happen only after the kernel is complete, so a failure above leaves
                // the earlier sample settings in place.
                mTestParams.SampleFreq = (UInt16)iSampleFrequency;
                mTestParams.SampleCount = iSamples;
                mbFilter = true;
            }
            catch (System.Exception excep)
            {
                utility.LogError("clsTest.GenerateBandPassKernel", excep.Message);

            }
        }

        /// <summary>
        /// Returns the live raw voltage array, not a copy; it is null before the first DoTest or
        /// after Dispose, and the next DoTest replaces it.
        /// </summary>
        public float[] GetRawACVData()
        {
            return marrV;
        }
  
        /// <summary>
        /// Returns the live raw X array under the same rules as GetRawACVData.
        /// </summary>
        public float[] GetRawCTData()
        {
            return marrX;
        }

        /// <summary>
        /// Checks the filter on a generated two-tone signal. It sets Freq0 to 20 and Freq1 to 70,
        /// builds the kernel (rate 320, 161 taps), filters the wave from CreateWave2, and writes
        /// input and output pairs to test2.txt. This changes Freq0, Freq1, SampleFreq, SampleCount
        /// and the filter flag on this instance.
        /// </summary>
        public void TestBandPassFilter()
        {
            // Create wave form 
            mTestParams.Freq0 = 20.0f;
            float fAmpOne = 4000.0f;
            float fOffsetOne = 0.0f;
            mTestParams.Freq1 = 70.0f;
            float fAmpTwo = 2000.0f;
            float fOffsetTwo = 1000.0f;

            // Generate kernel
            GenerateBandPassKernel();

            float[] marrIn;
            marrIn = mTestParams.CreateWave2(fAmpOne, fOffsetOne, fAmpTwo, fOffsetTwo);
            float[] marrOut;
            ApplyBandPassFilter(ref marrIn, ref marrH, out marrOut );

            // Only the output's length is written, so each output value is paired with an input
            // sample from earlier in the sequence, not the one it was computed at.
            SaveData2(marrOut.Length, marrIn, marrOut);
        }

        /// <summary>
        /// Reports noise when filtering removed more than half of the raw voltage RMS and the
        /// filtered value is below 700 (0x2BC). Example: raw 1000 and filtered 400 give 0.4 &lt;
        /// 0.5 and 400 &lt; 700, so the result is true.
        /// </summary>
        public Boolean IsNoisePresent()
        {
            return ( (mfVfilt / mfVraw < 0.5f) && (mfVfilt < 0x2BC) );
        }
        #endregion
    }
}
