/*
 * Wraps an internal controller that is reached through the parent clsSystem's SendCMD: commands go
 * out from the methods here, and replies come back into ProcessResponse, which stores the raw text
 * and error code and, for the RS, BP and VT commands, updates the firmware version and values
 * shared in utility.gobjInfo. InitializeInternalComms resets the controller and compares the
 * reported firmware with a minimum. UpdateFirmware uses marker files in the firmware folder, plus
 * the same comparison, to decide whether to flash a file named in firmware.ini, then runs
 * initialization again. The battery checks read the values that ProcessResponse stored and can
 * power the system off. MessageListener publishes its window handle and a message ID in the
 * registry, sets up a power-down interrupt and raises events when those messages arrive, while
 * clsNumericCtrl turns a TextBox into a spinner driven by the up and down keys, clamped to a
 * range.
 */
#region NameSpaces
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Dalleno.CE.BITE3;
using Microsoft.WindowsCE.Forms;
using Dalleno;


#endregion

namespace Dalleno.CE.BITE3
{
    #region Internal Controller Class
    /// <summary>
    /// Holds the state of one internal controller; its public fields are written by ProcessResponse
    /// and InitializeInternalComms and read by the methods below after each SendCMD.
    /// </summary>
    public class clsInternalController
    {
        /// <summary>
        /// Battery voltage thresholds in volts, compared with calibrated readings: two readings in
        /// a row at or below kMINBATTV count as low, and two in a row at or below kOFFBATTV power
        /// the system off.
        /// </summary>
        private const float kMINBATTV = 4.7f;
        private const float kOFFBATTV = 4.55f;
        /// <summary>
        /// Multiplier applied to the raw internal temperature in a VT reply; at 1 the reading
        /// passes through unchanged.
        /// </summary>
        private const float kINTTEMPCORRFAC = 1f;
        /// <summary>
        /// Version text from the last RS reply, text beginning Error: after a failed one, or N/A
        /// after a failed initialize.
        /// </summary>
        public string FWVersion;
        public string FPGAVersion;
        public bool InTestMode;
        public bool IsOK;
        public bool IsRAMOK;
        /// <summary>
        /// Raw data text of the last reply handled by ProcessResponse, or an empty string when the
        /// reply had no data; TestParameters returns it after an RP command.
        /// </summary>
        public string ReponseText;
        //Response error code reported
        public int ReponseErrorCode;
        /// <summary>
        /// Calibrated battery voltage from the VT reply before the latest one; it starts at 100 so
        /// that a single low first reading cannot trip the checks in CheckBatteryVoltage.
        /// </summary>
        private float mfPrevBattV;
        private clsSystem mobjParent;
        //Constructor to Initialize the InternalController object
        public clsInternalController(clsSystem pobjParent)
        {
            mobjParent = pobjParent;
            FWVersion = "";
            FPGAVersion = "";
            InTestMode = false;
            IsOK = false;
            IsRAMOK = false;
            ReponseText = "";
            ReponseErrorCode = 0;
            mfPrevBattV = 100;
        }

        #region Firmwate and Hardware
        /// <summary>
        /// Resets the controller and decides whether its firmware is usable; pblnFatal chooses
        /// whether a missing or outdated controller puts the whole system into FatalError or only
        /// clears IsOK.
        /// </summary>
        public bool InitializeInternalComms(bool pblnFatal)
        {
            // returns TRUE if the internal controller software is compatiable
            try
            {
                // IsOK is cleared first so that every early return and the exception path leave
                // the controller reported as not ready.
                IsOK = false;
                if (mobjParent == null)
                    return false;
                else if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\donotinit"))
                    return false;
                else
                {
                    // FWVersion is cleared so that the check below sees only a version set by
                    // ProcessResponse's RS branch while these resets are handled; a failed reply
                    // leaves text beginning Error, which is not empty and so goes on to the
                    // version check.
                    FWVersion = "";
                    mobjParent.SendCMD("RS", "", 1, 0, true);
                    mobjParent.SendCMD("RS", "", 5, 0, true);
                    // With no reply, or after the N/A marker set below on an earlier call, the
                    // controller is treated as missing. IsOK is still set true when the call is not
                    // fatal, so a missing controller does not count as incompatible firmware.
                    if (FWVersion == "" || FWVersion == "N/A")
                    {
                        if (pblnFatal)
                            utility.gobjInfo.SystemState = enuSystemState.FatalError;
                        utility.gobjInfo.AddStatusMessage(99, "Internal controller failed.");
                        FWVersion = "N/A";
                        IsOK = !pblnFatal;
                    }
                    else
                    {
                        // Firmware version check
                        Version objFWVersion = new Version("0.0.0.0");
                        Version objMinVersion = new Version("0.0.0.0");
                        try
                        {
                            objMinVersion = new Version(utility.gobjInfo.FWVersionMinimum);
                            objFWVersion = new Version(FWVersion);
                        }
                        catch
                        {
                        }

                        if (objFWVersion.CompareTo(objMinVersion) < 0)
                        {
                            if (pblnFatal)
                            {
                                utility.gobjInfo.SystemState = enuSystemState.FatalError;
                                utility.gobjInfo.AddStatusMessage(99, "Internal controller out-dated.");
                            }
                            IsOK = false;
                        }
                        else
                            IsOK = true;
                        // Battery status is polled only when some firmware reply came back,
                        // including one that is out of date.
                        CheckBatteryStatus();
                    }
                    return IsOK;
                }
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.InitializeInternalComms", eX.Message);
                return false;
            }
        }

        public void Diagnostics()
        {
            try
            {
                if (!IsOK)
                    return;
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.Diagnostics", eX.Message);
            }
        }

        /// <summary>
        /// The forced flags start an update whatever versions are reported; marker files in the
        /// firmware folder can also start one, block every update, or block only the unforced ones.
        /// </summary>
        public void UpdateFirmware(bool pblnForcedToshiba, bool pblnForcedXilinx)
        {
            bool blnRefreshInfo = false;
            try
            {
                bool blnUpdateToshiba = false;
                bool blnUpdateXilinx = false;
                // A donotinit marker stops updating just as it stops InitializeInternalComms.
                if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\donotinit"))
                    return;

                // Prevents the device being bricked
                if (pblnForcedToshiba || System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
                    blnUpdateToshiba = true;
                if (pblnForcedXilinx || System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatexilinx"))
                    blnUpdateXilinx = true;
                // donotupdate blocks only automatic updates: a forced flag or an update marker
                // still goes ahead, and when the method returns here the version comparison below
                // is never reached.
                if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\donotupdate") && !blnUpdateToshiba && !blnUpdateXilinx)
                    return;

                // Check the existing firmware version
                if (FWVersion == "N/A" || FWVersion == "")
                {
                }
                else
                {
                    // Firmware version check
                    Version objFWVersion = new Version("0.0.0.0");
                    Version objMinVersion = new Version("0.0.0.0");
                    try
                    {
                        objMinVersion = new Version(utility.gobjInfo.FWVersionMinimum);
                        objFWVersion = new Version(FWVersion);
                    }
                    catch
                    {
                    }

                    // Same parse and comparison as in InitializeInternalComms, so a version string
                    // that fails to parse also starts a Toshiba update here.
                    if (objFWVersion.CompareTo(objMinVersion) < 0)
                        blnUpdateToshiba = true;    // Toshiba firmware out of date
                }
                // An empty or N/A FPGA version also sets blnRefreshInfo, so the finally block
                // reinitializes in fatal mode even though the Xilinx branch below performs no
                // work.
                if (FPGAVersion == "N/A" || FPGAVersion == "")
                {   // No FPGA firmware found
                    blnRefreshInfo = true;
                    blnUpdateXilinx = true;
                }


                // Return if there is no updating to be done
                if (!blnUpdateXilinx && !blnUpdateToshiba)
                    return;

                // Read the firmware.ini file
                string strToshibaVer = "";
                string strToshibaFirmware = "";
                string strXilinxVer = "";
                string strXilinxFirmware = "";
                // firmware.ini is read line by line; any line containing a key such as
                // FirmwareFile= sets that value to the text after the first equals sign, and a
                // later matching line overrides an earlier one. For example, FirmwareFile=bite.bin
                // gives strToshibaFirmware the value bite.bin.
                System.IO.FileInfo fiFile = new System.IO.FileInfo(utility.gobjInfo.Location + "\\firmware\\firmware.ini");
                if (fiFile.Exists)
                {
                    System.IO.StreamReader objReader = fiFile.OpenText();
                    string strLine = null;
                    while ((strLine = objReader.ReadLine()) != null)
                    {
                        try
                        {
                            if (strLine.IndexOf("FirmwareVersion=", 0) >= 0)
                                strToshibaVer = strLine.Substring(strLine.IndexOf("=", 0) + 1);
                            if (strLine.IndexOf("FirmwareFile=", 0) >= 0)
                                strToshibaFirmware = strLine.Substring(strLine.IndexOf("=", 0) + 1);
                            if (strLine.IndexOf("FPGAVersion=", 0) >= 0)
                                strXilinxVer = strLine.Substring(strLine.IndexOf("=", 0) + 1);
                            if (strLine.IndexOf("FPGAFile=", 0) >= 0)
                                strXilinxFirmware = strLine.Substring(strLine.IndexOf("=", 0) + 1);
                        }
                        catch
                        {
                        }
                    }
                    objReader.Close();
                }
                else
                {
                    // Without firmware.ini the method returns before any flashing, though a
                    // blnRefreshInfo already set still runs the fatal reinitialize in finally.
                    utility.LogEvent("Update required but no files.");
                    utility.gobjInfo.AddStatusMessage(80, "Update required but no files.");
                    return;
                }
                if (blnUpdateToshiba)
                {
                    if (mobjParent == null)
                        utility.LogEvent("Toshiba update required but parent object.");
                    else if (strToshibaFirmware != "" && System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\" + strToshibaFirmware))
                    {   // Do Toshiba Update
                        // blnRefreshInfo is set before the attempt so that the finally block
                        // reinitializes in fatal mode whether the flash succeeds or fails.
                        blnRefreshInfo = true;
                        if (utility.gfrmSplash != null)
                            utility.gfrmSplash.ShowInfo("Updating internal controller...");
                        else
                            utility.UpdateStatus("Updating internal controller...", true);
                        if (pblnForcedToshiba)
                            utility.LogEvent("Updating Toshiba: forced");
                        else if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
                            utility.LogEvent("Updating Toshiba: update file present");
                        else if (FWVersion == "N/A" || FWVersion == "")
                            utility.LogEvent("Updating Toshiba: no firmware");
                        else
                            utility.LogEvent("Updating Toshiba: existing version=" + FWVersion + ", minimum version=" + utility.gobjInfo.FWVersionMinimum);
                        // The updatetoshiba marker is deleted only after a successful flash, so a
                        // failed flash is tried again on the next call.
                        if (!mobjParent.UpdateToshiba(utility.gobjInfo.Location + "\\firmware\\" + strToshibaFirmware, false))
                            utility.LogEvent("Updating Toshiba: failed");
                        else
                        {
                            utility.LogEvent("Updating Toshiba: succeeded");
                            if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
                                System.IO.File.Delete(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
                        }
                        utility.UpdateStatus("", false);
                        // A non-fatal reinitialize refreshes FWVersion at once; the finally block
                        // then runs a second, fatal one because blnRefreshInfo is set.
                        InitializeInternalComms(false);
                    }
                    else
                    {   // No Toshiba Firmware File
                        utility.LogEvent("Toshiba update required but no file.");
                        utility.gobjInfo.AddStatusMessage(80, "Internal controller update required but no file.");
                    }
                }

                if (blnUpdateXilinx)
                {
                    // The BITE3 does not have an FPGA as such but 
                    // this function is left in in for future expansion
                } //If blnUpdateXilinx
            }

            catch (Exception eX)
            {
                utility.LogError("clsInternalController.UpdateFirmware", eX.Message);
            }

            finally
            {
                // Runs on every exit once blnRefreshInfo is set, including early returns and
                // caught exceptions, so firmware that is still missing or out of date then moves
                // the system to FatalError.
                if (blnRefreshInfo)
                    InitializeInternalComms(true);
            }
        }//UpdateFirmware
        #endregion


        #region Power, Battery, Voltages
        public void SetPowerMode(int pintLevel)
        {
            if (mobjParent == null)
                return;
            // The level is sent as decimal text in an ES command, and the result of SendCMD is
            // ignored.
            mobjParent.SendCMD("ES", pintLevel.ToString(), 5, 0, false);   // Standard Battery Power mode
        }

        public void CheckBatteryStatus()
        {
            //Polling the battery voltage
            try
            {
                if (mobjParent == null)
                    return;
                // A true result from SendCMD is taken to mean that BatteryRemainingPerc holds the
                // fresh BP value; below 15 percent the system is powered off before the welcome
                // screen is refreshed, so a reply of 1, which gives 10 percent, powers it off.
                if (mobjParent.SendCMD("BP", "", 20, 0, true))
                {
                    if (utility.gobjInfo.BatteryRemainingPerc < 15)
                        utility.gobjSystem.PowerOff();
                    if (utility.gobjMain != null && utility.gobjMain.Visible)
                        utility.gobjMain.UpdateWelcomeScreen();
                }
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.CheckBatteryStatus", eX.Message);
            }
        }

        public bool CheckBatteryVoltage()
        {
            try
            {
                // Both the current and the previous reading must be at or below a threshold, so a
                // single dip does nothing, and PowerOff runs before the low result is returned.
                // Readings of 4.6 and then 4.5 give a current value of 4.5 and a previous value of
                // 4.6: that counts as low against kMINBATTV but does not reach kOFFBATTV.
                if (utility.gobjInfo.BatteryVoltage <= kOFFBATTV && mfPrevBattV <= kOFFBATTV)
                    utility.gobjSystem.PowerOff();
                // returns TRUE if the battery is low
                return (utility.gobjInfo.BatteryVoltage <= kMINBATTV && mfPrevBattV <= kMINBATTV);
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.CheckBatteryVoltage", eX.Message);
                return false;
            }
        }


        public void LogVoltsTemp()
        {
            try
            {
                // Logs the values already stored in utility.gobjInfo and sends no command, so
                // UpdateVoltsTemp must run first for fresh numbers.
                utility.LogEvent("V=" + Convert.ToString(utility.gobjInfo.BatteryVoltage) + " T=" + Convert.ToString(utility.gobjInfo.InternalTemperature));
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.LogVoltsTemp", eX.Message);
            }
        }
        public bool UpdateVoltsTemp()
        {
            try
            {
                // The VT reply is parsed in ProcessResponse; only the result of SendCMD is
                // returned here, and a null parent throws, is logged and gives false.
                return mobjParent.SendCMD("VT", "", 5, 0, true);
            }
            catch (Exception eX)
            {
                utility.LogError("clsInternalController.UpdateVoltsTemp", eX.Message);
                return false;
            }
        }

        public void ReadVoltsTemp(out float fVolts, out float fTemp)
        {
            // Copies the stored values without sending a command.
            fVolts = utility.gobjInfo.BatteryVoltage;
            fTemp = utility.gobjInfo.InternalTemperature;
        }
        #endregion

        #region Test commands
        public string TestParameters
        {
            get
            {
                // Returns the data of the RP reply stored by ProcessResponse, or an empty string
                // when there is no parent or SendCMD reports failure.
                if (mobjParent != null && mobjParent.SendCMD("RP", "", 5, 0, true))
                    return ReponseText;
                else
                    return "";
            }
        }
        #endregion

        /// <summary>
        /// Handles one controller reply; every branch that checks pintEC treats 128 as success, and
        /// any other code is logged.
        /// </summary>
        public void ProcessResponse(string pstrCMD, int pintEC, string pstrData)
        {
            try
            {
                // The error code and text are stored before the switch, so callers such as
                // TestParameters see them even for commands that have no case of their own.
                ReponseErrorCode = pintEC;
                if (pintEC != 128)
                    utility.LogEvent("Response: " + pstrCMD + " | Error Code: " + pintEC);
                if (pstrData != null)
                    ReponseText = pstrData;
                else
                    ReponseText = "";

                switch (pstrCMD)
                {
                    case "RS":
                        // Reset
                        if (pintEC == 128)
                            FWVersion = ReponseText;
                        else
                            FWVersion = "Error: " + pintEC.ToString();
                        break;
                    case "BP":
                        // Check Power
                        if (pintEC == 128)
                        {
                            // %Battery Remaining
                            utility.gobjInfo.BatteryRemainingPerc = System.Convert.ToInt32(ReponseText) * 10;
                            // The reply is scaled by 10, so a reply of 7 gives 70 percent and sets
                            // the parent's mintBattCheckFreq to 420; a result of zero leaves the
                            // frequency unchanged, and text that is not a number throws and is
                            // logged below.
                            if (utility.gobjInfo.BatteryRemainingPerc > 0 && mobjParent != null)
                                mobjParent.mintBattCheckFreq = utility.gobjInfo.BatteryRemainingPerc * 6;
                        }
                        break;
                    case "RP":
                        // Read Test Parameters
                        break;
                    case "CC":
                        // Check Communicatons
                        break;
                    case "CT":
                        // Check Tamper
                        break;
                    case "VT":
                        // Read Voltages and Temperatures
                        if (pintEC == 128)
                        {
                            string[] aryVT = new string[2];
                            // The old voltage is saved before it is overwritten so that
                            // CheckBatteryVoltage can compare two readings in a row.
                            mfPrevBattV = utility.gobjInfo.BatteryVoltage;
                            // The reply is read as temperature,voltage: for 25.5,5.0 the
                            // temperature becomes 25.5 and the voltage becomes 5.0 times
                            // Calibration.BATTV. A reply with no comma updates the temperature,
                            // then throws on the missing second item and leaves the voltage
                            // unchanged.
                            aryVT = ReponseText.Split(new char[] { ',' });
                            utility.gobjInfo.InternalTemperature = Convert.ToSingle(aryVT[0]);
                            utility.gobjInfo.InternalTemperature *= kINTTEMPCORRFAC;
                            utility.gobjInfo.BatteryVoltage = Convert.ToSingle(aryVT[1]);
                            utility.gobjInfo.BatteryVoltage *= utility.gobjSystem.Calibration.BATTV;
                        }
                        break;
                    default:
                        break;
                }

                if (utility.gobjInfo.DebugMode)
                    utility.LogEvent("RSP received: " + pintEC + ", " + ReponseText);
            }
            catch (Exception eX)
            {
                utility.LogError("clsSystem.ProcessResponseAvailable (" + pstrCMD + ")", eX.Message);
            }
        }

        public void ProcessStatus(string pstrData)
        {
            // No status messages are sent
        }

        #region Xilinx Update
        public bool UpdateXilinx(string pstrFileName, bool pblnDebug)
        {
            // Updates the FPGA device
            return false;
        }
        #endregion

    }
    #endregion // endof Internal Controller Class



    #region Message Listener Class
    /// <summary>
    /// Hidden message window that turns two private window messages into events: mintRedbutton
    /// raises ERedButton and mintPoweroff raises EPowerOff.
    /// </summary>
    public class MessageListener : Microsoft.WindowsCE.Forms.MessageWindow
    {
        // Private data
        private const int mintPowerDownIRQ = 6;		// Power off (standby)
        private const int mintRedbutton = 30000;    // Arbitrary ID for RedButton message
        private const int mintPoweroff = 30005;    // Arbitrary ID for PowerOff message

        // Events
        public delegate void hRedButton();
        public delegate void hPowerOff();
        private hRedButton mRedButton;
        private hPowerOff mPowerOff;
        public event hRedButton ERedButton
        {
            // The add and remove accessors lock the instance, so handlers attached from different
            // threads do not overwrite each other's changes to the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { mRedButton += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mRedButton -= value; }
        }
        public event hPowerOff EPowerOff
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { mPowerOff += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mPowerOff -= value; }
        }


        public MessageListener()
        {
            //		Setup for the reset control
            try
            {
                // Publishes this window's handle and the red-button message ID under the Dalleno
                // key of HKEY_LOCAL_MACHINE; the ID is written only if writing the handle
                // succeeds, and the key is closed in either case.
                int intKey = CEAPI.OpenKey(CEAPI.RootKey.HKEY_LOCAL_MACHINE, "Dalleno");
                if (intKey != 0)
                {
                    if (CEAPI.SetValueInteger(intKey, "HWND", (int)Hwnd) == false)
                        utility.LogError("MessageListener.CTor", "Failed to set HWND");
                    else if (CEAPI.SetValueInteger(intKey, "REDBUTTONID", mintRedbutton) == false)
                        utility.LogError("MessageListener.CTor", "Failed to set REDBUTTONID");
                    CEAPI.RegCloseKey((uint)intKey);
                }
                else
                    utility.LogError("MessageListener.CTor", "Failed to open registry key");
            }
            catch (Exception eX)
            {
                utility.LogError("MessageListener.CTor1", eX.Message);
            }
            //Setup for the the IRQ which detects the power mode
            try
            {
                // A separate try lets the interrupt setup run even when the registry setup failed;
                // it passes interrupt mintPowerDownIRQ together with this window's handle and the
                // message mintPoweroff.
                CEAPI.SetupShutDownInterrupt(mintPowerDownIRQ, Hwnd, mintPoweroff);
            }
            catch (Exception eX)
            {
                utility.LogError("MessageListener.CTor2", eX.Message);
            }
        }

        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
        {
            try
            {
                // The base handler runs first and the message is matched afterwards; subscribed
                // handlers run on this window's thread, and their exceptions are caught and logged
                // here instead of leaving the message loop.
                base.WndProc(ref m);
                switch (m.Msg)
                {
                    case mintRedbutton:
                        if (mRedButton != null)
                            mRedButton();
                        break;
                    case mintPoweroff:
                        if (mPowerOff != null)
                            mPowerOff();
                        break;
                }
            }
            catch (Exception eX)
            {
                utility.LogError("MessageListener.WndProc", eX.Message);
            }
        }
    }
    #endregion // endof Message Listner


    #region Numeric Control Class
    //Numeric Controls API
    public class clsNumericCtrl
    {
        /// <summary>
        /// Range and current value for one spinner, all zero until Setup is called.
        /// </summary>
        private int miMin;
        private int miMax;
        private int miVal;
        //Constructor to Intantiate the Numeric Control class
        public clsNumericCtrl()
        {
            miMin = 0;
            miMax = 0;
            miVal = 0;
        }
        //Setup function to Initialize  a Numeric Control
        public void Setup(TextBox sender, int iVal, int iMin, int iMax)
        {
            // add in the event handler delegate
            miMin = iMin;
            miMax = iMax;
            miVal = iVal;
            // iVal is stored as given without being clamped to iMin and iMax; clamping happens
            // only on the next key press.
            try
            {
                // Each call adds another KeyDown handler to sender.
                sender.KeyDown += new KeyEventHandler(this.KeyDown);
                sender.Text = miVal.ToString();
            }
            catch (Exception eX)
            {
                utility.LogError("clsNumericCtrl.Setup", eX.Message);
            }
        }
        //Get the current stored value as Integer
        public int GetValue()
        {
            // return the current value
            return miVal;
        }
        // Event handler for the up- & down arrow keys
        private void KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Up and Down keys change the value, by one step per press and clamped to
                // the range, and the box text is then rewritten, so GetValue follows the arrow
                // keys and not text typed into the box. With a range of 0 to 5 and a value of 5,
                // Up leaves the value at 5.
                if (e.KeyCode == Keys.Up) // Up-key
                {
                    miVal++;
                    if (miVal > miMax)
                        miVal = miMax;
                    ((TextBox)sender).Text = miVal.ToString();
                }
                else if (e.KeyCode == Keys.Down) // Down-key
                {

                    miVal--;
                    if (miVal < miMin)
                        miVal = miMin;
                    ((TextBox)sender).Text = miVal.ToString();
                }
            }
            catch (Exception eX)
            {
                utility.LogError("clsNumericCtrl.KeyDown", eX.Message);
            }
        }
        //Drwa the numeric control on the current graphic object
        public static void Draw(TextBox txtBox, Graphics gGraphics, Pen pPen)
        {
            // draw the controls that go with the numeric spinner object
            int intX1 = txtBox.Location.X + txtBox.Size.Width;
            int intY1 = txtBox.Location.Y;
            // Draws, on the given Graphics, a box 15 pixels wide and 21 high against the right
            // edge of the text box, split by a line at 11 pixels. An up arrow fills rows 6 to 8
            // and a down arrow rows 14 to 16, each row one pixel narrower on each side toward its
            // tip.
            gGraphics.DrawLine(pPen, intX1, intY1, intX1 + 15, intY1);
            gGraphics.DrawLine(pPen, intX1 + 15, intY1, intX1 + 15, intY1 + 21);
            gGraphics.DrawLine(pPen, intX1 + 15, intY1 + 21, intX1, intY1 + 21);
            gGraphics.DrawLine(pPen, intX1, intY1 + 21, intX1, intY1);
            gGraphics.DrawLine(pPen, intX1, intY1 + 11, intX1 + 15, intY1 + 11);
            gGraphics.DrawLine(pPen, intX1 + 7, intY1 + 6, intX1 + 8, intY1 + 6);
            gGraphics.DrawLine(pPen, intX1 + 6, intY1 + 7, intX1 + 9, intY1 + 7);
            gGraphics.DrawLine(pPen, intX1 + 5, intY1 + 8, intX1 + 10, intY1 + 8);
            gGraphics.DrawLine(pPen, intX1 + 5, intY1 + 14, intX1 + 10, intY1 + 14);
            gGraphics.DrawLine(pPen, intX1 + 6, intY1 + 15, intX1 + 9, intY1 + 15);
            gGraphics.DrawLine(pPen, intX1 + 7, intY1 + 16, intX1 + 8, intY1 + 16);
        }
    }
    #endregion // endof Numeric Control

}
