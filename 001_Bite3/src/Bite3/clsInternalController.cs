/*
 * Drives the internal controller by sending short text commands through the parent clsSystem's
 * SendCMD. Replies come back through ProcessResponse, which stores them here and in
 * utility.gobjInfo: firmware version, battery percentage, voltage and temperature. The other
 * methods read those values after their command returns. InitializeInternalComms checks the
 * reported firmware version against the configured minimum. UpdateFirmware uses marker files in
 * the firmware folder and firmware.ini to decide on a flash, then reinitialises. The battery
 * checks power the system off at low charge, or after two low voltage readings in a row.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Bite3
{
    public class clsInternalController
    {
        /// <summary>
        /// These thresholds are compared with the calibrated BatteryVoltage in CheckBatteryVoltage,
        /// and each needs two readings in a row at or below it.
        /// </summary>
        private const float kMINBATTV = 4.7f;
        private const float kOFFBATTV = 4.55f;
        /// <summary>
        /// Multiplier applied to each temperature from a VT reply; at 1 it leaves the value
        /// unchanged.
        /// </summary>
        private const float kINTTEMPCORRFAC = 1f;

        public string FWVersion;
        public string FPGAVersion;
        public bool InTestMode;
        public bool IsOK;
        public bool IsRAMOK;
        /// <summary>
        /// These hold the last reply handled by ProcessResponse, so a reader sees whichever command
        /// answered most recently.
        /// </summary>
        public string ReponseText;
        public int ReponseErrorCode;

        /// <summary>
        /// Battery voltage before the latest VT reply; starting at 100 keeps the first real reading
        /// from counting as the second of two low ones.
        /// </summary>
        private float mfPrevBattV;
        /// <summary>
        /// Owning system object that sends the commands; most methods return early when it is null.
        /// </summary>
        private clsSystem mobjParent;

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
            mfPrevBattV = 100f;
        }

        /// <summary>
        /// Returns IsOK; with pblnFatal false a controller that reports no version is still marked
        /// OK, while an out-of-date one is not.
        /// </summary>
        public bool InitializeInternalComms(bool pblnFatal)
        {
            try
            {
                IsOK = false;
                if (mobjParent == null)
                {
                    return false;
                }
                // A donotinit marker in the firmware folder skips initialisation and leaves IsOK
                // false.
                if (File.Exists(utility.gobjInfo.Location + "\\firmware\\donotinit"))
                {
                    return false;
                }

                // Cleared first so a version left from an earlier call cannot pass the check
                // below; an RS error reply sets it to "Error: n" rather than leaving it empty.
                FWVersion = "";
                mobjParent.SendCMD("RS", "", 1u, 0u, true);
                mobjParent.SendCMD("RS", "", 5u, 0u, true);

                if ((FWVersion == "") || (FWVersion == "N/A"))
                {
                    if (pblnFatal)
                    {
                        utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    }
                    utility.gobjInfo.AddStatusMessage(99, "Internal controller failed.");

                    // N/A marks the version as missing for UpdateFirmware and later calls.
                    FWVersion = "N/A";
                    IsOK = !pblnFatal;
                }
                else
                {
                    Version objCurFW;
                    Version objMinFW;

                    objMinFW = new Version("0.0.0.0");
                    objCurFW = new Version("0.0.0.0");
                    try
                    {
                        objMinFW = new Version(utility.gobjInfo.FWVersionMinimum);
                        objCurFW = new Version(FWVersion);
                    }
                    catch
                    {
                    }
                    if (objCurFW.CompareTo(objMinFW) < 0)
                    {
                        if (pblnFatal)
                        {
                            utility.gobjInfo.SystemState = enuSystemState.FatalError;
                            utility.gobjInfo.AddStatusMessage(99, "Internal controller out-dated.");
                        }
                        IsOK = false;
                    }
                    else
                    {
                        IsOK = true;
                    }
                    // The battery is checked only when a version was read, and this may power the
                    // system off.
                    CheckBatteryStatus();
                }
                return (IsOK);
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.InitializeInternalComms", ex.Message);
                return (false);
            }
        }

        public void Diagnostics()
        {
            try
            {
                if (!IsOK) return;
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.Diagnostics", ex.Message);
            }
        }

        /// <summary>
        /// Decides from the flags, marker files and read versions whether the controller firmware
        /// needs flashing, then flashes it through the parent; once blnRefreshInfo is set, the
        /// finally block reruns InitializeInternalComms in fatal mode even after an early return,
        /// so a controller still missing or out of date sets FatalError.
        /// </summary>
        public void UpdateFirmware(bool pblnForcedToshiba, bool pblnForcedXilinx)
        {
            bool blnRefreshInfo = false;
            try
            {
                bool blnUpdateToshiba = false;
                bool blnUpdateXilinx = false;
                if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\donotinit"))
                    return;

                // Prevents the device being bricked
                if (pblnForcedToshiba || System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
                    blnUpdateToshiba = true;
                if (pblnForcedXilinx || System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatexilinx"))
                    blnUpdateXilinx = true;
                // A donotupdate marker stops only version-driven updates, not ones forced by
                // argument or marker file.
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

                    if (objFWVersion.CompareTo(objMinVersion) < 0)
                        blnUpdateToshiba = true;    // Toshiba firmware out of date
                }
                // A missing FPGA version also sets blnRefreshInfo, so the fatal reinitialisation
                // in finally runs although nothing is flashed for it.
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
                // For each key, the text after the first '=' is kept, and a later matching line
                // overwrites an earlier one; for example FirmwareFile=ctrl.bin gives ctrl.bin,
                // which is then looked for in the firmware folder.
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
                    // Without firmware.ini nothing is flashed and status code 80 is raised;
                    // finally still reinitialises if blnRefreshInfo was set.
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
                        // Set before flashing so the finally block re-checks the version even if
                        // the update throws.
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
                        // The updatetoshiba marker is deleted only after success, so a failed
                        // flash is attempted again on the next run.
                        if (!mobjParent.UpdateToshiba(utility.gobjInfo.Location + "\\firmware\\" + strToshibaFirmware, false))
                            utility.LogEvent("Updating Toshiba: failed");
                        else
                        {
                            utility.LogEvent("Updating Toshiba: succeeded");
                            if (System.IO.File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
                                System.IO.File.Delete(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
                        }
                        utility.UpdateStatus("", false);
                        // This is a non-fatal re-read of the version after flashing; the finally
                        // block then repeats it in fatal mode.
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
                if (blnRefreshInfo)
                    InitializeInternalComms(true);
            }
        }//UpdateFirmware

        /// <summary>
        /// Sends the level as decimal text with the ES command, and does nothing without a parent.
        /// </summary>
        public void SetPowerMode(int pintLevel)
        {
            if (mobjParent == null) return;
            mobjParent.SendCMD("ES", pintLevel.ToString(), 5u, 0u, false);
        }

        /// <summary>
        /// Reads BatteryRemainingPerc, which ProcessResponse sets to ten times the BP reply: a
        /// reply of 1 gives 10, below 15, so the system powers off, while a reply of 7 gives 70 and
        /// only the home screen is refreshed.
        /// </summary>
        public void CheckBatteryStatus()
        {
            try
            {
                if (mobjParent == null) return;

                if (mobjParent.SendCMD("BP", "", 20u, 0u, true))
                {
                    if (utility.gobjInfo.BatteryRemainingPerc < 15)
                    {
                        utility.gobjSystem.PowerOff();
                    }

                    if (utility.gobjMain != null)
                    {
                        // Invoke runs HomeScreen on the main form's UI thread, since this check
                        // may run on another thread.
                        utility.gobjMain.Invoke(utility.gobjMain.HomeScreen);
                    }
                }
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.CheckBatteryStatus", ex.GetType().ToString());
            }
        }

        /// <summary>
        /// Powers off when both the current and previous voltages are at or below 4.55, and returns
        /// true when both are at or below 4.7; for example 4.6 then 4.5 returns true without
        /// powering off, because 4.6 is above 4.55.
        /// </summary>
        public bool CheckBatteryVoltage()
        {
            try
            {
                if ((utility.gobjInfo.BatteryVoltage <= kOFFBATTV) && (mfPrevBattV <= kOFFBATTV))
                {
                    utility.gobjSystem.PowerOff();
                }

                return ((utility.gobjInfo.BatteryVoltage <= kMINBATTV) && (mfPrevBattV <= kMINBATTV));
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.CheckBatteryVoltage", ex.Message);
                return false;
            }
        }

        public void LogVoltsTemp()
        {
            try
            {
                utility.LogEvent("V=" + Convert.ToString(utility.gobjInfo.BatteryVoltage) + " T=" + Convert.ToString(utility.gobjInfo.InternalTemperature));
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.LogVoltsTemp", ex.Message);
            }
        }

        public bool UpdateVoltsTemp()
        {
            try
            {
                // This only sends VT and reports whether SendCMD succeeded; ProcessResponse stores
                // the new values and ReadVoltsTemp reads them.
                return (mobjParent.SendCMD("VT", "", 5u, 0u, true));
            }
            catch (Exception ex)
            {
                utility.LogError("clsInternalController.UpdateVoltsTemp", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the cached values without sending a command; call UpdateVoltsTemp first for
        /// fresh ones.
        /// </summary>
        public void ReadVoltsTemp(out float fVolts, out float fTemp)
        {
            fVolts = utility.gobjInfo.BatteryVoltage;
            fTemp = utility.gobjInfo.InternalTemperature;
        }

        /// <summary>
        /// Each read sends an RP command and returns ReponseText, which ProcessResponse fills with
        /// the reply unparsed, or an empty string when the send fails.
        /// </summary>
        public string TestParameters
        {
            get
            {
                if (mobjParent == null) return "";
                if (mobjParent.SendCMD("RP", "", 5u, 0u, true)) return (ReponseText);
                return ("");
            }
        }

        /// <summary>
        /// Error code 128 is treated as success: any other code is logged, and only a 128 reply
        /// updates version, battery or voltage values; a null payload becomes an empty ReponseText,
        /// and parse failures are caught and logged, keeping whatever was stored before the
        /// failure.
        /// </summary>
        public void ProcessResponse(string pstrCMD, int pintEC, string pstrData)
        {
            try
            {
                ReponseErrorCode = pintEC;
                if (pintEC != 128)
                {
                    utility.LogEvent("Response: " + pstrCMD + " | Error Code: " + pintEC.ToString());
                }

                if (pstrData != null)
                {
                    ReponseText = pstrData;
                }
                else
                {
                    ReponseText = "";
                }

                switch(pstrCMD)
                {
                    case "RS":
                        if (pintEC == 128)
                        {
                            FWVersion = ReponseText;
                        }
                        else
                        {
                            // An error reply still overwrites FWVersion, with text that will not
                            // parse as a Version in the callers' checks.
                            FWVersion = "Error: " + pintEC.ToString();
                        }
                        break;

                    case "BP":
                        if (pintEC == 128)
                        {
                            // Percentage is the reply times ten and the parent's check frequency
                            // is six times that, left unchanged at 0; for example a reply of 5
                            // gives 50 percent and a frequency of 300, while a non-numeric reply
                            // throws and is logged.
                            utility.gobjInfo.BatteryRemainingPerc = Convert.ToInt32(ReponseText) * 10;
                            if ((utility.gobjInfo.BatteryRemainingPerc > 0) && (mobjParent != null)) mobjParent.mintBattCheckFreq = utility.gobjInfo.BatteryRemainingPerc * 6;
                        }
                        break;

                    case "RP":
                    case "CC":
                    case "CT":
                        break;

                    case "VT":
                        if (pintEC == 128)
                        {
                            // The old voltage is saved before the new one is stored so
                            // CheckBatteryVoltage can compare two readings in a row.
                            mfPrevBattV = utility.gobjInfo.BatteryVoltage;
                            // Payload is temperature then voltage, comma separated, parsed with
                            // the current culture: 31.5,4.80 gives 31.5 and 4.80 times
                            // Calibration.BATTV, while a payload with one field throws after the
                            // temperature is already stored.
                            string[] strVT = ReponseText.Split(',');
                            utility.gobjInfo.InternalTemperature = Convert.ToSingle(strVT[0]);
                            utility.gobjInfo.InternalTemperature *= kINTTEMPCORRFAC;
                            utility.gobjInfo.BatteryVoltage = Convert.ToSingle(strVT[1]);
                            utility.gobjInfo.BatteryVoltage *= utility.gobjSystem.Calibration.BATTV;
                        }
                        break;
                }
                if (utility.gobjInfo.DebugMode)
                {
                    utility.LogEvent("RSP received: " + pintEC.ToString() + ", " + ReponseText);
                }
            }
            catch (Exception ex)
            {
                utility.LogError("clsSystem.ProcessResponseAvailable (" + pstrCMD + ")", ex.Message);
            }
        }

        public void ProcessStatus(string pstrData)
        {

        }

        public bool UpdateXilinx(string pstrFileName, bool pblnDebug)
        {
            return false;
        }

    }
}
