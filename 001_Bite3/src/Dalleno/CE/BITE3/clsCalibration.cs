/*
 * Runs an operator-guided calibration of the instrument's measurement ranges and stores the
 * resulting correction factors in an XML file. Each call to PerformCalibration does one phase of
 * the current step, one call per press of the red button as the prompts ask. miState picks the
 * step and miSubState the phase within it: show instructions, run a hardware test, then read and
 * check the operator's meter reading. A step divides the operator's value by the hardware reading
 * kept in mX1 (and mX2), accepts the ratio only inside a per-range HI/LO window, then sets its
 * flag and rewrites the temporary file so progress survives an interruption. The last step writes
 * the main file and deletes the temporary one. SetupCalibration loads that main file over built-in
 * defaults at start-up, and IsCalibrated reports whether every step has been accepted.
 */
using System;
using System.Xml;
using System.IO;

namespace Dalleno.CE.BITE3
{
    /// <summary>
    /// Holds the ratios, offsets and accepted flags for five sets of gain ranges, plus the DAC and
    /// battery-voltage factors. It also keeps the acceptance limits used to judge each new value
    /// and the two counters that drive the calibration wizard.
    /// </summary>
    public class clsCalibration
    {
        /// <summary>
        /// Name of the main calibration file, joined to the instrument's location folder with a
        /// backslash. The temporary file used during a run is calibtemp.xml in the same folder,
        /// chosen by the bTemp flag of the save, load and delete methods.
        /// </summary>
        private const string mstrFileName = "calib.xml";
        /// <summary>
        /// Schema number put into CalSchema by SetDefaultCalibration and written out again by the
        /// XML getter. A loaded file replaces it with whatever number the file holds.
        /// </summary>
        private const int mCALSCHEMA = 1;
        /// <summary>
        /// Date parsed into CalibDate by SetDefaultCalibration to mark an instrument that has never
        /// been calibrated.
        /// </summary>
        private const string mNOCALDATE = "1/1/2000";
        /// <summary>
        /// Number of the last state, the DONE screen. NextState clamps to it and PerformCalibration
        /// uses it as that screen's case label, so the wizard runs through steps 0 to 28.
        /// </summary>
        private const int miMaxState = 28;
        /// <summary>
        /// Starting push DAC value. It is the default for both DACPUSH and DACPULL, and DACPUSH is
        /// reset to it before every DAC test.
        /// </summary>
        private const float mDACSTART = 1048;
        /// <summary>
        /// Current wizard step. A failed test, voltage update or final save sets it to -1, which
        /// falls to the default case. The error screen then keeps showing until ResetCalibration,
        /// NextState or PreviousState moves the value back into range.
        /// </summary>
        private int miState = 0;
        /// <summary>
        /// Phase within a step: 0 shows instructions, 1 runs the test, 2 reads and checks the
        /// operator's entry. The serial-number and DONE steps use only phases 0 and 1.
        /// </summary>
        private int miSubState = 0;
        /// <summary>
        /// Hardware reading taken in the execute phase. It stays in the object until the process
        /// phase of a later call divides by it, because a step spans several calls. If the reading
        /// is zero, the process phase keeps the existing factor instead of dividing.
        /// </summary>
        private float mX1;
        /// <summary>
        /// Second hardware reading for the AC voltage steps. It holds the measured RMS test
        /// current, or the fixed 3 for V gain1, and turns the entered resistance into volts.
        /// </summary>
        private float mX2;
        /// <summary>
        /// Reference value built from the operator's entry in the process phase, converted to base
        /// units (amps or volts) before the ratio is taken.
        /// </summary>
        private float mY1;
        public int CalSchema;
        /// <summary>
        /// Filled by SetDefaultCalibration and by loading. The XML getter writes today's date
        /// rather than this field, so every save stamps the current day.
        /// </summary>
        public DateTime CalibDate;
        /// <summary>
        /// Entered at step 27, and copied into the instrument info only when the DONE step has
        /// saved the main file. SetDefaultCalibration gives it three dashes.
        /// </summary>
        public string SerialNumber;
        /// <summary>
        /// Push DAC value. The DAC step copies it into DACPULL and sets both accepted flags
        /// together.
        /// </summary>
        public float DACPUSH;
        /// <summary>
        /// Acceptance window for DACPUSH used by CalibCheck: 838 up to 1258, both ends included.
        /// </summary>
        private float DACPUSHHI;
        private float DACPUSHLO;
        /// <summary>
        /// Set together with DACPULLCAL when the DAC step's result is in range. IsCalibrated needs
        /// both flags.
        /// </summary>
        private bool DACPUSHCAL;
        public float DACPULL;
        private bool DACPULLCAL;
        public float DACshunt;
        /// <summary>
        /// Current ratio per gain index, stored as Ratio0 to Ratio9 under the Current element. Only
        /// index 0 has a calibration step.
        /// </summary>
        public float[] IM;
        /// <summary>
        /// Current offsets per index. No wizard step writes them, so they come from the defaults
        /// (0) or from the file.
        /// </summary>
        public float[] IB;
        /// <summary>
        /// Upper limits per index for CalibCheck; IMLO holds the lower ones. The constructor fills
        /// only index 0.
        /// </summary>
        public float[] IMHI;
        public float[] IMLO;
        /// <summary>
        /// Accepted flag per index, written as Cal0 to Cal9. IsCalibrated checks only index 0.
        /// </summary>
        private bool[] ICAL;
        /// <summary>
        /// Shunt resistance in ohms for the current step. Instructions show it in mOhm, and the
        /// process phase uses it to turn the entered mV into amps.
        /// </summary>
        public float[] Ishunt;
        /// <summary>
        /// AC voltage ratio per gain index, stored under Voltage. Steps 3 to 6 and 25 calibrate
        /// indices 2 to 5 and 1.
        /// </summary>
        public float[] VM;
        public float[] VB;
        public float[] VMHI;
        public float[] VMLO;
        /// <summary>
        /// Accepted flags for AC voltage. IsCalibrated requires indices 1 to 5.
        /// </summary>
        private bool[] VCAL;
        /// <summary>
        /// Shunt value in ohms shown in each V gain step's instructions for indices 1 to 5. The
        /// process phase uses the resistance the operator enters, not this value.
        /// </summary>
        public float[] Vshunt;
        /// <summary>
        /// DC voltage ratio per gain index. Steps 7 to 14 calibrate indices 1 to 8, stored under
        /// DCVoltage.
        /// </summary>
        public float[] DCVM;
        public float[] DCVB;
        public float[] DCVMHI;
        public float[] DCVMLO;
        private bool[] DCVCAL;
        /// <summary>
        /// External-current ratio per gain index for the filtered measurement. Indices 0 to 4 come
        /// from the odd steps 15 to 23.
        /// </summary>
        public float[] EIM;
        public float[] EIB;
        public float[] EIMHI;
        public float[] EIMLO;
        private bool[] EICAL;
        /// <summary>
        /// External-current ratio for the unfiltered measurement. Indices 0 to 4 come from the even
        /// steps 16 to 24 and are stored under ExternalCurrentU.
        /// </summary>
        public float[] EIMU;
        public float[] EIBU;
        public float[] EIMUHI;
        public float[] EIMULO;
        private bool[] EIUCAL;
        /// <summary>
        /// Battery voltage factor, 3.30 by default. Step 26 rescales it from the operator's meter
        /// reading and accepts 3.0 to 3.6.
        /// </summary>
        public float BATTV;
        private float BATTVHI;
        private float BATTVLO;
        private bool BATTVCAL;

        /// <summary>
        /// Allocates every per-gain array with ten entries, fills the acceptance limits and shunt
        /// values, and clears all accepted flags. The ratios themselves stay 0 here, so
        /// SetupCalibration must run before the factors are usable.
        /// </summary>
        public clsCalibration()
        {
            // Starts the wizard at step 0, phase 0. It touches only the two counters, so it does
            // not depend on the arrays allocated below.
            this.ResetCalibration();
            this.IM = new float[10];
            this.IB = new float[10];
            this.IMHI = new float[10];
            this.IMLO = new float[10];
            this.ICAL = new bool[10];
            this.Ishunt = new float[10];
            this.VM = new float[10];
            this.VB = new float[10];
            this.VMHI = new float[10];
            this.VMLO = new float[10];
            this.VCAL = new bool[10];
            this.Vshunt = new float[10];
            this.DCVM = new float[10];
            this.DCVB = new float[10];
            this.DCVMHI = new float[10];
            this.DCVMLO = new float[10];
            this.DCVCAL = new bool[10];
            this.EIM = new float[10];
            this.EIB = new float[10];
            this.EIMHI = new float[10];
            this.EIMLO = new float[10];
            this.EICAL = new bool[10];
            this.EIMU = new float[10];
            this.EIBU = new float[10];
            this.EIMUHI = new float[10];
            this.EIMULO = new float[10];
            this.EIUCAL = new bool[10];
            // Limits are filled only for indices that have a calibration step: current 0, AC
            // voltage 1 to 5, DC voltage 1 to 8, and external current 0 to 4. Each window brackets
            // the matching default in SetDefaultCalibration. For example, the IM[0] default of
            // 0.000101 lies between 0.00005 and 0.00015.
            DACPUSHHI = 1258F;
            DACPUSHLO = 838F;
            IMHI[0] = 0.00015F;
            IMLO[0] = 0.00005F;
            VMHI[1] = 0.000088F;
            VMLO[1] = 0.000029F;
            VMHI[2] = 0.000015F;
            VMLO[2] = 0.0000049F;
            VMHI[3] = 0.0000024F;
            VMLO[3] = 0.00000081F;
            VMHI[4] = 0.00000041F;
            VMLO[4] = 0.00000014F;
            VMHI[5] = 0.000000068F;
            VMLO[5] = 0.000000023F;
            DCVMHI[1] = 0.013F;
            DCVMLO[1] = 0.0044F;
            DCVMHI[2] = 0.0045F;
            DCVMLO[2] = 0.0015F;
            DCVMHI[3] = 0.0033F;
            DCVMLO[3] = 0.0011F;
            DCVMHI[4] = 0.0016F;
            DCVMLO[4] = 0.00052F;
            DCVMHI[5] = 0.00039F;
            DCVMLO[5] = 0.00013F;
            DCVMHI[6] = 0.000065F;
            DCVMLO[6] = 0.000022F;
            DCVMHI[7] = 0.00001F;
            DCVMLO[7] = 0.0000035F;
            DCVMHI[8] = 0.0000019F;
            DCVMLO[8] = 0.00000062F;
            EIMHI[0] = 0.037F;
            EIMLO[0] = 0.012F;
            EIMHI[1] = 0.0063F;
            EIMLO[1] = 0.0021F;
            EIMHI[2] = 0.0011F;
            EIMLO[2] = 0.00036F;
            EIMHI[3] = 0.0002F;
            EIMLO[3] = 0.000066F;
            EIMHI[4] = 0.000037F;
            EIMLO[4] = 0.000012F;
            EIMUHI[0] = 0.038F;
            EIMULO[0] = 0.013F;
            EIMUHI[1] = 0.0065F;
            EIMULO[1] = 0.0022F;
            EIMUHI[2] = 0.0011F;
            EIMULO[2] = 0.00037F;
            EIMUHI[3] = 0.0002F;
            EIMULO[3] = 0.000067F;
            EIMUHI[4] = 0.000037F;
            EIMULO[4] = 0.000012F;
            BATTVHI = 3.6F;
            BATTVLO = 3.0F;
            DACPUSHCAL = false;
            DACPULLCAL = false;
            // New bool arrays already hold false. This loop states the uncalibrated starting point
            // for every index explicitly, and IsCalibrated stays false until each step has passed.
            for (int i = 0; i < 10; i++)
            {
                ICAL[i] = false;
                VCAL[i] = false;
                DCVCAL[i] = false;
                EICAL[i] = false;
                EIUCAL[i] = false;
            }
            BATTVCAL = false;
            // Shunt values are in ohms and shown to the operator in mOhm, so 0.1 appears as 100
            // mOhm in the step instructions.
            this.DACshunt = 0.1F;
            Ishunt[0] = 0.1F;
            Vshunt[1] = 0.100F;
            Vshunt[2] = 0.100F;
            Vshunt[3] = 0.012F;
            Vshunt[4] = 0.002F;
            Vshunt[5] = 0.000333F;
        }

        /// <summary>
        /// Loads the defaults first, then overlays the main file. Any field the file does not
        /// reach, whether it is missing or parsing stops part way, keeps its default. A status
        /// message with code 15 is queued when any accepted flag is still false afterwards,
        /// including when no file exists.
        /// </summary>
        public void SetupCalibration()
        {
            SetDefaultCalibration();
            LoadCalibration(false);
            if (!IsCalibrated())
                utility.gobjInfo.StatusMessages.Add(new stStatusMessages(15, "Instrument not calibrated."));
        }

        /// <summary>
        /// Rewinds the wizard to the first screen. This is needed after a failure has set miState
        /// to -1, since PerformCalibration otherwise keeps showing the error screen.
        /// </summary>
        public void ResetCalibration()
        {
            this.miState = 0;
            this.miSubState = 0;
        }

        /// <summary>
        /// Removes either the temporary file (bTemp true) or the main file from the location
        /// folder. It does nothing when the file is absent.
        /// </summary>
        public void DeleteCalibration(Boolean bTemp)
        {
            string strFile = (bTemp == true) ? "calibtemp.xml" : mstrFileName;
            if (File.Exists(utility.gobjInfo.Location + "\\" + strFile))
                File.Delete(utility.gobjInfo.Location + "\\" + strFile);
        }

        /// <summary>
        /// Serializes the current fields through the XML getter and replaces the chosen file with
        /// them. It returns false only when file handling throws, after logging. The DONE step uses
        /// this result to choose between finishing and the error screen.
        /// </summary>
        public Boolean SaveCalibration(Boolean bTemp)
        {
            string strFile = (bTemp == true) ? "calibtemp.xml" : mstrFileName;
            try
            {
                FileInfo objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\" + strFile);
                if (objFileInfo.Exists)
                    objFileInfo.Delete();
                // Writes the whole document as one line plus a line break. An empty string from a
                // getter that caught an error still produces a file and a true result.
                StreamWriter objStreamWriter = objFileInfo.CreateText();
                objStreamWriter.WriteLine(XML);
                objStreamWriter.Close();
                return true;
            }
            catch (Exception objException)
            {
                utility.LogError("clsCalibration.SaveCalibration", objException.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the whole chosen file and hands it to the XML setter. It returns false if the file
        /// is missing or reading throws. A parse error inside the setter is logged there and this
        /// method still returns true.
        /// </summary>
        private Boolean LoadCalibration(Boolean bTemp)
        {
            string strFile = (bTemp == true) ? "calibtemp.xml" : mstrFileName;
            try
            {
                // does the configuration file exist?
                if (!File.Exists(utility.gobjInfo.Location + "\\" + strFile))
                    return false;
                string strLine = "";
                FileInfo objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\" + strFile);
                if (!objFileInfo.Exists)
                    return false;
                StreamReader objStreamReader = objFileInfo.OpenText();
                strLine = objStreamReader.ReadToEnd();
                objStreamReader.Close();
                // Assigning the property parses the text and overwrites the fields in document
                // order.
                XML = strLine;
                return true;
            }
            catch (Exception objException)
            {
                utility.LogError("clsCalibration.LoadCalibration", objException.Message);
                return false;
            }
        }

        /// <summary>
        /// Skips forward one step without running it, so the skipped step's flag and factor keep
        /// their current values. It clamps at the DONE step and always restarts at the instructions
        /// phase; from the error state -1 it lands on step 0.
        /// </summary>
        public void NextState()
        {
            miSubState = 0;
            miState += 1;
            if (miState > miMaxState)
                miState = miMaxState;
        }

        /// <summary>
        /// Steps back one, clamping at step 0, and restarts at the instructions phase. From the
        /// error state -1 it also lands on step 0, because -2 is clamped.
        /// </summary>
        public void PreviousState()
        {
            miSubState = 0;
            miState -= 1;
            if (miState < 0)
                miState = 0;
        }

        /// <summary>
        /// Runs one phase of the current step per call and returns true only when the DONE step has
        /// saved the main file. Normally a step takes three calls: instructions, test, then data
        /// entry. An invalid entry stays in data entry, an out-of-range result sends the step back
        /// to its instructions, and a passing result advances and shows the next step's
        /// instructions in the same call.
        /// </summary>
        public Boolean PerformCalibration(frmCalibrate formCalib)
        {
            // Captured so the end of the method can tell whether this call finished a step or
            // failed. Example: a press in step 3's process phase that passes the range check
            // leaves miState at 4, one above 3. The method then calls itself once and shows step
            // 4's instructions.
            int iStartState = miState;
            switch (miState)
            {
                // Step 0 is left out of the recursion at the end because iStartState is 0. After
                // this screen, the next press shows step 1's instructions.
                case 0: // prepare for calibration
                    formCalib.labelCounterText.Text = miState.ToString();
                    formCalib.labelStatusText.Text = "Ready";
                    formCalib.labelActionText.Text = "";
                    formCalib.labelData.Text = "";
                    formCalib.textData.Hide();
                    formCalib.labelUnitsText.Text = "";
                    formCalib.labelNextText.Text = "Press RED button to start >>>";
                    // Loading the temporary file first lets an interrupted run resume with the
                    // factors and flags it had already accepted. Writing it back straight away
                    // creates the file when there was none, holding whatever is currently in
                    // memory.
                    LoadCalibration(true);
                    SaveCalibration(true);
                    miState++;
                    break;
                // The test's configured amplitude is kept in mX1. The operator's mVAC reading
                // across the shunt is turned into a peak current, and DACPUSH is scaled by the
                // ratio of the two.
                case 1:     // DACPUSH ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DAC (push)", "METER: mVAC\n" +
                                                                            "SHUNT: " + Convert.ToString(this.DACshunt * 1000) + " mOhm");
                            break;
                        case 1: // execute
                            // Reset before every test so the process phase always scales from the
                            // starting value rather than from an earlier attempt's result.
                            DACPUSH = mDACSTART;
                            clsTest classT1 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT1.mTestParams.Isource = 2;
                            classT1.mTestParams.Offset = (float)0.81;
                            mX1 = classT1.mTestParams.Amplitude;
                            // The result is not checked here. On failure CalibExecute has already
                            // set miState to -1, which the end of the method turns into the error
                            // screen.
                            CalibExecute(formCalib, classT1, "mVAC", false, 0);
                            classT1.Dispose();
                            classT1 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Converts mV to V (divide by 1000), volts across the shunt to
                                // amps (divide by 0.1 ohm), then RMS to peak (multiply by about
                                // 1.414). Example: 70.7 mVAC gives 0.0707 / 0.1 × 1.414214 ≈ 1.0
                                // A.
                                mY1 = Convert.ToSingle(strData) / 1000 / this.DACshunt * 1.414214F;
                                // New value = start × requested / measured. Example: with mX1 =
                                // 1.0 and a measured 1.1 A, 1048 × 1.0 / 1.1 ≈ 952.7, inside 838
                                // to 1258. A zero reading keeps the value as it is.
                                DACPUSH = (mY1 != 0 ? DACPUSH * mX1 / mY1 : DACPUSH);
                                // The pull value takes the same figure; no separate pull step
                                // exists.
                                DACPULL = DACPUSH;
                                if (CalibCheck(formCalib, this.DACPUSH, this.DACPUSHHI, this.DACPUSHLO))
                                {
                                    this.DACPUSHCAL = true; this.DACPULLCAL = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Current gain 0 maps the filtered current reading to amps, using the voltage the
                // operator measures across the known shunt.
                case 2:     // IGAIN0 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating IC gain0", "METER: mVAC\n" +
                                                                          "SHUNT: " + Convert.ToString(this.Ishunt[0] * 1000) + " mOhm");
                            break;
                        case 1: // execute
                            clsTest classT2 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT2.mTestParams.Isource = 2;
                            classT2.mTestParams.IGainIndex = 0;
                            classT2.mTestParams.Offset = (float)0.81;
                            if (CalibExecute(formCalib, classT2, "mVAC", false, 1))
                                mX1 = classT2.mfIfilt;
                            classT2.Dispose();
                            classT2 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 10 mVAC across the 0.1 ohm shunt is 0.01 / 0.1 = 0.1 A.
                                // With mX1 = 1000 the ratio is 0.0001, inside 0.00005 to 0.00015.
                                mY1 = Convert.ToSingle(strData) / 1000 / this.Ishunt[0];
                                IM[0] = mX1 != 0 ? mY1 / mX1 : IM[0];
                                if (CalibCheck(formCalib, IM[0], IMHI[0], IMLO[0]))
                                {
                                    ICAL[0] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // AC voltage gains 2 to 5 share one pattern. The instrument sources current, the
                // operator enters the shunt resistance in mOhm, and V = I × R gives the reference
                // volts for the filtered voltage reading.
                case 3:     // VGAIN2 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating V gain2", "SHUNT: " + Convert.ToString(this.Vshunt[2] * 1000) + " mOhm");
                            break;
                        case 1: // execute
                            clsTest classT3 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT3.mTestParams.Isource = 2;
                            classT3.mTestParams.VGainIndex = 2;
                            classT3.mTestParams.IGainIndex = 0;
                            classT3.mTestParams.Offset = (float)0.81;
                            // Both readings are taken only when the test and gain check succeed.
                            // Otherwise miState is -1 and the process phase is not reached.
                            if (CalibExecute(formCalib, classT3, "mOhm", false, 2))
                            {
                                mX1 = classT3.mfVfilt;
                                mX2 = classT3.mfIrms;
                            }
                            classT3.Dispose();
                            classT3 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // The entered mOhm becomes ohms, and multiplying by the measured
                                // RMS current gives volts. Example: 0.1 A and 100 mOhm give 0.01
                                // V. With mX1 = 1000, VM[2] = 0.00001, inside 0.0000049 to
                                // 0.000015.
                                mY1 = mX2 * (Convert.ToSingle(strData) / 1000);
                                VM[2] = mX1 != 0 ? mY1 / mX1 : VM[2];
                                if (CalibCheck(formCalib, VM[2], this.VMHI[2], this.VMLO[2]))
                                {
                                    VCAL[2] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Same procedure as V gain2, with gain index 3, its own displayed shunt and its
                // own limits.
                case 4:     // VGAIN3 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating V gain3", "SHUNT: " + Convert.ToString(this.Vshunt[3] * 1000) + " mOhm");
                            break;
                        case 1: // execute
                            clsTest classT4 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT4.mTestParams.Isource = 2;
                            classT4.mTestParams.VGainIndex = 3;
                            classT4.mTestParams.IGainIndex = 0;
                            classT4.mTestParams.Offset = (float)0.81;
                            if (CalibExecute(formCalib, classT4, "mOhm", false, 2))
                            {
                                mX1 = classT4.mfVfilt;
                                mX2 = classT4.mfIrms;
                            }
                            classT4.Dispose();
                            classT4 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 0.1 A through 12 mOhm gives 0.0012 V. A reading of 741
                                // then gives about 0.00000162, the default for this index, inside
                                // 0.00000081 to 0.0000024.
                                mY1 = mX2 * (Convert.ToSingle(strData) / 1000);
                                VM[3] = mX1 != 0 ? mY1 / mX1 : VM[3];
                                if (CalibCheck(formCalib, VM[3], this.VMHI[3], this.VMLO[3]))
                                {
                                    VCAL[3] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Same procedure again, with gain index 4.
                case 5:     // VGAIN4 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating V gain4", "SHUNT: " + Convert.ToString(this.Vshunt[4] * 1000) + " mOhm");
                            break;
                        case 1: // execute
                            clsTest classT5 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT5.mTestParams.Isource = 2;
                            classT5.mTestParams.VGainIndex = 4;
                            classT5.mTestParams.IGainIndex = 0;
                            classT5.mTestParams.Offset = (float)0.81;
                            if (CalibExecute(formCalib, classT5, "mOhm", false, 2))
                            {
                                mX1 = classT5.mfVfilt;
                                mX2 = classT5.mfIrms;
                            }
                            classT5.Dispose();
                            classT5 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 0.1 A × 2 mOhm = 0.0002 V. A reading of 738 gives about
                                // 0.000000271, inside 0.00000014 to 0.00000041.
                                mY1 = mX2 * (Convert.ToSingle(strData) / 1000);
                                VM[4] = mX1 != 0 ? mY1 / mX1 : VM[4];
                                if (CalibCheck(formCalib, VM[4], this.VMHI[4], this.VMLO[4]))
                                {
                                    VCAL[4] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                case 6:     // VGAIN5 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            // Formatted to at most three decimals, so the 0.000333 ohm shunt shows
                            // as 0.333 mOhm.
                            float ftemp = (float)(Vshunt[5] * 1000);
                            CalibSetup(formCalib, "Calibrating V gain5", "SHUNT: " + ftemp.ToString("0.###") + " mOhm");
                            break;
                        case 1: // execute
                            clsTest classT6 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT6.mTestParams.Isource = 2;
                            classT6.mTestParams.VGainIndex = 5;
                            classT6.mTestParams.IGainIndex = 0;
                            classT6.mTestParams.Offset = (float)0.81;
                            if (CalibExecute(formCalib, classT6, "mOhm", false, 2))
                            {
                                mX1 = classT6.mfVfilt;
                                mX2 = classT6.mfIrms;
                            }
                            classT6.Dispose();
                            classT6 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 0.1 A × 0.333 mOhm = 0.0000333 V. A reading of 740
                                // gives 0.000000045, inside 0.000000023 to 0.000000068.
                                mY1 = mX2 * (Convert.ToSingle(strData) / 1000);
                                VM[5] = mX1 != 0 ? mY1 / mX1 : VM[5];
                                if (CalibCheck(formCalib, VM[5], this.VMHI[5], this.VMLO[5]))
                                {
                                    VCAL[5] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // DC voltage gains 1 to 8 follow one pattern. The operator applies the named DC
                // source, a VoltageDC test runs at the chosen gain with SampleCount 400 and
                // SampleFreq 800, and the ratio converts the filtered reading into volts.
                case 7:     // DGAIN1 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain1", "METER: VDC\n" +
                                                                    "SOURCE: 24 VDC");
                            break;
                        case 1: // execute
                            clsTest classT7 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT7.mTestParams.Adc3mux = 2;
                            classT7.mTestParams.DCVGainIndex = 1;
                            classT7.mTestParams.Freq0 = (float)0;
                            classT7.mTestParams.Amplitude = (float)-0.1;
                            classT7.mTestParams.Offset = (float)0;
                            classT7.mTestParams.Isource = 0;
                            classT7.mTestParams.SampleCount = 400;
                            classT7.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT7, "VDC", false, 3))
                                mX1 = classT7.mfXfilt;
                            classT7.Dispose();
                            classT7 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // The VDC reading is used directly. Example: 24 V entered and mX1
                                // = 2730 give 24 / 2730 ≈ 0.00879, inside 0.0044 to 0.013.
                                mY1 = Convert.ToSingle(strData);
                                DCVM[1] = mX1 != 0 ? mY1 / mX1 : DCVM[1];
                                if (CalibCheck(formCalib, DCVM[1], this.DCVMHI[1], this.DCVMLO[1]))
                                {
                                    DCVCAL[1] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Same as gain1 at index 2, with a 12 VDC source.
                case 8:     // DGAIN2 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain2", "METER: VDC\n" +
                                                                    "SOURCE: 12 VDC");
                            break;
                        case 1: // execute
                            clsTest classT8 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT8.mTestParams.Adc3mux = 2;
                            classT8.mTestParams.DCVGainIndex = 2;
                            classT8.mTestParams.Freq0 = (float)0;
                            classT8.mTestParams.Amplitude = (float)-0.1;
                            classT8.mTestParams.Offset = (float)0;
                            classT8.mTestParams.Isource = 0;
                            classT8.mTestParams.SampleCount = 400;
                            classT8.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT8, "VDC", false, 3))
                                mX1 = classT8.mfXfilt;
                            classT8.Dispose();
                            classT8 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 12 V over a reading of 4013 gives about 0.00299, inside
                                // 0.0015 to 0.0045.
                                mY1 = Convert.ToSingle(strData);
                                DCVM[2] = mX1 != 0 ? mY1 / mX1 : DCVM[2];
                                if (CalibCheck(formCalib, DCVM[2], this.DCVMHI[2], this.DCVMLO[2]))
                                {
                                    DCVCAL[2] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Index 3 also asks for 12 VDC, but with its own window of 0.0011 to 0.0033.
                case 9:     // DGAIN3 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain3", "METER: VDC\n" +
                                                                    "SOURCE: 12 VDC");
                            break;
                        case 1: // execute
                            clsTest classT9 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT9.mTestParams.Adc3mux = 2;
                            classT9.mTestParams.DCVGainIndex = 3;
                            classT9.mTestParams.Freq0 = (float)0;
                            classT9.mTestParams.Amplitude = (float)-0.1;
                            classT9.mTestParams.Offset = (float)0;
                            classT9.mTestParams.Isource = 0;
                            classT9.mTestParams.SampleCount = 400;
                            classT9.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT9, "VDC", false, 3))
                                mX1 = classT9.mfXfilt;
                            classT9.Dispose();
                            classT9 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                // Example: 12 V over 5430 gives about 0.00221, the default for
                                // index 3.
                                DCVM[3] = mX1 != 0 ? mY1 / mX1 : DCVM[3];
                                if (CalibCheck(formCalib, DCVM[3], this.DCVMHI[3], this.DCVMLO[3]))
                                {
                                    DCVCAL[3] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Index 4 with a 2 VDC source.
                case 10:    // DGAIN4 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain4", "METER: VDC\n" +
                                                                    "SOURCE: 2 VDC");
                            break;
                        case 1: // execute
                            clsTest classT10 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT10.mTestParams.Adc3mux = 2;
                            classT10.mTestParams.DCVGainIndex = 4;
                            classT10.mTestParams.Freq0 = (float)0;
                            classT10.mTestParams.Amplitude = (float)-0.1;
                            classT10.mTestParams.Offset = (float)0;
                            classT10.mTestParams.Isource = 0;
                            classT10.mTestParams.SampleCount = 400;
                            classT10.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT10, "VDC", false, 3))
                                mX1 = classT10.mfXfilt;
                            classT10.Dispose();
                            classT10 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                // Example: 2 V over 1923 gives about 0.00104, inside 0.00052 to
                                // 0.0016.
                                DCVM[4] = mX1 != 0 ? mY1 / mX1 : DCVM[4];
                                if (CalibCheck(formCalib, DCVM[4], this.DCVMHI[4], this.DCVMLO[4]))
                                {
                                    DCVCAL[4] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Index 5 with a 1.4 VDC source.
                case 11:    // DGAIN5 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain5", "METER: VDC\n" +
                                                                    "SOURCE: 1.4 VDC");
                            break;
                        case 1: // execute
                            clsTest classT11 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT11.mTestParams.Adc3mux = 2;
                            classT11.mTestParams.DCVGainIndex = 5;
                            classT11.mTestParams.Freq0 = (float)0;
                            classT11.mTestParams.Amplitude = (float)-0.1;
                            classT11.mTestParams.Offset = (float)0;
                            classT11.mTestParams.Isource = 0;
                            classT11.mTestParams.SampleCount = 400;
                            classT11.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT11, "VDC", false, 3))
                                mX1 = classT11.mfXfilt;
                            classT11.Dispose();
                            classT11 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                // Example: 1.4 V over 5364 gives about 0.000261, inside 0.00013 to
                                // 0.00039.
                                DCVM[5] = mX1 != 0 ? mY1 / mX1 : DCVM[5];
                                if (CalibCheck(formCalib, DCVM[5], this.DCVMHI[5], this.DCVMLO[5]))
                                {
                                    DCVCAL[5] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // From gain6 on, the meter is read in mVDC, so the process phase divides the entry
                // by 1000 before taking the ratio.
                case 12:    // DGAIN6 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain6", "METER: mVDC\n" +
                                                                    "SOURCE: 240 mVDC");
                            break;
                        case 1: // execute
                            clsTest classT12 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT12.mTestParams.Adc3mux = 2;
                            classT12.mTestParams.DCVGainIndex = 6;
                            classT12.mTestParams.Freq0 = (float)0;
                            classT12.mTestParams.Amplitude = (float)-0.1;
                            classT12.mTestParams.Offset = (float)0;
                            classT12.mTestParams.Isource = 0;
                            classT12.mTestParams.SampleCount = 400;
                            classT12.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT12, "mVDC", false, 3))
                                mX1 = classT12.mfXfilt;
                            classT12.Dispose();
                            classT12 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 240 mV becomes 0.24 V; over a reading of 5505 that
                                // gives about 0.0000436, inside 0.000022 to 0.000065.
                                mY1 = Convert.ToSingle(strData) / 1000;
                                DCVM[6] = mX1 != 0 ? mY1 / mX1 : DCVM[6];
                                if (CalibCheck(formCalib, DCVM[6], this.DCVMHI[6], this.DCVMLO[6]))
                                {
                                    DCVCAL[6] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Index 7 with a 40 mVDC source, also entered in mV.
                case 13:    // DGAIN7 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain7", "METER: mVDC\n" +
                                                                    "SOURCE: 40 mVDC");
                            break;
                        case 1: // execute
                            clsTest classT13 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT13.mTestParams.Adc3mux = 2;
                            classT13.mTestParams.DCVGainIndex = 7;
                            classT13.mTestParams.Freq0 = (float)0;
                            classT13.mTestParams.Amplitude = (float)-0.1;
                            classT13.mTestParams.Offset = (float)0;
                            classT13.mTestParams.Isource = 0;
                            classT13.mTestParams.SampleCount = 400;
                            classT13.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT13, "mVDC", false, 3))
                                mX1 = classT13.mfXfilt;
                            classT13.Dispose();
                            classT13 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                // Example: 0.04 V over 5731 gives about 0.00000698, inside
                                // 0.0000035 to 0.00001.
                                DCVM[7] = mX1 != 0 ? mY1 / mX1 : DCVM[7];
                                if (CalibCheck(formCalib, DCVM[7], this.DCVMHI[7], this.DCVMLO[7]))
                                {
                                    DCVCAL[7] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Index 8 with a 7 mVDC source, the smallest DC range calibrated.
                case 14:    // DGAIN8 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating DCV gain8", "METER: mVDC\n" +
                                                                    "SOURCE: 7 mVDC");
                            break;
                        case 1: // execute
                            clsTest classT14 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT14.mTestParams.Adc3mux = 2;
                            classT14.mTestParams.DCVGainIndex = 8;
                            classT14.mTestParams.Freq0 = (float)0;
                            classT14.mTestParams.Amplitude = (float)-0.1;
                            classT14.mTestParams.Offset = (float)0;
                            classT14.mTestParams.Isource = 0;
                            classT14.mTestParams.SampleCount = 400;
                            classT14.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT14, "mVDC", false, 3))
                                mX1 = classT14.mfXfilt;
                            classT14.Dispose();
                            classT14 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                // Example: 0.007 V over 5645 gives about 0.00000124, inside
                                // 0.00000062 to 0.0000019.
                                DCVM[8] = mX1 != 0 ? mY1 / mX1 : DCVM[8];
                                if (CalibCheck(formCalib, DCVM[8], this.DCVMHI[8], this.DCVMLO[8]))
                                {
                                    DCVCAL[8] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // External-current steps come in pairs per gain index. The odd step uses the
                // ResistanceAC measurement for EIM, and the even step a VoltageDC capture of 800
                // samples for EIMU. Both run with bUseCT true and Isource 0, and the operator
                // applies the named current.
                case 15:    // EIGAIN0 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain0", "SOURCE: 75A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT15 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT15.mTestParams.EIGainIndex = 0;
                            classT15.mTestParams.Amplitude = (float)0;
                            classT15.mTestParams.Offset = (float)0;
                            classT15.mTestParams.Isource = 0;
                            if (CalibExecute(formCalib, classT15, "Amps(rms)", true, 4))
                                mX1 = classT15.mfXfilt;
                            classT15.Dispose();
                            classT15 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Amps RMS are used directly. Example: 75 A over a reading of 3061
                                // gives about 0.0245, inside 0.012 to 0.037.
                                mY1 = Convert.ToSingle(strData);
                                EIM[0] = mX1 != 0 ? mY1 / mX1 : EIM[0];
                                if (CalibCheck(formCalib, EIM[0], this.EIMHI[0], this.EIMLO[0]))
                                {
                                    EICAL[0] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                case 16:    // EIGAINu0 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain0 (unfiltered)", "SOURCE: 75A @ 50Hz");
                            break;
                        case 1: // execute
                            // Differs from the filtered step: VoltageDC measurement, Freq0 0, and
                            // SampleCount and SampleFreq both 800. The ratio goes into EIMU with
                            // its own limits.
                            clsTest classT16 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT16.mTestParams.EIGainIndex = 0;
                            classT16.mTestParams.Freq0 = (float)0;
                            classT16.mTestParams.Amplitude = (float)-0.1;
                            classT16.mTestParams.Offset = (float)0;
                            classT16.mTestParams.Isource = 0;
                            classT16.mTestParams.SampleCount = 800;
                            classT16.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT16, "Amps(rms)", true, 4))
                                mX1 = classT16.mfXfilt;
                            classT16.Dispose();
                            classT16 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 75 A over 2964 gives about 0.0253, inside 0.013 to
                                // 0.038.
                                mY1 = Convert.ToSingle(strData);
                                EIMU[0] = mX1 != 0 ? mY1 / mX1 : EIMU[0];
                                if (CalibCheck(formCalib, EIMU[0], this.EIMUHI[0], this.EIMULO[0]))
                                {
                                    EIUCAL[0] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Gain index 1 with 12 A applied.
                case 17:    // EIGAIN1 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain1", "SOURCE: 12A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT17 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT17.mTestParams.EIGainIndex = 1;
                            classT17.mTestParams.Amplitude = (float)0;
                            classT17.mTestParams.Offset = (float)0;
                            classT17.mTestParams.Isource = 0;
                            if (CalibExecute(formCalib, classT17, "Amps(rms)", true, 4))
                                mX1 = classT17.mfXfilt;
                            classT17.Dispose();
                            classT17 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                // Example: 12 A over 2871 gives about 0.00418, inside 0.0021 to
                                // 0.0063.
                                EIM[1] = mX1 != 0 ? mY1 / mX1 : EIM[1];
                                if (CalibCheck(formCalib, EIM[1], this.EIMHI[1], this.EIMLO[1]))
                                {
                                    EICAL[1] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Unfiltered counterpart for index 1, same 12 A source.
                case 18:    // EIGAINu1 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain1 (unfiltered)", "SOURCE: 12A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT18 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT18.mTestParams.EIGainIndex = 1;
                            classT18.mTestParams.Freq0 = (float)0;
                            classT18.mTestParams.Amplitude = (float)-0.1;
                            classT18.mTestParams.Offset = (float)0;
                            classT18.mTestParams.Isource = 0;
                            classT18.mTestParams.SampleCount = 800;
                            classT18.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT18, "Amps(rms)", true, 4))
                                mX1 = classT18.mfXfilt;
                            classT18.Dispose();
                            classT18 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                EIMU[1] = mX1 != 0 ? mY1 / mX1 : EIMU[1];
                                if (CalibCheck(formCalib, EIMU[1], this.EIMUHI[1], this.EIMULO[1]))
                                {
                                    EIUCAL[1] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Gain index 2 with 2 A applied.
                case 19:    // EIGAIN2 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain2", "SOURCE: 2A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT19 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT19.mTestParams.EIGainIndex = 2;
                            classT19.mTestParams.Amplitude = (float)0;
                            classT19.mTestParams.Offset = (float)0;
                            classT19.mTestParams.Isource = 0;
                            if (CalibExecute(formCalib, classT19, "Amps(rms)", true, 4))
                                mX1 = classT19.mfXfilt;
                            classT19.Dispose();
                            classT19 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                // Example: 2 A over 2778 gives about 0.00072, inside 0.00036 to
                                // 0.0011.
                                EIM[2] = mX1 != 0 ? mY1 / mX1 : EIM[2];
                                if (CalibCheck(formCalib, EIM[2], this.EIMHI[2], this.EIMLO[2]))
                                {
                                    EICAL[2] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                case 20:    // EIGAINu2 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain2 (unfiltered)", "SOURCE: 2A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT20 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT20.mTestParams.EIGainIndex = 2;
                            classT20.mTestParams.Freq0 = (float)0;
                            classT20.mTestParams.Amplitude = (float)-0.1;
                            classT20.mTestParams.Offset = (float)0;
                            classT20.mTestParams.Isource = 0;
                            classT20.mTestParams.SampleCount = 800;
                            classT20.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT20, "Amps(rms)", true, 4))
                                mX1 = classT20.mfXfilt;
                            classT20.Dispose();
                            classT20 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData);
                                EIMU[2] = mX1 != 0 ? mY1 / mX1 : EIMU[2];
                                if (CalibCheck(formCalib, EIMU[2], this.EIMUHI[2], this.EIMULO[2]))
                                {
                                    EIUCAL[2] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // From gain3 on, the operator enters mA, so the process phase divides by 1000.
                case 21:    // EIGAIN3 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain3", "SOURCE: 300mA @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT21 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT21.mTestParams.EIGainIndex = 3;
                            classT21.mTestParams.Amplitude = (float)0;
                            classT21.mTestParams.Offset = (float)0;
                            classT21.mTestParams.Isource = 0;
                            if (CalibExecute(formCalib, classT21, "mA(rms)", true, 4))
                                mX1 = classT21.mfXfilt;
                            classT21.Dispose();
                            classT21 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                // Example: 300 mA is 0.3 A; over 2290 that gives about 0.000131,
                                // inside 0.000066 to 0.0002.
                                EIM[3] = mX1 != 0 ? mY1 / mX1 : EIM[3];
                                if (CalibCheck(formCalib, EIM[3], this.EIMHI[3], this.EIMLO[3]))
                                {
                                    EICAL[3] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Unfiltered counterpart for index 3, entry also in mA.
                case 22:    // EIGAINu3 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain3 (unfiltered)", "SOURCE: 300mA @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT22 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT22.mTestParams.EIGainIndex = 3;
                            classT22.mTestParams.Freq0 = (float)0;
                            classT22.mTestParams.Amplitude = (float)-0.1;
                            classT22.mTestParams.Offset = (float)0;
                            classT22.mTestParams.Isource = 0;
                            classT22.mTestParams.SampleCount = 800;
                            classT22.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT22, "mA(rms)", true, 4))
                                mX1 = classT22.mfXfilt;
                            classT22.Dispose();
                            classT22 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                EIMU[3] = mX1 != 0 ? mY1 / mX1 : EIMU[3];
                                if (CalibCheck(formCalib, EIMU[3], this.EIMUHI[3], this.EIMULO[3]))
                                {
                                    EIUCAL[3] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Gain index 4 with 50 mA applied, the smallest external-current range.
                case 23:    // EIGAIN4 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain4", "SOURCE: 50mA @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT23 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.ResistanceAC);
                            classT23.mTestParams.EIGainIndex = 4;
                            classT23.mTestParams.Amplitude = (float)0;
                            classT23.mTestParams.Offset = (float)0;
                            classT23.mTestParams.Isource = 0;
                            if (CalibExecute(formCalib, classT23, "mA(rms)", true, 4))
                                mX1 = classT23.mfXfilt;
                            classT23.Dispose();
                            classT23 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                // Example: 0.05 A over 2049 gives about 0.0000244, inside 0.000012
                                // to 0.000037.
                                EIM[4] = mX1 != 0 ? mY1 / mX1 : EIM[4];
                                if (CalibCheck(formCalib, EIM[4], this.EIMHI[4], this.EIMLO[4]))
                                {
                                    EICAL[4] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // Unfiltered counterpart for index 4; it is the last external-current step before
                // V gain1.
                case 24:    // EIGAINu4 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating EI gain4 (unfiltered)", "SOURCE: 50mA @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT24 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT24.mTestParams.EIGainIndex = 4;
                            classT24.mTestParams.Freq0 = (float)0;
                            classT24.mTestParams.Amplitude = (float)-0.1;
                            classT24.mTestParams.Offset = (float)0;
                            classT24.mTestParams.Isource = 0;
                            classT24.mTestParams.SampleCount = 800;
                            classT24.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT24, "mA(rms)", true, 4))
                                mX1 = classT24.mfXfilt;
                            classT24.Dispose();
                            classT24 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                mY1 = Convert.ToSingle(strData) / 1000;
                                EIMU[4] = mX1 != 0 ? mY1 / mX1 : EIMU[4];
                                if (CalibCheck(formCalib, EIMU[4], this.EIMUHI[4], this.EIMULO[4]))
                                {
                                    EIUCAL[4] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // V gain1 uses an external 3.00 A current with the internal source off, so the
                // current in V = I × R is a fixed 3 rather than a measured RMS value.
                case 25:     // VGAIN1 ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating V gain1", "SHUNT: " + Convert.ToString(this.Vshunt[1] * 1000) + " mOhm\n" +
                                                                "CURRENT: 3.00A @ 50Hz");
                            break;
                        case 1: // execute
                            clsTest classT25 = new clsTest(Dalleno.CE.BITE3.clsTest.enumTestMeasurement.VoltageDC);
                            classT25.mTestParams.Isource = 0;
                            classT25.mTestParams.VGainIndex = 1;
                            classT25.mTestParams.Offset = (float)0;
                            classT25.mTestParams.Amplitude = (float)-0.1;
                            classT25.mTestParams.Freq0 = (float)0;
                            classT25.mTestParams.SampleCount = 800;
                            classT25.mTestParams.SampleFreq = 800;
                            if (CalibExecute(formCalib, classT25, "mOhm", false, 2))
                            {
                                mX1 = classT25.mfVfilt;
                                // Must match the 3.00 A named in the instructions; changing one
                                // means changing the other.
                                mX2 = 3;
                            }
                            classT25.Dispose();
                            classT25 = null;
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: 3 A × 100 mOhm = 0.3 V. A reading of 5093 gives about
                                // 0.0000589, inside 0.000029 to 0.000088.
                                mY1 = mX2 * (Convert.ToSingle(strData) / 1000);
                                VM[1] = mX1 != 0 ? mY1 / mX1 : VM[1];
                                if (CalibCheck(formCalib, VM[1], this.VMHI[1], this.VMLO[1]))
                                {
                                    VCAL[1] = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // The battery step does not go through CalibExecute. It repeats the LED handling
                // and data-entry setup inline and moves itself to the error state when the voltage
                // update fails.
                case 26:    // BATTV ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            CalibSetup(formCalib, "Calibrating Battery Voltage", "METER: VDC");
                            break;
                        case 1: // execute
                            formCalib.labelActionText.Text = "Performing calibration...";
                            formCalib.labelNextText.Text = "";
                            clsTest.SetLEDstate(LED.Yellow);
                            if (utility.gobjSystem.Toshiba.UpdateVoltsTemp())
                            {
                                float fPos, fNeg;
                                utility.gobjSystem.Toshiba.ReadVoltsTemp(out fPos, out fNeg);
                                // Ratio of the raw positive reading to the current factor. The
                                // process phase divides the meter reading by it, so the new factor
                                // = meter × old factor / raw.
                                mX1 = fPos / BATTV;
                                formCalib.labelActionText.Text = "Enter results";
                                formCalib.labelData.Text = "Data:";
                                formCalib.textData.Text = "";
                                formCalib.textData.Show();
                                formCalib.textData.Focus();
                                formCalib.labelUnitsText.Text = "VDC";
                                formCalib.labelNextText.Text = "Press RED button to continue >>>";
                                clsTest.SetLEDstate(LED.Green);
                                miSubState++;
                            }
                            else
                            {
                                clsTest.SetLEDstate(LED.Red);
                                // With iStartState 26, the value -1 triggers the call at the end
                                // of the method, which shows the error screen.
                                miState = -1;
                            }
                            break;
                        case 2: // process
                            string strData = "";
                            if (CalibProcess(formCalib, out strData))
                            {
                                // Example: old factor 3.30, raw 3.50, meter 3.40. Then mX1 = 3.50
                                // / 3.30 ≈ 1.0606, and the new factor is 3.40 / 1.0606 ≈ 3.206,
                                // inside 3.0 to 3.6.
                                mY1 = Convert.ToSingle(strData);
                                BATTV = mY1 / mX1;
                                BATTV = (mX1 != 0 ? mY1 / mX1 : BATTV);
                                if (CalibCheck(formCalib, BATTV, this.BATTVHI, this.BATTVLO))
                                {
                                    BATTVCAL = true;
                                    SaveCalibration(true);
                                }
                            }
                            break;
                    }
                    break;
                // The serial-number step has two phases: show the entry box prefilled with the
                // stored serial in alpha mode, then accept any non-empty text.
                case 27:    // SERIAL # ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            formCalib.labelCounterText.Text = miState.ToString();
                            formCalib.labelStatusText.Text = "Serial Number";
                            formCalib.labelActionText.Text = "Please enter the serial number.";
                            formCalib.labelData.Text = "S/N:";
                            formCalib.labelUnitsText.Text = "";
                            formCalib.labelNextText.Text = "Press RED button to continue";
                            formCalib.mobjANKeypad.AlphaMode = true;
                            formCalib.textData.Text = utility.gobjInfo.SerialNumber;
                            formCalib.textData.Show();
                            formCalib.textData.Focus();
                            miSubState++;
                            break;
                        case 1: // check & process
                            // Empty text leaves the phase unchanged and shows no message; the next
                            // press checks again.
                            if (formCalib.textData.Text.Length > 0)
                            {
                                this.SerialNumber = formCalib.textData.Text;
                                this.SaveCalibration(true);
                                miSubState = 0;
                                // Moving up by exactly one makes the end of the method show the
                                // DONE screen in the same call.
                                miState++;
                            }
                            break;
                    }
                    break;
                // Saving the main file is the only path that returns true, so the caller can use
                // that result to close the form.
                case miMaxState:    // DONE ---
                    switch (miSubState)
                    {
                        case 0: // instructions
                            formCalib.labelCounterText.Text = miState.ToString();
                            formCalib.labelStatusText.Text = "Done";
                            formCalib.labelActionText.Text = "Press the RED button to save the calibration data or exit to cancel.";
                            formCalib.labelData.Text = "";
                            formCalib.textData.Hide();
                            formCalib.labelUnitsText.Text = "";
                            formCalib.labelNextText.Text = "Press RED button to save data";
                            miSubState++;
                            break;
                        case 1: // save & exit
                            // The temporary file is deleted only after the main file is written. A
                            // failed save therefore keeps the run's progress and sends the wizard
                            // to the error screen.
                            if (this.SaveCalibration(false))
                            {
                                this.DeleteCalibration(true);
                                // The serial number goes into the instrument info, which is backed
                                // up and then saved.
                                utility.gobjInfo.SerialNumber = this.SerialNumber;
                                utility.gobjInfo.Backup();
                                utility.gobjInfo.Save();
                                return true;
                            }
                            else
                                miState = -1;
                            break;
                    }
                    break;
                // Reached with miState -1 after a failed test, voltage update or final save.
                // miState stays -1, so every later press shows this screen again.
                default:
                    formCalib.labelCounterText.Text = "#";
                    formCalib.labelStatusText.Text = "INTERNAL ERROR";
                    formCalib.labelActionText.Text = "### CALIBRATION FAILED - PLEASE EXIT ###";
                    formCalib.labelData.Text = "";
                    formCalib.textData.Hide();
                    formCalib.labelUnitsText.Text = "";
                    formCalib.labelNextText.Text = "";
                    break;
            }
            // a finished step goes straight on to the next one, a failed step shows the error screen
            if (iStartState > 0 && (miState == iStartState + 1 || miState < 0))
                return PerformCalibration(formCalib);
            // Every other call returns false, including a call whose recursive call handled the
            // next screen.
            return false;
        }

        /// <summary>
        /// Returns fInput unchanged; fTemp is not used.
        /// </summary>
        public float CompensateTemp(float fInput, float fTemp)
        {
            return fInput;
        }

        /// <summary>
        /// True only when every flag the wizard sets is true: both DAC flags, current index 0, AC
        /// voltage 1 to 5, DC voltage 1 to 8, both external-current sets 0 to 4, and the battery
        /// factor. Indices without a step are not checked.
        /// </summary>
        public Boolean IsCalibrated()
        {
            Boolean bCalibrated = true;
            bCalibrated = ((DACPUSHCAL == true) && (DACPULLCAL == true));
            bCalibrated = (bCalibrated == true) && (ICAL[0] == true);
            bCalibrated = (bCalibrated == true) && (VCAL[1] == true) && (VCAL[2] == true) && (VCAL[3] == true)
                              && (VCAL[4] == true) && (VCAL[5] == true);
            bCalibrated = (bCalibrated == true) && (DCVCAL[1] == true) && (DCVCAL[2] == true) && (DCVCAL[3] == true)
                              && (DCVCAL[4] == true) && (DCVCAL[5] == true) && (DCVCAL[6] == true) && (DCVCAL[7] == true)
                              && (DCVCAL[8] == true);
            bCalibrated = (bCalibrated == true) && (EICAL[0] == true) && (EICAL[1] == true) && (EICAL[2] == true)
                              && (EICAL[3] == true) && (EICAL[4] == true);
            bCalibrated = (bCalibrated == true) && (EIUCAL[0] == true) && (EIUCAL[1] == true) && (EIUCAL[2] == true)
                              && (EIUCAL[3] == true) && (EIUCAL[4] == true);
            bCalibrated = (bCalibrated == true) && (BATTVCAL == true);
            return bCalibrated;
        }

        /// <summary>
        /// Converts all calibration fields to and from one XML document with a BITE3.CALIBRATION
        /// root. Each per-gain set is a group holding Cal, Ratio and Offset entries for indices 0
        /// to 9. The names the setter reads must match the ones written here.
        /// </summary>
        private string XML
        {
            // On any exception the getter logs it and returns an empty string, which
            // SaveCalibration then writes as the file content.
            get
            {
                try
                {
                    string strXML, strNode = "";
                    strXML = "";
                    strXML += clsXMLUtil.xmlBuildElement("CalSchema", this.CalSchema.ToString());
                    // Stamps today's date, not the CalibDate field, so every save, temporary ones
                    // included, records the current day.
                    strXML += clsXMLUtil.xmlBuildElement("CalibDate", utility.ToBITE3DateTime(DateTime.Today));
                    strXML += clsXMLUtil.xmlBuildElement("SerialNumber", this.SerialNumber);
                    strNode = "";
                    strNode += clsXMLUtil.xmlBuildElement("PushCal", this.DACPUSHCAL.ToString());
                    strNode += clsXMLUtil.xmlBuildElement("Push", this.DACPUSH.ToString());
                    strNode += clsXMLUtil.xmlBuildElement("PullCal", this.DACPULLCAL.ToString());
                    strNode += clsXMLUtil.xmlBuildElement("Pull", this.DACPULL.ToString());
                    strXML += clsXMLUtil.xmlBuildElement("DAC", strNode);
                    strNode = "";
                    // The loop runs over IM.Length but also indexes ICAL and IB, so all three
                    // arrays must keep the same length. The same holds for each loop below and in
                    // the setter.
                    for (int i = 0; i < this.IM.Length; i++)
                    {
                        strNode += clsXMLUtil.xmlBuildElement("Cal" + i.ToString(), this.ICAL[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Ratio" + i.ToString(), this.IM[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Offset" + i.ToString(), this.IB[i].ToString());
                    }
                    strXML += clsXMLUtil.xmlBuildElement("Current", strNode);
                    strNode = "";
                    for (int i = 0; i < this.VM.Length; i++)
                    {
                        strNode += clsXMLUtil.xmlBuildElement("Cal" + i.ToString(), this.VCAL[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Ratio" + i.ToString(), this.VM[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Offset" + i.ToString(), this.VB[i].ToString());
                    }
                    strXML += clsXMLUtil.xmlBuildElement("Voltage", strNode);
                    strNode = "";
                    for (int i = 0; i < this.DCVM.Length; i++)
                    {
                        strNode += clsXMLUtil.xmlBuildElement("Cal" + i.ToString(), this.DCVCAL[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Ratio" + i.ToString(), this.DCVM[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Offset" + i.ToString(), this.DCVB[i].ToString());
                    }
                    strXML += clsXMLUtil.xmlBuildElement("DCVoltage", strNode);
                    strNode = "";
                    for (int i = 0; i < this.EIM.Length; i++)
                    {
                        strNode += clsXMLUtil.xmlBuildElement("Cal" + i.ToString(), this.EICAL[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Ratio" + i.ToString(), this.EIM[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Offset" + i.ToString(), this.EIB[i].ToString());
                    }
                    strXML += clsXMLUtil.xmlBuildElement("ExternalCurrent", strNode);
                    strNode = "";
                    for (int i = 0; i < this.EIMU.Length; i++)
                    {
                        strNode += clsXMLUtil.xmlBuildElement("Cal" + i.ToString(), this.EIUCAL[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Ratio" + i.ToString(), this.EIMU[i].ToString());
                        strNode += clsXMLUtil.xmlBuildElement("Offset" + i.ToString(), this.EIBU[i].ToString());
                    }
                    strXML += clsXMLUtil.xmlBuildElement("ExternalCurrentU", strNode);
                    strNode = "";
                    strNode += clsXMLUtil.xmlBuildElement("Cal", this.BATTVCAL.ToString());
                    strNode += clsXMLUtil.xmlBuildElement("Factor", this.BATTV.ToString());
                    strXML += clsXMLUtil.xmlBuildElement("BattVoltage", strNode);
                    // The root wraps everything; the setter finds it by this tag name.
                    return clsXMLUtil.xmlBuildElement("BITE3.CALIBRATION", strXML);
                }
                catch (Exception objException)
                {
                    utility.LogError("Saving Calibration: ", objException.Message);
                    return "";
                }
            }
            // The setter reads fields in the order they were written. It catches and logs any
            // error, so an exception part way leaves earlier fields from the file and later ones
            // as they were.
            set
            {
                try
                {
                    XmlDocument objxmlDocument = new XmlDocument();
                    // A null resolver stops the parser from fetching any external DTD or entity
                    // the text refers to.
                    objxmlDocument.XmlResolver = null;
                    objxmlDocument.LoadXml(value);
                    // Only the first element with this name is used.
                    XmlNode objParentNode = objxmlDocument.GetElementsByTagName("BITE3.CALIBRATION").Item(0);
                    this.CalSchema = Convert.ToInt32(clsXMLUtil.xmlReadElement(objParentNode, "CalSchema"));
                    this.CalibDate = utility.FromBITE3DateTime(clsXMLUtil.xmlReadElement(objParentNode, "CalibDate"));
                    this.SerialNumber = clsXMLUtil.xmlReadElement(objParentNode, "SerialNumber");
                    this.DACPUSHCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "DAC", "PushCal"));
                    this.DACPUSH = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "DAC", "Push"));
                    this.DACPULLCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "DAC", "PullCal"));
                    this.DACPULL = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "DAC", "Pull"));
                    for (int i = 0; i < this.IM.Length; i++)
                    {
                        // Flags are parsed from the True or False text that bool.ToString produced
                        // in the getter.
                        ICAL[i] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "Current", "Cal" + i.ToString()));
                        IM[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "Current", "Ratio" + i.ToString()));
                        IB[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "Current", "Offset" + i.ToString()));
                    }
                    for (int i = 0; i < this.VM.Length; i++)
                    {
                        VCAL[i] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "Voltage", "Cal" + i.ToString()));
                        VM[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "Voltage", "Ratio" + i.ToString()));
                        VB[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "Voltage", "Offset" + i.ToString()));
                    }
                    for (int i = 0; i < this.DCVM.Length; i++)
                    {
                        DCVCAL[i] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "DCVoltage", "Cal" + i.ToString()));
                        DCVM[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "DCVoltage", "Ratio" + i.ToString()));
                        DCVB[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "DCVoltage", "Offset" + i.ToString()));
                    }
                    for (int i = 0; i < this.EIM.Length; i++)
                    {
                        EICAL[i] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrent", "Cal" + i.ToString()));
                        EIM[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrent", "Ratio" + i.ToString()));
                        EIB[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrent", "Offset" + i.ToString()));
                    }
                    for (int i = 0; i < this.EIMU.Length; i++)
                    {
                        EIUCAL[i] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrentU", "Cal" + i.ToString()));
                        EIMU[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrentU", "Ratio" + i.ToString()));
                        EIBU[i] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "ExternalCurrentU", "Offset" + i.ToString()));
                    }
                    // The battery factor and its flag are read last, so an error in any earlier
                    // group leaves them unchanged.
                    BATTVCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objParentNode, "BattVoltage", "Cal"));
                    BATTV = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objParentNode, "BattVoltage", "Factor"));
                }
                catch (Exception objException)
                {
                    utility.LogError("Loading Calibration: ", objException.Message);
                }
            }
        }

        /// <summary>
        /// Sets every ratio to 1 and every offset to 0, then overrides the calibrated indices with
        /// typical ratios that lie inside the constructor's windows. Accepted flags are not changed
        /// here.
        /// </summary>
        private void SetDefaultCalibration()
        {
            this.CalSchema = mCALSCHEMA;
            this.CalibDate = DateTime.Parse(mNOCALDATE);
            this.SerialNumber = "---";
            for (int i = 0; i < 10; i++)
            {
                IM[i] = 1;
                IB[i] = 0;
                VM[i] = 1;
                VB[i] = 0;
                DCVM[i] = 1;
                DCVB[i] = 0;
                EIM[i] = 1;
                EIB[i] = 0;
                EIMU[i] = 1;
                EIBU[i] = 0;
            }
            // Both DAC values start at mDACSTART, the same value the DAC step resets to before its
            // test.
            DACPUSH = mDACSTART;
            DACPULL = mDACSTART;
            IM[0] = 0.000101F;
            VM[1] = 0.0000589F;
            VM[2] = 0.00000982F;
            VM[3] = 0.00000162F;
            VM[4] = 0.000000271F;
            VM[5] = 0.000000045F;
            DCVM[1] = 0.00879F;
            DCVM[2] = 0.00299F;
            DCVM[3] = 0.00221F;
            DCVM[4] = 0.00104F;
            DCVM[5] = 0.000261F;
            DCVM[6] = 0.0000436F;
            DCVM[7] = 0.00000698F;
            DCVM[8] = 0.00000124F;
            EIM[0] = 0.0245F;
            EIM[1] = 0.00418F;
            EIM[2] = 0.00072F;
            EIM[3] = 0.000131F;
            EIM[4] = 0.0000244F;
            EIMU[0] = 0.0253F;
            EIMU[1] = 0.00431F;
            EIMU[2] = 0.000739F;
            EIMU[3] = 0.000134F;
            EIMU[4] = 0.0000247F;
            BATTV = 3.30F;
        }

        /// <summary>
        /// Shows a step's title and instructions, hides the data entry box and moves to the test
        /// phase. It is called only from phase 0 of the measuring steps, so the next press runs the
        /// test.
        /// </summary>
        private void CalibSetup(frmCalibrate formCal, string strStatusText, string strActionText)
        {
            formCal.labelCounterText.Text = this.miState.ToString();
            formCal.labelStatusText.Text = strStatusText;
            formCal.labelActionText.Text = strActionText;
            formCal.labelData.Text = "";
            formCal.textData.Hide();
            formCal.labelUnitsText.Text = "";
            formCal.labelNextText.Text = "Press RED button to start >>>";
            miSubState++;
        }

        /// <summary>
        /// Runs the configured test and, if it succeeds, runs the gain update for the step's iType
        /// before opening data entry: 0 skips it, 1 current, 2 AC voltage, 3 DC voltage, 4 external
        /// current. Any failure sets the LED red and miState to -1. Success sets the LED green and
        /// moves to the process phase.
        /// </summary>
        private Boolean CalibExecute(frmCalibrate formCal, clsTest classT, string strUnits, Boolean bUseCT, int iType)
        {
            formCal.labelActionText.Text = "Performing calibration...";
            formCal.labelNextText.Text = "";
            clsTest.SetLEDstate(LED.Yellow);
            float fF, fF1, fPushMax;
            // bUseCT is passed through to the test; the three out values are not used here.
            if (classT.DoTest(bUseCT, out fF, out fF1, out fPushMax))
            {
                // iRetVal starts at 99, so an iType outside 0 to 4 counts as a failure. For type 0
                // it is set to 0 and iChange stays 0, so the DAC test passes whenever DoTest does.
                int iRetVal = 99, iError = 0, iChange = 0;
                Boolean bSave = false;
                switch (iType)
                {
                    case 0:     // DAC
                        iRetVal = 0;
                        break;
                    case 1:     // I GAINS
                        iRetVal = classT.UpdateGainI(bSave, out iChange);
                        break;
                    case 2:     // V GAINS
                        iRetVal = classT.UpdateGainV(bSave, out iChange);
                        break;
                    case 3:     // DC VOLTAGE
                        iRetVal = classT.UpdateGainDC(bSave, out iChange);
                        break;
                    case 4:     // EXT CT
                        iRetVal = classT.UpdateGainCT(bSave, out iChange);
                        break;
                }
                // A nonzero return code or a nonzero iChange fails the step. The log line records
                // iType and both numbers.
                if (iRetVal != 0 || iChange != 0)
                {
                    clsTest.SetLEDstate(LED.Red);
                    utility.LogEvent("Calibration Error: iType=" + iType.ToString() + ", iError=" + iRetVal.ToString() + ", iChange=" + iChange.ToString());
                    // The value -1 makes PerformCalibration's final check show the error screen in
                    // the same call.
                    miState = -1;
                    return false;
                }
                else
                {
                    formCal.labelActionText.Text = "Enter results";
                    formCal.labelData.Text = "Data:";
                    formCal.textData.Text = "";
                    formCal.textData.Show();
                    formCal.textData.Focus();
                    formCal.labelUnitsText.Text = strUnits;
                    formCal.labelNextText.Text = "Press RED button to continue >>>";
                    clsTest.SetLEDstate(LED.Green);
                    this.miSubState++;
                    return true;
                }
            }
            else
            {
                clsTest.SetLEDstate(LED.Red);
                this.miState = -1;
                return false;
            }
        }

        /// <summary>
        /// Returns the raw text in strResult even when it is rejected. Blank or whitespace-only
        /// text fails before utility.IsValidNumber is called. On rejection the phase is unchanged,
        /// so the next press reads the box again.
        /// </summary>
        private Boolean CalibProcess(frmCalibrate formCal, out string strResult)
        {
            strResult = formCal.textData.Text;
            if (!(strResult.Trim() == "") && utility.IsValidNumber(strResult))
                return true;
            else
            {
                formCal.labelActionText.Text = "### PLEASE RE-ENTER THE DATA ###";
                return false;
            }
        }

        /// <summary>
        /// Accepts fValue when fLo &lt;= fValue &lt;= fHi, both ends included, and always resets
        /// the phase to instructions. In range, the step advances; out of range, the same step
        /// restarts and the rejected factor stays in memory without its flag. NaN or infinity fail
        /// the comparison.
        /// </summary>
        private Boolean CalibCheck(frmCalibrate formCal, float fValue, float fHi, float fLo)
        {
            miSubState = 0;
            if (fValue >= fLo && fValue <= fHi)
            {
                miState++;
                return true;
            }
            else
            {
                formCal.labelActionText.Text = "### OUT OF RANGE ###";
                return false;
            }
        }

    }

}
