/*
 * Runs one measurement cycle through utility.gobjSystem commands and turns the streamed samples
 * into calibrated current, voltage and third-channel readings. The constructor loads per-test
 * presets into mTestParams. DoTest then sends the parameters and waveform, starts the measurement
 * and collects six bytes per sample set through ProcessBinaryDataAvailable; it removes DC, takes
 * an RMS or mean, and applies linear calibration plus temperature compensation. The UpdateGain
 * methods read the arrays and raw values left by the last DoTest to step a gain index for the next
 * run, so they must follow DoTest. Static helpers send single commands that need no instance
 * state.
 */
using System;
using Dalleno.CE.DeviceIO;
using System.IO;
using System.Windows.Forms;

namespace Dalleno.CE.BITE3
{
    public partial class clsTest : IDisposable
    {
        /// <summary>
        /// Per-test settings: the constructor fills the presets, GetTestParams can replace them
        /// from a CSV string, and the UpdateGain methods change the gain indices between runs.
        /// </summary>
        public stTestParams mTestParams;
        /// <summary>
        /// RMS of the received samples with their DC offset still in; mfXraw holds the mean instead
        /// when DoTest runs without the CT.
        /// </summary>
        public float mfIraw, mfVraw, mfXraw;
        /// <summary>
        /// Values after DC removal, and after band-pass filtering when mbFilter is set, before
        /// calibration.
        /// </summary>
        public float mfIfilt, mfVfilt, mfXfilt;
        /// <summary>
        /// Calibrated, temperature-compensated results of the last successful DoTest, also copied
        /// to its out parameters.
        /// </summary>
        public float mfIrms, mfVrms, mfX;

        /// <summary>
        /// Running sums added by ProcessBinaryDataAvailable as samples arrive, so DoTest can take
        /// each channel's mean without a second pass.
        /// </summary>
        private float mfIsum, mfVsum, mfXsum;
        /// <summary>
        /// marrI, marrV and marrX hold one decoded sample per set and are sized to SampleCount at
        /// the start of each DoTest; marrH is the kernel handed to ApplyBandPassFilter.
        /// </summary>
        private float[] marrI, marrV, marrX, marrH;
        /// <summary>
        /// Filtered outputs, set only when mbFilter is true.
        /// </summary>
        private float[] marrIfilt, marrVfilt, marrXfilt;
        /// <summary>
        /// DC-removed copies; the raw arrays keep their offset for the raw RMS and for the
        /// over-range checks in the UpdateGain methods.
        /// </summary>
        private float[] marrI1, marrV1, marrX1;

        /// <summary>
        /// Position 0 to 5 within the six bytes of one sample set; it wraps back to 0 after the
        /// sixth byte.
        /// </summary>
        private int mintCounter;
        /// <summary>
        /// Sample set being filled; it advances only after the third channel's high byte.
        /// </summary>
        private int mintIndex;
        /// <summary>
        /// Low byte held until its high byte arrives.
        /// </summary>
        private ushort muiTemp;

        private int miTestType;
        private bool mbFilter;
        /// <summary>
        /// Static, so the last LED setting is shared by every instance; starting at Invalid makes
        /// the first SetLEDstate call always send.
        /// </summary>
        private static LED mLEDstate = LED.Invalid;


        /// <summary>
        /// Stores the test type and fills mTestParams with that type's presets; a type that matches
        /// no case keeps whatever defaults stTestParams starts with. The types that call
        /// GenerateBandPassKernel prepare marrH here, ahead of any filtering. Several presets set
        /// Freq0 to 0, which drops the over-range allowance in the UpdateGain methods to its floor
        /// of 10.
        /// </summary>
        public clsTest(int iTestType)
        {
            miTestType = iTestType;
            mintCounter = 0;
            mintIndex = 0;
            mbFilter = false;

            mTestParams = new stTestParams();

            switch (miTestType)
            {
                //Common test
                case (int)enumTestType.CommonTest:
                    mTestParams.IGainIndex = 0;
                    mTestParams.VGainIndex = 4;
                    mTestParams.EIGainIndex = 3;
                    mTestParams.Isource = 3;
                    GenerateBandPassKernel();
                    break;
                //AC+I test
                case (int)enumTestType.ACC_Test:
                    mTestParams.IGainIndex = 0;
                    mTestParams.VGainIndex = 4;
                    mTestParams.Offset = 0.81f;
                    mTestParams.Isource = 2;    // 100mA AC range
                    GenerateBandPassKernel();
                    break;
                //DC+V test
                case (int)enumTestType.DCV_Test:
                    //will only use ADC3
                    mTestParams.Adc3mux = 2;
                    mTestParams.DCVGainIndex = 4;
                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;
                    mTestParams.Isource = 0;    //off
                    mTestParams.SampleCount = 400;
                    mTestParams.SampleFreq = 800;
                    break;
                //Igk
                case (int)enumTestType.Igk_Test:
                    GenerateBandPassKernel();
                    break;
                //AC+V test
                case (int)enumTestType.ACV_Test:
                    mTestParams.VGainIndex = 4;
                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;
                    mTestParams.Isource = 0;    //off
                    mTestParams.SampleCount = 800;
                    mTestParams.SampleFreq = 800;
                    break;
                //CT+I test
                case (int)enumTestType.CT_Test:
                    mTestParams.EIGainIndex = 2;
                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;
                    mTestParams.Isource = 0;    //off
                    mTestParams.SampleCount = 800;
                    mTestParams.SampleFreq = 800;
                    break;
                //EIV test
                case (int)enumTestType.EIV_Test:
                    mTestParams.Adc3mux = 2;
                    mTestParams.DCVGainIndex = 6;
                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;
                    mTestParams.Isource = 0;    //off
                    mTestParams.SampleCount = 400;
                    mTestParams.SampleFreq = 800;
                    break;
                //Watchdog test
                case (int)enumTestType.Watchdog_Test:
                    mTestParams.Isource = 0;    //off
                    break;
                //Common test for watchdog with flex CT
                case (int)enumTestType.CommonTestWithWatchdog:
                    mTestParams.EIGainIndex = 2;
                    mTestParams.VGainIndex = 3;
                    mTestParams.Freq0 = 0.0f;
                    mTestParams.Amplitude = -0.1f;
                    mTestParams.Offset = 0.0f;
                    mTestParams.Isource = 0;    //off
                    mTestParams.SampleCount = 800;
                    mTestParams.SampleFreq = 800;
                    break;
                //nothing
                case (int)enumTestType.InvalidTest:
                    break;
            }
        }

        /// <summary>
        /// Drops the references to the sample arrays; marrH is left as it is, and any exception is
        /// swallowed. After this call GetRawACVData and GetRawCTData return null.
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
            catch { }
        }

        /// <summary>
        /// Copies the parameter string held by utility.gobjSystem.Toshiba into mTestParams.CSV. An
        /// empty string leaves the current parameters untouched and returns false.
        /// </summary>
        public bool GetTestParams()
        {
            string strParams;

            strParams = utility.gobjSystem.Toshiba.TestParameters;
            if (strParams != "")
            {
                mTestParams.CSV = strParams;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sends "ET" with "1" and returns whatever SendCMD reports; DisableTest below is the same
        /// with "0".
        /// </summary>
        public static bool EnableTest()
        {
            return utility.gobjSystem.SendCMD("ET", "1", 10, 0, true);
        }

        public static bool DisableTest()
        {
            return utility.gobjSystem.SendCMD("ET", "0", 10, 0, true);
        }

        /// <summary>
        /// Sends "SE" with "3" and returns SendCMD's result.
        /// </summary>
        public static bool AckTrigger()
        {
            return utility.gobjSystem.SendCMD("SE", "3", 5, 0, true);
        }

        /// <summary>
        /// Clears ReponseText first, so the later non-empty check only passes for text that arrives
        /// with this command. The reply is read by position: character 0 is the status, and
        /// characters 2 and 4 are single digits. Example: a reply of "A,3,9" gives status "A",
        /// leadset 3 and CT 0, since 9 is outside 1 to 6. On command failure or an empty reply the
        /// result is false with "E" and zeros. A reply shorter than five characters, or a non-digit
        /// at position 2 or 4, throws out of this method.
        /// </summary>
        public static bool CheckConnection(out string strStatus, out int iLeadset, out int iCT)
        {
            bool bret = false;
            strStatus = "E";
            iLeadset = 0;
            iCT = 0;

            utility.gobjSystem.Toshiba.ReponseText = "";
            if (utility.gobjSystem.SendCMD("CC", "", 5, 0, true))
            {
                if (utility.gobjSystem.Toshiba.ReponseText != "")
                {
                    strStatus = Convert.ToString(utility.gobjSystem.Toshiba.ReponseText[0]);
                    iLeadset = Convert.ToInt32(utility.gobjSystem.Toshiba.ReponseText[2].ToString());
                    if (iLeadset < 1 || iLeadset > 6)
                        iLeadset = 0;
                    iCT = Convert.ToInt32(utility.gobjSystem.Toshiba.ReponseText[4].ToString());
                    if (iCT < 1 || iCT > 6)
                        iCT = 0;
                    bret = true;
                }
            }
            return bret;
        }

        /// <summary>
        /// With bReset the data sent is "0", otherwise "1". The status is the reply's first
        /// character, or "0" when the command fails or no reply text arrives; ReponseText is
        /// cleared beforehand so an older reply is not counted.
        /// </summary>
        public static bool CheckTrigger(bool bReset, out string strStatus)
        {
            bool bret = false;
            string strData;

            if (bReset)
                strData = "0";
            else
                strData = "1";
            strStatus = "0";
            utility.gobjSystem.Toshiba.ReponseText = "";
            if (utility.gobjSystem.SendCMD("CT", strData, 5, 0, true))
            {
                if (utility.gobjSystem.Toshiba.ReponseText != "")
                {
                    strStatus = Convert.ToString(utility.gobjSystem.Toshiba.ReponseText[0]);
                    bret = true;
                }
            }
            return bret;
        }

        /// <summary>
        /// Sends "LB" only when the requested value differs from the cached one, so repeated calls
        /// with the same value send nothing. The cache is updated whatever SendCMD returns. Values
        /// with no case, including Invalid, send the same data as Off.
        /// </summary>
        public static void SetLEDstate(LED LEDvalue)
        {
            string strdata;
            if (mLEDstate != LEDvalue)
            {
                switch (LEDvalue)
                {
                    case LED.Off:
                        strdata = "0,0";
                        break;
                    case LED.Red:
                        strdata = "2,0";
                        break;
                    case LED.Green:
                        strdata = "1,0";
                        break;
                    case LED.Yellow:
                        strdata = "3,0";
                        break;
                    case LED.BlinkRed:
                        strdata = "2,1";
                        break;
                    case LED.BlinkGreen:
                        strdata = "1,1";
                        break;
                    case LED.BlinkYellow:
                        strdata = "3,1";
                        break;
                    default:
                        strdata = "0,0";
                        break;
                }
                utility.gobjSystem.SendCMD("LB", strdata, 5, 0, true);

                mLEDstate = LEDvalue;
            }
        }

        /// <summary>
        /// Runs a full measurement in this order: attach the byte handler, then send "LP" with the
        /// parameters, "LW" with the CreateWave bytes, "PM", and "RR" for SampleCount sample sets.
        /// The first failing step is logged by name and the method returns false with all three
        /// outputs at 0; member results from an earlier run keep their values. On success it
        /// derives raw, DC-removed and optionally filtered values, calibrates them and runs
        /// whichever logs are switched on.
        /// </summary>
        public bool DoTest(bool bUseCT, out float fIrms, out float fVrms, out float fX)
        {
            bool bret;

            fIrms = 0.0f;
            fVrms = 0.0f;
            fX = 0.0f;
            bret = false;

            // New arrays on each run, so a caller holding an array from GetRawACVData or
            // GetRawCTData keeps the previous run's data; their length caps how many sets the
            // handler can store.
            marrI = new float[mTestParams.SampleCount];
            marrV = new float[mTestParams.SampleCount];
            marrX = new float[mTestParams.SampleCount];

            // The sums must start at zero because the handler only adds to them.
            mfIsum = 0.0f;
            mfVsum = 0.0f;
            mfXsum = 0.0f;

            // The third channel serves both the CT and the DC path: with the CT, Adc3mux is set to
            // 0, otherwise EIGainIndex is set to 0, both before LP sends mTestParams.CSV.
            if (bUseCT)
                mTestParams.Adc3mux = 0;
            else
                mTestParams.EIGainIndex = 0;

            // Attached before any command so that no byte of the RR transfer arrives without a
            // handler; it is detached at the end on every path.
            utility.gobjSystem.mobjProcessorIO.EBinDataAvailable += new clsInterProcIO.BinDataAvailable(ProcessBinaryDataAvailable);

            if (utility.gobjSystem.SendCMD("LP", mTestParams.CSV, 5, 0, true))
            {
                byte[] pbytWave;

                if (mTestParams.CreateWave(out pbytWave))
                {
                    if (utility.gobjSystem.SendBinaryCMD("LW", pbytWave, 5, 0, true))
                    {
                        if (utility.gobjSystem.SendCMD("PM", "", 10, 0, true))
                        {
                            // Resetting here lines up byte 0 of the RR data with the first
                            // channel's low byte; a leftover position from an earlier run would
                            // shift every channel.
                            mintCounter = 0;
                            mintIndex = 0;
                            // The expected byte count SampleCount * 3 * 2 matches six bytes per
                            // set; with SampleCount 800 that is 4800 bytes.
                            if (utility.gobjSystem.SendCMD("RR", "0," + Convert.ToString(mTestParams.SampleCount), 5, (uint)(mTestParams.SampleCount * 3 * 2), true))
                            {
                                if (marrI.Length > 0)
                                    RemoveDC(mfIsum / marrI.Length, ref marrI, out marrI1);
                                if (marrV.Length > 0)
                                    RemoveDC(mfVsum / marrV.Length, ref marrV, out marrV1);
                                if (marrX.Length > 0)
                                    RemoveDC(mfXsum / marrX.Length, ref marrX, out marrX1);

                                //raw
                                mfIraw = CalculateRMS(ref marrI);
                                mfVraw = CalculateRMS(ref marrV);
                                // Without the CT the third channel is taken as a DC level, so its
                                // mean is used instead of an RMS.
                                if (bUseCT)
                                    mfXraw = CalculateRMS(ref marrX);
                                else
                                    mfXraw = CalculateDC(ref marrX);

                                // With mbFilter the DC-removed arrays pass through the marrH
                                // kernel before the RMS; without it the RMS comes straight from
                                // the DC-removed copies. The DC path keeps the raw mean in both
                                // branches, since its DC-removed copy would average to zero.
                                if (mbFilter)
                                {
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
                                        mfXfilt = mfXraw;
                                }
                                else
                                {
                                    mfIfilt = CalculateRMS(ref marrI1);
                                    mfVfilt = CalculateRMS(ref marrV1);
                                    if (bUseCT)
                                        mfXfilt = CalculateRMS(ref marrX1);
                                    else
                                        mfXfilt = mfXraw;
                                }

                                float fTemp;
                                fTemp = utility.gobjInfo.InternalTemperature;

                                // Each value is scaled and offset by the calibration entries at
                                // the current gain index, then passed with InternalTemperature
                                // through CompensateTemp. Example: a filtered V of 1000 with VM
                                // 0.01 and VB 0.5 gives 10.5 before temperature compensation. A
                                // gain index changed by an UpdateGain method therefore selects
                                // different entries on the next run.
                                mfVrms = mfVfilt * utility.gobjSystem.Calibration.VM[mTestParams.VGainIndex] + utility.gobjSystem.Calibration.VB[mTestParams.VGainIndex];
                                mfVrms = utility.gobjSystem.Calibration.CompensateTemp(mfVrms, fTemp);
                                mfIrms = mfIfilt * utility.gobjSystem.Calibration.IM[mTestParams.IGainIndex] + utility.gobjSystem.Calibration.IB[mTestParams.IGainIndex];
                                mfIrms = utility.gobjSystem.Calibration.CompensateTemp(mfIrms, fTemp);

                                // The third channel's calibration pair depends on the path:
                                // EIM/EIB for filtered CT, EIMU/EIBU for unfiltered CT, DCVM/DCVB
                                // otherwise.
                                if (bUseCT)
                                {
                                    if (mbFilter)
                                        mfX = mfXfilt * utility.gobjSystem.Calibration.EIM[mTestParams.EIGainIndex] + utility.gobjSystem.Calibration.EIB[mTestParams.EIGainIndex];
                                    else
                                        mfX = mfXfilt * utility.gobjSystem.Calibration.EIMU[mTestParams.EIGainIndex] + utility.gobjSystem.Calibration.EIBU[mTestParams.EIGainIndex];
                                }
                                else
                                    mfX = mfXfilt * utility.gobjSystem.Calibration.DCVM[mTestParams.DCVGainIndex] + utility.gobjSystem.Calibration.DCVB[mTestParams.DCVGainIndex];
                                mfX = utility.gobjSystem.Calibration.CompensateTemp(mfX, fTemp); ;

                                fIrms = mfIrms;
                                fVrms = mfVrms;
                                fX = mfX;
                                // Logging runs after the outputs are set. Each Log method catches
                                // its own exceptions, so a logging failure does not change the
                                // return value.
                                if (utility.gobjSystem.mbLogTest)
                                    LogTest();
                                if (utility.gobjSystem.mbLogData)
                                    LogData();
                                if (utility.gobjSystem.mbLogTestAll)
                                    LogTestAll();

                                bret = true;
                            }
                            else
                                utility.LogEvent("RR command failed");
                        }
                        else
                            utility.LogEvent("PM command failed");
                    }
                    else
                        utility.LogEvent("LW command failed");
                }
                else
                    utility.LogEvent("Waveform creation failed");
            }
            else
                utility.LogEvent("LP command failed");

            // Delegate removal matches on target and method, so this new delegate detaches the one
            // added at the start.
            utility.gobjSystem.mobjProcessorIO.EBinDataAvailable -= new clsInterProcIO.BinDataAvailable(ProcessBinaryDataAvailable);

            return bret;
        }

        /// <summary>
        /// Receives one byte per call and builds three little-endian 16-bit samples per set, in the
        /// order I, V, X. The cast through short makes each value signed. Example: bytes 0x34 then
        /// 0x12 give 0x1234 = 4660, and 0xFF then 0xFF give -1. Bytes that arrive before DoTest
        /// allocates marrI are dropped. When more sets arrive than the arrays hold, the index
        /// exception is logged and mintCounter stays at that position.
        /// </summary>
        private void ProcessBinaryDataAvailable(byte pbytData)
        {
            try
            {
                if (marrI == null) return;

                switch (mintCounter)
                {
                    case 0:
                        muiTemp = pbytData;
                        break;
                    case 1:
                        marrI[mintIndex] = (short)((pbytData << 8) | muiTemp);
                        mfIsum += marrI[mintIndex];
                        break;
                    case 2:
                        muiTemp = pbytData;
                        break;
                    case 3:
                        marrV[mintIndex] = (short)((pbytData << 8) | muiTemp);
                        mfVsum += marrV[mintIndex];
                        break;
                    case 4:
                        muiTemp = pbytData;
                        break;
                    case 5:
                        marrX[mintIndex] = (short)((pbytData << 8) | muiTemp);
                        mfXsum += marrX[mintIndex];
                        mintIndex++;
                        break;
                }
                mintCounter++;

                if (mintCounter >= 6) mintCounter = 0;
            }
            catch (Exception ex)
            {
                utility.LogError("clsTest.ProcessBinaryDataAvailable", ex.Message);
            }
        }

        /// <summary>
        /// Rewrites test.log from scratch on each call, so it only ever holds the latest run: a
        /// summary, Z as Vrms over Irms, then one line per sample. Called before any DoTest, marrI
        /// is null; the exception is caught and the method returns false. An Irms of 0 gives an
        /// infinite or NaN Z rather than an exception, because this is float division.
        /// </summary>
        public bool LogTest()
        {
            try
            {
                int iSampleCount, iSampleCountf;

                FileInfo objLog = new FileInfo(utility.gobjInfo.Location + "\\test.log");
                if (objLog.Exists)
                    objLog.Delete();
                StreamWriter objSW = objLog.CreateText();
                objSW.WriteLine(System.DateTime.Now.ToLongTimeString());
                objSW.WriteLine("Test Parameters: " + mTestParams.CSV);
                objSW.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                objSW.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                objSW.WriteLine("DCVraw: " + Convert.ToString(mfXraw));
                objSW.WriteLine("Irms: " + Convert.ToString(mfIrms));
                objSW.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                objSW.WriteLine("DCV: " + Convert.ToString(mfX));
                objSW.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                objSW.WriteLine("#: I, V, X, If, Vf");

                iSampleCount = marrI.Length;
                iSampleCountf = 0;
                // Filtered columns are written only for indices inside marrIfilt; with mbFilter
                // off every line has three values.
                if (mbFilter)
                    iSampleCountf = marrIfilt.Length;
                for (int k = 0; k < iSampleCount; k++)
                {
                    if (k < iSampleCountf)
                        objSW.WriteLine(k.ToString() + ": " + marrI[k].ToString() + ", " + marrV[k].ToString() + ", " + marrX[k].ToString() + ", " + marrIfilt[k].ToString() + ", " + marrVfilt[k].ToString());
                    else
                        objSW.WriteLine(k.ToString() + ": " + marrI[k].ToString() + ", " + marrV[k].ToString() + ", " + marrX[k].ToString());
                }
                objSW.Close();

                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsTest.LogTest", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends one block per call to data.log, adding the calibration scale and gain index in
        /// use for each channel. It does not read the sample arrays, only the latest results and
        /// mTestParams.
        /// </summary>
        public bool LogData()
        {
            try
            {
                FileInfo objLog = new FileInfo(utility.gobjInfo.Location + "\\data.log");

                StreamWriter objSW = objLog.AppendText();
                objSW.WriteLine("============");
                objSW.WriteLine("Time Stamp: " + System.DateTime.Now.ToLongTimeString());
                objSW.WriteLine("Test Parameters: " + mTestParams.CSV);
                objSW.WriteLine("Software Filter: " + (mbFilter ? "ON" : "OFF"));

                objSW.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                objSW.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                objSW.WriteLine("Irms: " + Convert.ToString(mfIrms));
                objSW.WriteLine("Ical: " + Convert.ToString(utility.gobjSystem.Calibration.IM[mTestParams.IGainIndex]));
                objSW.WriteLine("Igain: " + Convert.ToString(mTestParams.IGainIndex));
                objSW.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                objSW.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                objSW.WriteLine("Vcal: " + Convert.ToString(utility.gobjSystem.Calibration.VM[mTestParams.VGainIndex]));
                objSW.WriteLine("Vgain: " + Convert.ToString(mTestParams.VGainIndex));
                objSW.WriteLine("DCV/EIraw: " + Convert.ToString(mfXraw));
                objSW.WriteLine("DCV/EI: " + Convert.ToString(mfX));
                objSW.WriteLine("DCVcal: " + Convert.ToString(utility.gobjSystem.Calibration.DCVM[mTestParams.DCVGainIndex]));
                objSW.WriteLine("EIcal: " + Convert.ToString(utility.gobjSystem.Calibration.EIM[mTestParams.EIGainIndex]));
                objSW.WriteLine("DCVgain: " + Convert.ToString(mTestParams.DCVGainIndex));
                objSW.WriteLine("EIgain: " + Convert.ToString(mTestParams.EIGainIndex));

                objSW.WriteLine("============");
                objSW.Close();

                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsTest.LogData", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same content as LogTest, but appended to testall.log with a closing separator, so every
        /// run is kept instead of only the last.
        /// </summary>
        public bool LogTestAll()
        {
            try
            {
                int iSampleCount, iSampleCountf;

                FileInfo objLog = new FileInfo(utility.gobjInfo.Location + "\\testall.log");

                StreamWriter objSW = objLog.AppendText();
                objSW.WriteLine(System.DateTime.Now.ToLongTimeString());
                objSW.WriteLine("Test Parameters: " + mTestParams.CSV);
                objSW.WriteLine("Iraw: " + Convert.ToString(mfIraw));
                objSW.WriteLine("Vraw: " + Convert.ToString(mfVraw));
                objSW.WriteLine("DCVraw: " + Convert.ToString(mfXraw));
                objSW.WriteLine("Irms: " + Convert.ToString(mfIrms));
                objSW.WriteLine("Vrms: " + Convert.ToString(mfVrms));
                objSW.WriteLine("DCV: " + Convert.ToString(mfX));
                objSW.WriteLine("Z: " + Convert.ToString(mfVrms / mfIrms));
                objSW.WriteLine("#: I, V, X, If, Vf");

                iSampleCount = marrI.Length;
                iSampleCountf = 0;
                if (mbFilter)
                    iSampleCountf = marrIfilt.Length;
                for (int k = 0; k < iSampleCount; k++)
                {
                    if (k < iSampleCountf)
                        objSW.WriteLine(k.ToString() + ": " + marrI[k].ToString() + ", " + marrV[k].ToString() + ", " + marrX[k].ToString() + ", " + marrIfilt[k].ToString() + ", " + marrVfilt[k].ToString());
                    else
                        objSW.WriteLine(k.ToString() + ": " + marrI[k].ToString() + ", " + marrV[k].ToString() + ", " + marrX[k].ToString());
                }
                objSW.WriteLine("============");
                objSW.Close();

                return true;
            }
            catch (Exception ex)
            {
                utility.LogError("clsTest.LogTestAll", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Overwrites test2.txt with iLength lines of paired values; both arrays need at least
        /// iLength entries.
        /// </summary>
        private void SaveData2(int iLength, float[] arr1, float[] arr2)
        {
            FileInfo objLog = new FileInfo(utility.gobjInfo.Location + "\\test2.txt");
            if (objLog.Exists)
                objLog.Delete();
            StreamWriter objSW = objLog.CreateText();
            for (int i = 0; i < iLength; i++)
                objSW.WriteLine(arr1[i].ToString() + ", " + arr2[i].ToString());
            objSW.Close();
        }

        /// <summary>
        /// Square root of the mean square. Example: -2, 0, 2 gives sqrt(8/3), about 1.63. An empty
        /// array gives NaN from 0/0 instead of throwing.
        /// </summary>
        private float CalculateRMS(ref float[] arr)
        {
            float fret;
            fret = 0.0f;

            for (int i = 0; i < arr.Length; i++)
                fret += (arr[i] * arr[i]);
            fret = (float)Math.Sqrt(fret / arr.Length);
            return fret;
        }

        /// <summary>
        /// Sums marrX over arr.Length entries and divides by that length, returning 0 when the
        /// length is 0.
        /// </summary>
        private float CalculateDC(ref float[] arr)
        {
            float fret;
            fret = 0.0f;
            for (int i = 0; i < arr.Length; i++)
                fret += marrX[i];
            if (arr.Length > 0)
                fret = fret / arr.Length;
            return fret;
        }

        /// <summary>
        /// Builds a new array with fAvg subtracted from each element; arrIn itself is not changed
        /// even though it is passed by ref.
        /// </summary>
        private void RemoveDC(float fAvg, ref float[] arrIn, out float[] arrOut)
        {
            int iLength;

            iLength = arrIn.Length;
            arrOut = new float[iLength];
            for (int i = 0; i < iLength; i++)
                arrOut[i] = arrIn[i] - fAvg;
        }

        /// <summary>
        /// Replaces the whole CSV parameter string.
        /// </summary>
        private void UpdateTestParams(string strParams)
        {
            mTestParams.CSV = strParams;
        }

        /// <summary>
        /// Sets the current gain for the next run from the last DoTest's raw I RMS and from the
        /// number of samples above 8190 or below -8191. Low readings step the index up only while
        /// it is below 0. High readings or too many hits step it down while it is above 0. bFreeze
        /// blocks index changes but not the error. The method reads marrI up to SampleCount, so it
        /// must follow a DoTest made with the same SampleCount.
        /// </summary>
        public int UpdateGainI(bool bFreeze, out int iChange)
        {
            int iError;
            int iOverRange, iHits;

            iError = 0;
            iChange = 0;
            // Allowance for out-of-range samples, rounded by Convert.ToInt32. Example: Freq0 60,
            // SampleCount 800 and SampleFreq 800 give 60*800/800/2 = 30; Freq0 0 gives 0, which is
            // raised to 10.
            iOverRange = Convert.ToInt32(mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2);
            if (iOverRange < 10)
                iOverRange = 10;
            iHits = 0;
            for (int i = 0; i < mTestParams.SampleCount; i++)
                if (marrI[i] > 8190 || marrI[i] < -8191)
                    iHits++;

            if (mfIraw < 800 && iHits <= iOverRange)
            {
                if (mTestParams.IGainIndex < 0)
                {
                    if (!bFreeze)
                    {
                        mTestParams.IGainIndex++;
                        iChange = 1;
                    }
                }
            }
            else if (mfIraw > 5400 || iHits > iOverRange)
            {
                // At the lowest index no step is possible, so the case becomes error 1, but only
                // above 5790 or with too many hits. Example: index 0, raw 5600 and no hits gives
                // neither a change nor an error; raw 6000 gives error 1.
                if (mTestParams.IGainIndex > 0)
                {
                    if (!bFreeze)
                    {
                        mTestParams.IGainIndex--;
                        iChange = -1;
                    }
                }
                //use full range
                else if (mfIraw > 5790 || iHits > iOverRange)
                    iError = 1;
            }
            if (iError > 0)
                utility.LogEvent("Over-range I:" + mfIraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.IGainIndex.ToString());

            return iError;
        }

        /// <summary>
        /// Same scheme for the voltage gain, kept between 1 and 5: it steps up below 800 and down
        /// above 5400. At index 1 it reports an error above 5790 or with too many hits.
        /// </summary>
        public int UpdateGainV(bool bFreeze, out int iChange)
        {
            int iError;
            int iOverRange, iHits;

            iError = 0;
            iChange = 0;
            iOverRange = Convert.ToInt32(mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2);
            if (iOverRange < 10)
                iOverRange = 10;
            iHits = 0;
            for (int i = 0; i < mTestParams.SampleCount; i++)
                if (marrV[i] > 8190 || marrV[i] < -8191)
                    iHits++;

            if (mfVraw < 800 && iHits <= iOverRange)
            {
                if (mTestParams.VGainIndex < 5)
                {
                    if (!bFreeze)
                    {
                        iChange = 1;
                        mTestParams.VGainIndex += 1;
                    }
                }
            }
            else if (mfVraw > 5400 || iHits > iOverRange)
            {
                if (mTestParams.VGainIndex > 1)
                {
                    if (!bFreeze)
                    {
                        iChange = -1;
                        mTestParams.VGainIndex -= 1;
                    }
                }
                else if (mfVraw > 5790 || iHits > iOverRange)
                    iError = 1;
            }

            // These extra checks run after the first block and can move the index a second step in
            // the same call. Example: index 3, raw 10, no hits: the first block gives 4 and this
            // one gives 5, yet iChange stays 1.
            if (mfVraw < 20 && iHits <= iOverRange && mTestParams.VGainIndex < 5 && !bFreeze)
            {
                iChange = 1;
                mTestParams.VGainIndex += 1;
            }

            // Likewise a raw value above 8000 can step down twice: index 4 becomes 3, then 2.
            if (mfVraw > 8000 && mTestParams.VGainIndex > 1 && !bFreeze)
            {
                iChange = -1;
                mTestParams.VGainIndex -= 1;
            }

            if (iError > 0)
                utility.LogEvent("Over-range V:" + mfVraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.VGainIndex.ToString());

            return iError;
        }

        /// <summary>
        /// Same scheme on the third channel for DCVGainIndex, kept between 1 and 8, with thresholds
        /// 1200, 7800 and 8180 and extra steps below 30 and above 8190. On the DC path mfXraw is
        /// the signed mean, so these thresholds act on a level, not an RMS.
        /// </summary>
        public int UpdateGainDC(bool bFreeze, out int iChange)
        {
            int iError;
            int iOverRange, iHits;

            iError = 0;
            iChange = 0;
            iOverRange = Convert.ToInt32(mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2);
            if (iOverRange < 10)
                iOverRange = 10;
            iHits = 0;
            for (int i = 0; i < mTestParams.SampleCount; i++)
                if (marrX[i] > 8190 || marrX[i] < -8191)
                    iHits++;

            if (mfXraw < 1200 && iHits <= iOverRange)
            {
                if (mTestParams.DCVGainIndex < 8)
                {
                    if (!bFreeze)
                    {
                        mTestParams.DCVGainIndex++;
                        iChange = 1;
                    }
                }
            }
            else if (mfXraw > 7800 || iHits > iOverRange)
            {
                if (mTestParams.DCVGainIndex > 1)
                {
                    if (!bFreeze)
                    {
                        mTestParams.DCVGainIndex--;
                        iChange = -1;
                    }
                }
                else if (mfXraw > 8180 || iHits > iOverRange)
                    iError = 1;
            }

            if (mfXraw < 30 && iHits <= iOverRange && mTestParams.DCVGainIndex < 8 && !bFreeze)
            {
                iChange = 1;
                mTestParams.DCVGainIndex++;
            }

            if (mfXraw > 8190 && mTestParams.DCVGainIndex > 1 && !bFreeze)
            {
                iChange = -1;
                mTestParams.DCVGainIndex--;
            }

            if (iError > 0)
                utility.LogEvent("Over-range DCV:" + mfXraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.DCVGainIndex.ToString());

            return iError;
        }

        /// <summary>
        /// Same scheme on the third channel for EIGainIndex, kept between 0 and 4, with the same
        /// thresholds as UpdateGainV.
        /// </summary>
        public int UpdateGainCT(bool bFreeze, out int iChange)
        {
            int iError;
            int iOverRange, iHits;

            iError = 0;
            iChange = 0;
            iOverRange = Convert.ToInt32(mTestParams.Freq0 * mTestParams.SampleCount / mTestParams.SampleFreq / 2);
            if (iOverRange < 10)
                iOverRange = 10;
            iHits = 0;
            for (int i = 0; i < mTestParams.SampleCount; i++)
                if (marrX[i] > 8190 || marrX[i] < -8191)
                    iHits++;

            if (mfXraw < 800 && iHits <= iOverRange)
            {
                if (mTestParams.EIGainIndex < 4)
                {
                    if (!bFreeze)
                    {
                        mTestParams.EIGainIndex++;
                        iChange = 1;
                    }
                }
            }
            else if (mfXraw > 5400 || iHits > iOverRange)
            {
                if (mTestParams.EIGainIndex > 0)
                {
                    if (!bFreeze)
                    {
                        mTestParams.EIGainIndex--;
                        iChange = -1;
                    }
                }
                else if (mfXraw > 5790 || iHits > iOverRange)
                    iError = 1;
            }

            // As in UpdateGainV, this can add a second step in the same call.
            if (mfXraw < 20 && iHits <= iOverRange && mTestParams.EIGainIndex < 4 && !bFreeze)
            {
                iChange = 1;
                mTestParams.EIGainIndex++;
            }

            if (mfXraw > 8000 && mTestParams.EIGainIndex > 0 && !bFreeze)
            {
                iChange = -1;
                mTestParams.EIGainIndex--;
            }

            if (iError > 0)
                utility.LogEvent("Over-range CT:" + mfXraw.ToString() + ",Hits:" + iHits.ToString() + ",Err:" + iError.ToString() + ",Change:" + iChange.ToString() + ",Index:" + mTestParams.EIGainIndex.ToString());

            return iError;
        }

        /// <summary>
        /// Returns the live array from the last DoTest, not a copy, so changes made by the caller
        /// show in later UpdateGain and Log calls until the next DoTest replaces it. Null before
        /// the first DoTest and after Dispose.
        /// </summary>
        public float[] GetRawACVData()
        {
            return marrV;
        }

        /// <summary>
        /// Same as GetRawACVData, for the third channel.
        /// </summary>
        public float[] GetRawCTData()
        {
            return marrX;
        }

        /// <summary>
        /// Builds a signal with CreateWave2 from the four local values and filters it with a kernel
        /// made for Freq0 20 and Freq1 70. The input and output pairs go to test2.txt. The local
        /// marrI hides the field, so measured samples stay untouched, but mTestParams.Freq0, Freq1
        /// and marrH keep the new values.
        /// </summary>
        public void TestBandPassFilter()
        {
            float a1;
            float a2;
            float d1;
            float d2;
            mTestParams.Freq0 = 20.0f;
            a1 = 4000.0f;
            d1 = 0.0f;
            mTestParams.Freq1 = 70.0f;
            a2 = 2000.0f;
            d2 = 1000.0f;
            GenerateBandPassKernel();

            float[] marrI;
            float[] pfOut;
            marrI = mTestParams.CreateWave2(a1, d1, a2, d2);
            ApplyBandPassFilter(ref marrI, ref marrH, out pfOut);
            SaveData2(pfOut.Length, marrI, pfOut);
        }


        /// <summary>
        /// Flags noise when filtering removed more than half of the raw V RMS and the filtered
        /// value is under 700. Example: raw 1000 and filtered 400 give 0.4, so the result is true.
        /// A raw value of 0 gives an infinite or NaN ratio, which fails the comparison, so the
        /// result is false.
        /// </summary>
        public bool IsNoisePresent()
        {
            if (mfVfilt / mfVraw < 0.5f && mfVfilt < 700)
                return true;
            else
                return false;
        }
    }
}
