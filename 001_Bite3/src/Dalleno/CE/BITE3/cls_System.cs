/*
 * Holds the device's system-wide state: the internal processor channel (clsInterProcIO), the
 * external PC port (clsPCInterface), the control register, calibration and the internal controller
 * object Toshiba, plus a 30-second watchdog. IniComms opens the internal channel and then the
 * external one; when the internal channel opens, it brings the internal controller up through
 * initialization, firmware check and diagnostics. SendCMD and SendBinaryCMD record the pending
 * command in mstrLastCMD and pump window messages until one of two things happens: ProcessResponse
 * receives the reply and hands it to the controller, or a timer thread flags a timeout. Reset,
 * update and passthrough paths always close the internal channel before reopening it. stTestParams
 * carries signal-generation settings, round-trips them through XML and CSV, and builds the sample
 * tables for the generator.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using Dalleno.CE.Control;
using Dalleno.CE.DeviceIO;

namespace Dalleno.CE.BITE3
{
    /// <summary>
    /// The main system variables, programs and objects used by the application.
    /// </summary>
    public class clsSystem : IDisposable
    {
        // PUBLIC MEMBERS
        public clsCalibration Calibration;
        /// <summary>
        /// Created in the constructor with a reference back to this object; ProcessResponse and
        /// ProcessStatus pass it all replies and status strings from the internal channel, and the
        /// watchdog uses it for battery checks.
        /// </summary>
        public clsInternalController Toshiba;

        // friend members
        public DeviceIO.clsInterProcIO mobjProcessorIO;
        /// <summary>
        /// Created first in the constructor. Each reset or update path calls ToshibaOperational or
        /// ToshibaDownloader on it before the internal channel is reopened.
        /// </summary>
        public clsControlRegister mobjControlRegister;

        // private members
        private clsPCInterface mobjPCInterface;
        /// <summary>
        /// Exists only between PassThroughModeOn and PassThroughModeOff. It opens both COM ports
        /// itself, so both normal channels are closed while it is in use.
        /// </summary>
        private Control.clsCommPortPassthrough mobjPassThrough;
        /// <summary>
        /// Name of the command waiting for a reply, handed to the controller with the reply so it
        /// can be interpreted; an empty string means no command is outstanding.
        /// </summary>
        private string mstrLastCMD;
        /// <summary>
        /// Set by ProcessResponse and read by the busy-wait loop in SendCMD and SendBinaryCMD.
        /// </summary>
        private bool mblnResponseReceived;
        /// <summary>
        /// Set from a timer thread by OnTimerTimeout and read by the same wait loop. Clearing it
        /// before each send keeps a stale timeout from ending the next wait.
        /// </summary>
        private bool mblnTimeOut;
        /// <summary>
        /// A new timer is created for each send that waits for a reply; it is disposed once the
        /// send finishes, whichever way it ends.
        /// </summary>
        private System.Threading.Timer mobjTimer;
        private TimerCallback tTimeout;
        /// <summary>
        /// Fires OnTimerWatchdog every 30 seconds for the life of the object, until Dispose or
        /// PowerOff disposes it.
        /// </summary>
        private System.Threading.Timer mobjWatchdogTimer;
        private TimerCallback tWatchdog;
        /// <summary>
        /// Set only by PrepareInternalComms. CloseInternalComms leaves it unchanged, so the send
        /// methods also check that mobjProcessorIO is non-null.
        /// </summary>
        public bool InternalCommsOK;
        public bool ExternalCommsOK;
        /// <summary>
        /// Time of the last comm-port activity. The watchdog compares it with the configured
        /// suspend seconds to decide on automatic power-off.
        /// </summary>
        private DateTime mdatSuspendTimer;
        /// <summary>
        /// Time of the last battery check, reset by the watchdog each time a check falls due.
        /// </summary>
        private DateTime mdatBatteryTimer;

        /// <summary>
        /// Seconds between battery checks. The watchdog runs every 30 s, so with 600 the check runs
        /// on the first tick at least 600 s after the previous one, about every 20th tick.
        /// </summary>
        public int mintBattCheckFreq = 600;         // 10 minutes (600s)
        /// <summary>
        /// Control BIO/continuous test modes
        /// </summary>
        public bool mbContinuous = false;

        /// <summary>
        /// Control VT data logging
        /// </summary>
        public bool mbLogVT = false;

        /// <summary>
        /// Stops the PC Support from conflicting during measurement mode
        /// </summary>
        public bool mbMeasureMode = false;

        /// <summary>
        /// Controls logging of a test
        /// </summary>
        public bool mbLogTest = false;

        /// <summary>
        /// Enables/disables data logging
        /// </summary>
        public bool mbLogData = false;

        /// <summary>
        /// Enables/disables BIO logging
        /// </summary>
        public bool mbLogTestAll;

        /// <summary>
        /// Initalizes a new instance
        /// </summary>
        public clsSystem()
        {
            // Any exception is logged and not rethrown, so the steps after the one that failed are
            // skipped and their fields keep their defaults.
            try
            {
                mstrLastCMD = "";
                mdatSuspendTimer = DateTime.Now;
                mdatBatteryTimer = DateTime.Now;
                mobjControlRegister = new clsControlRegister();

                // Processes pending window messages between the setup steps.
                Application.DoEvents();

                Calibration = new clsCalibration();
                // Loads calibration before anything reads it; CreateWave later uses its DACPULL
                // and DACPUSH factors.
                Calibration.SetupCalibration();

                // clsInternalController added
                Toshiba = new clsInternalController(this);

                // Both comm-port classes raise a static activity event. Hooking both means traffic
                // on either kind of port restarts the automatic power-off countdown.
                Control.clsCommPort.EActivity += new Control.clsCommPort.CommPortActivity(ResetActivityTimer);
                DeviceIO.clsCommPort.EActivity += new DeviceIO.clsCommPort.CommPortActivity(ResetActivityTimer);

                mblnResponseReceived = false;
                mblnTimeOut = false;

                // The callbacks are built once; each per-send timeout timer and the watchdog timer
                // reuse them.
                tTimeout = new TimerCallback(this.OnTimerTimeout);
                tWatchdog = new TimerCallback(this.OnTimerWatchdog);
                // The first watchdog tick comes 30 s after construction, then every 30 s, on a
                // thread-pool thread rather than the UI thread.
                mobjWatchdogTimer = new System.Threading.Timer(tWatchdog, null, 30000, 30000);

                Application.DoEvents();
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.Ctor", e.Message);
            }
        }

        /// <summary>
        /// Start comms
        /// </summary>
        public void IniComms()
        {
            // Runs once both the constructor and configuration are done. The internal channel is
            // opened first because the controller set-up below needs it.
            try
            {
                PrepareInternalComms();
                Application.DoEvents();

                // A failed internal port sets FatalError with status 99, but the external port is
                // still attempted.
                if (!InternalCommsOK)
                {
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(99, "Could not open the internal communication channel (COM" + utility.gobjInfo.COMInternal.ToString() + ").");
                }

                PrepareExternalComms();
                Application.DoEvents();

                // A failed external port sets FatalError with status 80; the internal set-up below
                // still runs if that channel opened.
                if (!ExternalCommsOK)
                {
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(80, "Could not open the external communication channel (COM" + utility.gobjInfo.COMPC.ToString() + ").");
                }

                // Firmware update runs only if initialization left the controller OK, and
                // diagnostics only if it is still OK afterwards; otherwise the control register
                // switches the processor off.
                if (InternalCommsOK)
                {
                    mobjControlRegister.ToshibaOperational();
                    Toshiba.InitializeInternalComms(false);
                    if (Toshiba.IsOK)
                        Toshiba.UpdateFirmware(false, false);

                    Application.DoEvents();

                    if (Toshiba.IsOK)
                    {
                        Toshiba.Diagnostics();
                        Application.DoEvents();
                    }
                    else
                        mobjControlRegister.ToshibaOff();
                }
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.IniComms", e.Message);
            }
        }


        /// <summary>
        /// Finalize
        /// </summary>
        ~clsSystem()
        {
            // Runs the same release steps as Dispose when the object is collected.
            Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The channels are disposed before their references are dropped; the two timers
                // are released last.
                if (mobjProcessorIO != null) mobjProcessorIO.Dispose();
                if (mobjPCInterface != null) mobjPCInterface.Dispose();

                mobjProcessorIO = null;
                mobjPCInterface = null;
                mobjControlRegister = null;
                Calibration = null;
                Toshiba = null;
                if (mobjTimer != null) mobjTimer.Dispose();
                if (mobjWatchdogTimer != null) mobjWatchdogTimer.Dispose();
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.Dispose", e.Message);
            }
        }

        /// <summary>
        /// Setup internal comms
        /// </summary>
        public void PrepareInternalComms()
        {
            try
            {
                // A fresh channel object is created on every call, so callers that reopen the
                // channel (ResetToshiba, ResetToshibaBoot, PassThroughModeOn) close it first.
                mobjProcessorIO = new DeviceIO.clsInterProcIO();
                mobjProcessorIO.Debug = utility.gobjInfo.TraceMode;
                mobjProcessorIO.Trace = utility.gobjInfo.TraceMode;

                // A file named donotopenic in the application folder skips opening the port and
                // leaves InternalCommsOK false, so every send is refused.
                if (System.IO.File.Exists(utility.gobjInfo.Location + "\\donotopenic"))
                {
                    InternalCommsOK = false;
                }
                else
                {
                    InternalCommsOK = mobjProcessorIO.Setup(utility.gobjInfo.COMInternal);

                    if (InternalCommsOK)
                    {
                        // Handlers are attached only after a successful Setup; replies and
                        // unsolicited status then reach ProcessResponse and ProcessStatus.
                        mobjProcessorIO.EResponseAvailable += new clsInterProcIO.ResponseAvailable(ProcessResponse);
                        mobjProcessorIO.EStatusAvailable += new clsInterProcIO.StatusAvailable(ProcessStatus);
                    }
                }
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.PrepareInternalComms", e.Message);
            }
        }

        /// <summary>
        /// Disable internal comms
        /// </summary>
        public void CloseInternalComms()
        {
            // Leaves InternalCommsOK untouched; the null reference alone stops the send methods.
            if (mobjProcessorIO != null) mobjProcessorIO.Dispose();
            mobjProcessorIO = null;
        }

        /// <summary>
        /// Setup external comms
        /// </summary>
        public void PrepareExternalComms()
        {
            try
            {
                // Builds the interface only when none exists, so reopening requires
                // CloseExternalComms first. If one already exists, ExternalCommsOK keeps its
                // previous value.
                if (mobjPCInterface == null)
                {
                    mobjPCInterface = new clsPCInterface();
                    Application.DoEvents();

                    // A file named donotopenpc in the application folder keeps the external port
                    // closed and leaves ExternalCommsOK false.
                    if (System.IO.File.Exists(utility.gobjInfo.Location + "\\donotopenpc"))
                    {
                        ExternalCommsOK = false;
                    }
                    else
                        ExternalCommsOK = mobjPCInterface.Setup(utility.gobjInfo.COMPC, utility.gobjInfo.COMEncoding);
                }
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.PrepareExternalComms", e.Message);
            }
        }

        /// <summary>
        /// Disable external comms
        /// </summary>
        public void CloseExternalComms()
        {
            if (mobjPCInterface != null) mobjPCInterface.Dispose();
            mobjPCInterface = null;
        }

        /// <summary>
        /// Disable the external comms temporarily
        /// </summary>
        public void DisableExternalComms()
        {
            // Unlike CloseExternalComms, this keeps the interface object and only toggles its
            // port, so EnableExternalComms can restore it without a new Setup.
            if (mobjPCInterface != null) mobjPCInterface.TogglePort(false);
        }

        /// <summary>
        /// Toggle the external port on
        /// </summary>
        public void EnableExternalComms()
        {
            if (mobjPCInterface != null) mobjPCInterface.TogglePort(true);
        }

        /// <summary>
        /// Turn auto data receive debug on/off
        /// </summary>
        public void PCInterfaceDebug(bool pblnDebug)
        {
            if (mobjPCInterface != null) mobjPCInterface.DebugLog(pblnDebug);
        }

        /// <summary>
        /// Reset the external comms timeout
        /// </summary>
        public void ResetActivityTimer()
        {
            // Called on any comm-port activity event and possibly from port threads. It only
            // stores the time, and the watchdog reads it.
            mdatSuspendTimer = DateTime.Now;
        }

        /// <summary>
        /// Place the system into passthrough mode i.e. transparent between BITE & PC
        /// </summary>
        public bool PassThroughModeOn()
        {
            try
            {
                // Both normal channels must be released before the passthrough object opens the
                // same two COM ports. If opening fails, they stay closed until PassThroughModeOff.
                CloseExternalComms();
                CloseInternalComms();

                mobjPassThrough = new clsCommPortPassthrough(utility.gobjInfo.COMPC, utility.gobjInfo.COMInternal);
                mobjPassThrough.Open();

                // The result comes from the passthrough object's own Opened state, not from the
                // Open call.
                return mobjPassThrough.Opened;
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.PassThroughModeOn", e.Message);
                return false;
            }
        }

        /// <summary>
        /// End data passthrough mode
        /// </summary>
        public void PassThroughModeOff()
        {
            try
            {
                // Releases the passthrough ports before the normal channels reopen them.
                if (mobjPassThrough != null) mobjPassThrough.Dispose();
                mobjPassThrough = null;

                // Reopens external then internal; the new internal channel object gets fresh event
                // handlers, but the controller is not re-initialized here.
                PrepareExternalComms();
                PrepareInternalComms();
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.PassThroughModeOff", e.Message);
            }
        }


        /// <summary>
        /// Puts the system in a 'suspended' mode
        /// </summary>
        public void PowerSuspend()
        {
            // The backlight is switched off with both values of the second argument before the
            // device is asked to suspend.
            mobjControlRegister.Backlight(false, true);
            mobjControlRegister.Backlight(false, false);

            CEAPI.SetSystemPowerState(null, 0x00200000, 0);     // suspend power state
        }

        /// <summary>
        /// Turns the system off
        /// </summary>
        public void PowerOff()
        {
            try
            {
                // Stopping the watchdog first prevents a later tick from entering PowerOff again
                // while shutdown is under way.
                if (mobjWatchdogTimer != null) mobjWatchdogTimer.Dispose();
                clsDirectIO lobjIO;
                // Writes a byte through direct I/O before the display and the channels are shut
                // down.
                lobjIO = new clsDirectIO(388);
                lobjIO.WriteByte(255);
                lobjIO = null;

                mobjControlRegister.LCDControl(false);
                CloseExternalComms();
                CloseInternalComms();
                CEAPI.SetCleanRebootFlag();
            }
            finally
            {
                // Runs even if a step above throws: after a 500 ms pause the processor is switched
                // off through the register, and the loop then spins forever, so PowerOff never
                // returns to its caller, including the watchdog thread.
                Thread.Sleep(500);
                mobjControlRegister.ToshibaOff();
                while (true) { }
            }
        }


        /// <summary>
        /// Serves backlight control
        /// </summary>
        public void BacklightControl(bool pblnState)
        {
            try
            {
                // Uses the same second-argument value as the first backlight call in PowerSuspend.
                mobjControlRegister.Backlight(pblnState, true);
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.BacklightControl", e.Message);
            }
        }

        /// <summary>
        /// Turns the keypad on/off using the internal register
        /// </summary>
        public void KeypadControl(bool pblnState)
        {
            try
            {
                mobjControlRegister.Keypad(pblnState);
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.KeypadControl", e.Message);
            }
        }

        /// <summary>
        /// Sets the control register to the value passed.  If not real unit, value is stored for subsequent simulator inspection
        /// </summary>
        public void SetRegister(byte pbytValue)
        {
            // Passes the byte straight to the control register object.
            mobjControlRegister.SetRegister(pbytValue);
        }

        /// <summary>
        /// Called to download toshiba software from the windows CE environment
        /// </summary>
        public bool UpdateToshiba(string pstrFileName, bool pblnDebug)
        {
            // Flow: release the channel, put the register in downloader mode, write the ROM in
            // passes 0 to 4, restore operational mode and reopen the channel. The return value
            // reflects only the ROM writes.
            try
            {
                // clean up the interprocIO object
                if (mobjProcessorIO != null) mobjProcessorIO.Dispose();

                // Sets the Updating state before the register switch, and it stays in place until
                // other code changes it.
                utility.gobjInfo.SystemState = enuSystemState.Updating;
                mobjControlRegister.ToshibaDownloader();

                String lstrStatus = "";
                byte i;
                UInt32 ret;
                // Each pass updates the splash progress bar, retries included.
                for (i = 0; i < 5; i++)
                {
                    ret = CEAPI.WriteHex20FileToROM(i);
                    utility.gfrmSplash.update_ProgressBar();

                    // Code 101 repeats the same pass: i is decremented and the loop's i++ restores
                    // it. For pass 0 the byte wraps 0 to 255 and back to 0. Retries are not
                    // counted.
                    if (ret == 101)
                    {
                        // try again
                        i -= 1;
                    }
                    else if (ret != 0)
                    {
                        // Any other nonzero code stops the remaining passes and is kept as the
                        // failure text.
                        lstrStatus = "WriteHex20FileToROM() error code: " + ret.ToString();
                        break;
                    }
                }

                bool lblnRet;
                if (lstrStatus != "")
                {
                    lblnRet = false;
                    utility.LogError("clsSystem.UpdateToshiba", "Failed: " + lstrStatus);
                }
                else
                {
                    lblnRet = true;
                }

                // Runs whether or not the write succeeded, so the processor always returns to
                // operational mode and the channel is reopened. A failed reopen sets FatalError
                // with status 99, yet the method still returns the ROM-write result.
                mobjControlRegister.ToshibaOperational();

                // prepare comms
                PrepareInternalComms();
                if (!InternalCommsOK)
                {
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(99, "Could not open the communication channel to the internal processor (COM" + utility.gobjInfo.COMInternal.ToString() + ").");
                }

                return lblnRet;
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.UpdateToshiba", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Called to reset the internal processor - i.e. Toshiba H8S.
        /// </summary>
        public bool ResetToshiba()
        {
            try
            {
                // Closes the channel and forces a collection before the register switch and the
                // reopen, so the old port object is released before the new one opens.
                CloseInternalComms();
                GC.Collect();                   // prevents memory full errors
                mobjControlRegister.ToshibaOperational();
                PrepareInternalComms();
                Toshiba.InitializeInternalComms(false);
                // Returns whether the port opened, not whether the controller's initialization
                // succeeded.
                return InternalCommsOK;
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.ResetToshiba", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Called to reset the internal processor - i.e. Toshiba H8S in boot mode
        /// </summary>
        public bool ResetToshibaBoot()
        {
            try
            {
                // Same sequence as ResetToshiba, except that the register is put in downloader
                // mode instead of operational mode.
                CloseInternalComms();
                GC.Collect();                   // prevents memory full errors
                mobjControlRegister.ToshibaDownloader();
                PrepareInternalComms();
                Toshiba.InitializeInternalComms(false);
                return InternalCommsOK;
            }
            catch (Exception e)
            {
                utility.LogError("clsSystem.ResetToshibaBoot", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns the trace on or off for the internal comms
        /// </summary>
        public void SetTrace(bool pblnOn)
        {
            // Debug and Trace on the internal channel follow the same flag, as they do when
            // PrepareInternalComms reads TraceMode.
            if (mobjProcessorIO != null) 
            {
                mobjProcessorIO.Debug = pblnOn;
                mobjProcessorIO.Trace = pblnOn;
            }

            if (mobjPCInterface != null) mobjPCInterface.DebugLog(pblnOn);
        }


        /// <summary>
        /// Sends the command associated with the passed string to the internal device
        /// </summary>
        public bool SendCMD(string pstrCMD, string pstrParams, uint pintTimeOut, uint pintBytesToExpect, bool pblnWaitForResponse)
        {
            // Stays 0 here; SendCommand fills it by reference and this method does not read it
            // back.
            byte lbytCheckSum = 0;

            // Refuses the send when the channel is missing or failed to open; nothing else is
            // touched.
            if (mobjProcessorIO == null || (!InternalCommsOK))
                return false;
            else
            {
                mblnTimeOut = false;
                mblnResponseReceived = false;

                // The timeout timer exists only for waiting sends. If bytes are expected, the
                // first fire is at 120000 ms (2 min) with a 240000 ms period; otherwise it fires
                // at 60000 ms, repeating every 120000 ms. Only the first fire matters, because it
                // just sets the flag.
                if (pblnWaitForResponse)
                    if (pintBytesToExpect > 0)
                        mobjTimer = new System.Threading.Timer(tTimeout, null, 2 * 60000, 2 * 2 * 60000);
                    else
                        mobjTimer = new System.Threading.Timer(tTimeout, null, 60000, 2 * 60000);

                // Recorded before sending so that a reply arriving during SendCommand is matched
                // to this command.
                mstrLastCMD = pstrCMD;
                if (mobjProcessorIO.SendCommand(pstrCMD, pstrParams, ref lbytCheckSum, pintTimeOut, pintBytesToExpect, pblnWaitForResponse))
                {
                    // Busy-waits while pumping UI messages until ProcessResponse or the timer sets
                    // a flag. If the reply never arrives, this lasts 1 or 2 minutes.
                    if (pblnWaitForResponse)
                        while (!mblnResponseReceived && !mblnTimeOut)
                            System.Windows.Forms.Application.DoEvents();

                    if (mobjTimer != null)
                        mobjTimer.Dispose();
                    mblnResponseReceived = false;
                    mstrLastCMD = "";

                    // True means the reply arrived or no wait was requested. A timeout returns
                    // false even though the command was sent.
                    return !mblnTimeOut;
                }
                else
                {
                    // A failed SendCommand returns false after the same cleanup, without waiting.
                    if (mobjTimer != null)
                        mobjTimer.Dispose();
                    mblnResponseReceived = false;
                    mstrLastCMD = "";

                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the command associated with the passed string to the internal device.  Includes a binary array of data.
        /// </summary>
        public bool SendBinaryCMD(string pstrCMD, byte[] arrData, uint pintTimeOut, uint pintBytesToExpect, bool pblnWaitForResponse)
        {
            // Same steps as SendCMD, including timer periods, flags and cleanup; only the payload
            // differs, being a byte array sent through SendBinaryCommand.
            byte lbytCheckSum = 0;

            if (mobjProcessorIO == null || (!InternalCommsOK))
                return false;
            else
            {
                mblnTimeOut = false;
                mblnResponseReceived = false;

                if (pblnWaitForResponse)
                    if (pintBytesToExpect > 0)
                        mobjTimer = new System.Threading.Timer(tTimeout, null, 2 * 60000, 2 * 2 * 60000);
                    else
                        mobjTimer = new System.Threading.Timer(tTimeout, null, 60000, 2 * 60000);

                mstrLastCMD = pstrCMD;
                // Records the command first so that a reply arriving during this call is matched
                // to it.
                if (mobjProcessorIO.SendBinaryCommand(pstrCMD, arrData, ref lbytCheckSum, pintTimeOut, pintBytesToExpect, pblnWaitForResponse))
                {
                    if (pblnWaitForResponse)
                        while (!mblnResponseReceived && !mblnTimeOut)
                            System.Windows.Forms.Application.DoEvents();

                    if (mobjTimer != null)
                        mobjTimer.Dispose();
                    mblnResponseReceived = false;
                    mstrLastCMD = "";

                    return !mblnTimeOut;
                }
                else
                {
                    if (mobjTimer != null)
                        mobjTimer.Dispose();
                    mblnResponseReceived = false;
                    mstrLastCMD = "";

                    return false;
                }
            }
        }

        /// <summary>
        /// process a command response from the internal device
        /// </summary>
        private void ProcessResponse(int pintEC, string pstrData)
        {
            // Passes the pending command name, the error code and the data to the controller, then
            // logs the reply in debug mode.
            try
            {
                Toshiba.ProcessResponse(mstrLastCMD, pintEC, pstrData);

                if (utility.gobjInfo.DebugMode)
                    utility.LogEvent("RSP received: " + pintEC.ToString() + ", " + pstrData);
            }
            finally
            {
                mblnResponseReceived = true;
                mstrLastCMD = "";
            }
        }


        /// <summary>
        /// process a unsolicited status response from the internal device
        /// </summary>
        private void ProcessStatus(string pstrData)
        {
            // Status strings go straight to the controller and do not touch the wait flags, so
            // they never end a pending SendCMD wait.
            Toshiba.ProcessStatus(pstrData);
        }

        /// <summary>
        /// Called when a timeout has occured
        /// </summary>
        private void OnTimerTimeout(object state)
        {
            // Runs on a thread-pool thread; the UI-thread wait loop polls this flag.
            mblnTimeOut = true;
        }

        /// <summary>
        /// Called when a watchdog timeout has occured
        /// </summary>
        public void OnTimerWatchdog(object state)
        {
            // Called every 30 s: it first lets the main form expire stale status, then checks the
            // battery and the inactivity power-off.
            if (utility.gobjMain != null)
                utility.gobjMain.CheckStatusExpire();

            // check battery status
            if ((DateTime.Now.Ticks - mdatBatteryTimer.Ticks) / TimeSpan.TicksPerSecond >= mintBattCheckFreq)
            {
                mdatBatteryTimer = DateTime.Now;
                if (!mbMeasureMode) Toshiba.CheckBatteryStatus();
            }

            // check for suspend
            if (Convert.ToInt32(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]) > 0)
                    if ((DateTime.Now.Ticks - mdatSuspendTimer.Ticks) / TimeSpan.TicksPerSecond >= Convert.ToInt32(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]))
                    {
                        mdatSuspendTimer = DateTime.Now;
                        // Calls PowerOff, not PowerSuspend, from the watchdog thread; PowerOff
                        // never returns. In measure mode the countdown simply restarts.
                        if (!mbMeasureMode) PowerOff();
                    }
        }

    }

    /// <summary>
    /// These parameters are used to control signal generation during a test. Only values that differ from what is orginally set
    /// by the Strata are serialized. Increasing Isource by 1 tells BITE to use the Isource value that Strata originally 
    /// sent for the test its running.  Increasing Ilevel by 1 tells BITE to use the Ilevel value that Strata originally 
    /// sent for the test it's running.
    /// </summary>
    public class stTestParams
    {
        /// <summary>
        /// Defaults 1. All fields below are written and read in this same order by both XML and
        /// CSV.
        /// </summary>
        public ushort Adc3mux;

        /// <summary>
        /// Defaults to 3.
        /// </summary>
        public ushort Isource;

        public ushort Ilevel;

        public ushort IGainIndex;

        public ushort VGainIndex;

        public ushort DCVGainIndex;

        public ushort DCVAttenIndex;

        public ushort EIGainIndex;

        public ushort Filters;

        /// <summary>
        /// Allows only AC to appear at the terminals.
        /// </summary>
        public ushort ACBypass;

        /// <summary>
        /// System simply adds this value to the time in order to stay synchronized with 
        /// the counters, so CounterScale MUST be an integral factor of 50000000 (1/50 = 20ms).
        /// </summary>
        public ushort CounterScale;

        /// <summary>
        /// Number of times the system counter signal is to be used; set to 0 to disable this feature.
        /// </summary>
        public ushort CounterCount;

        /// <summary>
        /// Value to which the DAC dc voltage is to be set; this will be 2048 for standard operation.
        /// </summary>
        public ushort DACZero;

        /// <summary>
        /// Primary generator frequency; can be 0 for special DC operation.
        /// </summary>
        public float Freq0;

        /// <summary>
        /// Secondary generator frequency; 0 to disable.
        /// </summary>
        public float Freq1;

        /// <summary>
        /// Tertiary generator frequency; 0 to disable.
        /// </summary>
        public float Freq2;

        /// <summary>
        /// Quaternary generator frequency; 0 to disable.
        /// </summary>
        public float Freq3;

        /// <summary>
        /// Quinary generator frequency; 0 to disable.
        /// </summary>
        public float Freq4;

        /// <summary>
        /// Set to SampleFreq by the constructor. CreateWave divides it by the samples per cycle to
        /// get the repeat count, or uses it directly as the DC sample count.
        /// </summary>
        public int SampleCount;

        /// <summary>
        /// Voltage amplitude to apply to the generator; this is the absolute amplitude to apply to the DAC.
        /// </summary>
        public float Amplitude;

        /// <summary>
        /// Voltage DC offset to apply to the ADC; this will be 0 for standard operation.
        /// </summary>
        public float Offset;

        /// <summary>
        /// Detector sample frequency; limited to a maximum of 220.
        /// </summary>
        public ushort SampleFreq;

        /// <summary>
        /// Time to wait for the equipment to stabilize; this is in multiples of 100ms.
        /// </summary>
        public ushort SoakTime;

        /// <summary>
        /// The System's response is modified for manual or automatic operation.
        /// </summary>
        public ushort TPFlags;

        /// <summary>
        /// use a completely different waveform from the previous test.  Must be between 0 and 10. 
        /// </summary>
        public ushort WaveNum;

        /// <summary>
        /// Current transformer located on this range (values are 1 to 8)
        /// </summary>
        public byte CT_ID;

        /// <summary>
        /// Low side connection location. 0 = does not exist, 1 = internal, 2 = Sense HV or HV Optional, 3 = Sense LV or LV Optional, 4 = Sense G1 or G1 Optional, 5 = Sense G2 or G2 Optional, 6 = Direct HV or HV Mandatory, 7 = Direct LV or LV Mandatory. 
        /// </summary>
        public byte LS_ID;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public stTestParams()
        {
            // These defaults apply until the XML or CSV setter overwrites them.
            Adc3mux = 1;
            Isource = 3;
            Ilevel = 0;
            IGainIndex = 0;
            VGainIndex = 0;
            DCVGainIndex = 5;
            DCVAttenIndex = 0;
            EIGainIndex = 0;
            Filters = 11;
            ACBypass = 0;
            CounterScale = 1;        //20ms
            CounterCount = 0;        //disable
            DACZero = 2048;
            
            int lintRet;
            // A nonzero configured Frequency picks entry 0 of mcolFrequencyItems, and zero picks
            // entry 1.
            if ((utility.gobjInfo.Frequency != 0))
                lintRet = 0;
            else
                lintRet = 1;

            Freq0 = Convert.ToSingle(utility.gobjInfo.mcolFrequencyItems[lintRet]);
            Freq1 = 0;
            Freq2 = 0;
            Freq3 = 0;
            Freq4 = 0;

            Amplitude = 0.71f;
            Offset = -0.81f;
            // Sixteen samples per cycle of Freq0; for example, an entry of 50 gives SampleFreq 800
            // and SampleCount 800. The cast to ushort drops any fraction.
            SampleFreq = (ushort)(16 * Freq0);
            SampleCount = SampleFreq;
            SoakTime = 1;      // 100ms
            TPFlags = 0;      // false
            WaveNum = 0;      // unused
            CT_ID = 0;
            LS_ID = 0;
        }

        /// <summary>
        /// Get or sets the XML out/in
        /// </summary>
        public string XML
        {
            get
            {
                // Every field is written as an element in fixed order and wrapped in
                // BITE3.TESTPARAMS. Floats use the current culture's ToString, which the setter's
                // conversions parse back with the same culture.
                string lstrReturn = "";
                lstrReturn += (clsXMLUtil.xmlBuildElement("Adc3mux", this.Adc3mux.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Isource", this.Isource.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Ilevel", this.Ilevel.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("IGainIndex", this.IGainIndex.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("VGainIndex", this.VGainIndex.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("DCVGainIndex", this.DCVGainIndex.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("DCVAttenIndex", this.DCVAttenIndex.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("EIGainIndex", this.EIGainIndex.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Filters", this.Filters.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("ACBypass", this.ACBypass.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("CounterScale", this.CounterScale.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("CounterCount", this.CounterCount.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("DACZero", this.DACZero.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Freq0", this.Freq0.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Freq1", this.Freq1.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Freq2", this.Freq2.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Freq3", this.Freq3.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Freq4", this.Freq4.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("SampleCount", this.SampleCount.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Amplitude", this.Amplitude.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("Offset", this.Offset.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("SampleFreq", this.SampleFreq.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("SoakTime", this.SoakTime.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("TPFlags", this.TPFlags.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("WaveNum", this.WaveNum.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("CT_ID", this.CT_ID.ToString()));
                lstrReturn += (clsXMLUtil.xmlBuildElement("LS_ID", this.LS_ID.ToString()));

                return clsXMLUtil.xmlBuildElement("BITE3.TESTPARAMS", lstrReturn);
            }
            set
            {
                // With no resolver set, external resources are not fetched. The first
                // BITE3.TESTPARAMS element is read field by field, and a bad value throws mid-way,
                // leaving the earlier fields already updated.
                XmlDocument lobjDoc = new XmlDocument();
                lobjDoc.XmlResolver = null;
                lobjDoc.LoadXml(value);
                XmlNode lobjNode;
                lobjNode = lobjDoc.GetElementsByTagName("BITE3.TESTPARAMS").Item(0);
                this.Adc3mux = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "Adc3mux"));
                this.Isource = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "Isource"));
                this.Ilevel = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "Ilevel"));
                this.IGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "IGainIndex"));
                this.VGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "VGainIndex"));
                this.DCVGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "DCVGainIndex"));
                this.DCVAttenIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "DCVAttenIndex"));
                this.EIGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "EIGainIndex"));
                this.Filters = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "Filters"));
                this.ACBypass = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "ACBypass"));
                this.CounterScale = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "CounterScale"));
                this.CounterCount = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "CounterCount"));
                this.DACZero = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "DACZero"));
                this.Freq0 = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Freq0"));
                this.Freq1 = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Freq1"));
                this.Freq2 = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Freq2"));
                this.Freq3 = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Freq3"));
                this.Freq4 = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Freq4"));
                this.SampleCount = Convert.ToInt32(clsXMLUtil.xmlReadElement(lobjNode, "SampleCount"));
                this.Amplitude = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Amplitude"));
                this.Offset = Convert.ToSingle(clsXMLUtil.xmlReadElement(lobjNode, "Offset"));
                this.SampleFreq = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "SampleFreq"));
                this.SoakTime = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "SoakTime"));
                this.TPFlags = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "TPFlags"));
                this.WaveNum = Convert.ToUInt16(clsXMLUtil.xmlReadElement(lobjNode, "WaveNum"));
                this.CT_ID = Convert.ToByte(clsXMLUtil.xmlReadElement(lobjNode, "CT_ID"));
                this.LS_ID = Convert.ToByte(clsXMLUtil.xmlReadElement(lobjNode, "LS_ID"));
            }
        }

        /// <summary>
        /// Get or sets the CSV out/in
        /// </summary>
        public string CSV
        {
            get
            {
                // Produces 27 values joined by comma and space in the XML order, with no trailing
                // separator; the setter reads them back by index 0 to 26.
                string lstrReturn = "";

                lstrReturn += Adc3mux.ToString() + ", ";
                lstrReturn += Isource.ToString() + ", ";
                lstrReturn += Ilevel.ToString() + ", ";
                lstrReturn += IGainIndex.ToString() + ", ";
                lstrReturn += VGainIndex.ToString() + ", ";
                lstrReturn += DCVGainIndex.ToString() + ", ";
                lstrReturn += DCVAttenIndex.ToString() + ", ";
                lstrReturn += EIGainIndex.ToString() + ", ";
                lstrReturn += Filters.ToString() + ", ";
                lstrReturn += ACBypass.ToString() + ", ";
                lstrReturn += CounterScale.ToString() + ", ";
                lstrReturn += CounterCount.ToString() + ", ";
                lstrReturn += DACZero.ToString() + ", ";
                lstrReturn += Freq0.ToString() + ", ";
                lstrReturn += Freq1.ToString() + ", ";
                lstrReturn += Freq2.ToString() + ", ";
                lstrReturn += Freq3.ToString() + ", ";
                lstrReturn += Freq4.ToString() + ", ";
                lstrReturn += SampleCount.ToString() + ", ";
                lstrReturn += Amplitude.ToString() + ", ";
                lstrReturn += Offset.ToString() + ", ";
                lstrReturn += SampleFreq.ToString() + ", ";
                lstrReturn += SoakTime.ToString() + ", ";
                lstrReturn += TPFlags.ToString() + ", ";
                lstrReturn += WaveNum.ToString() + ", ";

                lstrReturn += CT_ID.ToString() + ", ";
                lstrReturn += LS_ID.ToString();
                
                return lstrReturn;
            }
            set
            {
                // Splits on the comma only. The leading space left on each part is accepted by the
                // numeric conversions. Fewer than 27 parts throws after the earlier fields are
                // set, and any extra parts are ignored.
                string[] larrVal;
                char[] lchDeliminator = { ',' };
                larrVal = value.Split(lchDeliminator);

                Adc3mux = Convert.ToUInt16(larrVal[0]);
                Isource = Convert.ToUInt16(larrVal[1]);
                Ilevel = Convert.ToUInt16(larrVal[2]);
                IGainIndex = Convert.ToUInt16(larrVal[3]);
                VGainIndex = Convert.ToUInt16(larrVal[4]);
                DCVGainIndex = Convert.ToUInt16(larrVal[5]);
                DCVAttenIndex = Convert.ToUInt16(larrVal[6]);
                EIGainIndex = Convert.ToUInt16(larrVal[7]);
                Filters = Convert.ToUInt16(larrVal[8]);
                ACBypass = Convert.ToUInt16(larrVal[9]);
                CounterScale = Convert.ToUInt16(larrVal[10]);
                CounterCount = Convert.ToUInt16(larrVal[11]);
                DACZero = Convert.ToUInt16(larrVal[12]);
                Freq0 = Convert.ToSingle(larrVal[13]);
                Freq1 = Convert.ToSingle(larrVal[14]);
                Freq2 = Convert.ToSingle(larrVal[15]);
                Freq3 = Convert.ToSingle(larrVal[16]);
                Freq4 = Convert.ToSingle(larrVal[17]);
                SampleCount = Convert.ToInt32(larrVal[18]);
                Amplitude = Convert.ToSingle(larrVal[19]);
                Offset = Convert.ToSingle(larrVal[20]);
                SampleFreq = Convert.ToUInt16(larrVal[21]);
                SoakTime = Convert.ToUInt16(larrVal[22]);
                TPFlags = Convert.ToUInt16(larrVal[23]);
                WaveNum = Convert.ToUInt16(larrVal[24]);
                CT_ID = Convert.ToByte(larrVal[25]);
                LS_ID = Convert.ToByte(larrVal[26]);
            }
        }

        /// <summary>
        /// Populates the binary waveform data
        /// </summary>
        public bool CreateWave(out Byte[] arrWave)
        {
            // Output layout: byte 0 is WaveNum, byte 2 a repeat count, bytes 4 and 5 the sample
            // data length in bytes, then one little-endian 16-bit DAC value per sample. Any
            // exception returns false with an empty array.
            try
            {
                float lsngValue;

                if (Freq0 > 0)
                {
                    // Samples per cycle, using integer division after Freq0 is truncated. For
                    // example, SampleFreq 800 and Freq0 50 give 16, a 38-byte array, repeat count
                    // 800/16 = 50, and length byte 32. If the interval is 0, the repeat-count
                    // division throws and false is returned.
                    ushort lintInterval = (ushort)(SampleFreq / (ushort)Freq0);
                    float lsngRad = (float)(2 * Math.PI / lintInterval);

                    arrWave = new Byte[lintInterval * 2 + 6];
                    arrWave[0] = Convert.ToByte(WaveNum);
                    arrWave[1] = 0;
                    arrWave[2] = Convert.ToByte((ushort)(SampleCount / lintInterval));
                    arrWave[3] = 0;
                    // Only the low byte holds the length here, so Convert.ToByte throws, and
                    // CreateWave returns false, once the interval exceeds 127 samples.
                    arrWave[4] = Convert.ToByte(lintInterval * 2);
                    arrWave[5] = 0;

                    bool lbyOverLimit = false;

                    for (int i = 0; i < lintInterval; i++)
                    {
                        // One sine cycle plus offset. Negative values are scaled by DACPULL and
                        // non-negative ones by DACPUSH, then shifted by DACZero (2048 by default)
                        // toward the 0 to 4095 DAC range.
                        lsngValue = (float)(Amplitude * Math.Sin(i * lsngRad) + Offset);

                        if (lsngValue < 0)
                            lsngValue = lsngValue * utility.gobjSystem.Calibration.DACPULL + DACZero;
                        else
                            lsngValue = lsngValue * utility.gobjSystem.Calibration.DACPUSH + DACZero;

                        // Values are clamped to 0..4095 and any clamping is logged once after the
                        // loop; Convert.ToUInt16 rounds to the nearest whole number.
                        if (lsngValue > 4095)
                        {
                            lsngValue = 4095;
                            lbyOverLimit = true;
                        }

                        if (lsngValue < 0)
                        {
                            lsngValue = 0;
                            lbyOverLimit = true;
                        }

                        arrWave[6 + i * 2] = Convert.ToByte(Convert.ToUInt16(lsngValue) & 0xff);
                        arrWave[6 + i * 2 + 1] = Convert.ToByte(Convert.ToUInt16(lsngValue) >> 8);

                    }

                    if (lbyOverLimit)
                        utility.LogEvent("DAC output over limits!");
                }
                else
                {
                    // DC case, when Freq0 is 0 or less: SampleCount copies of one constant level
                    // with a repeat count of 1. For example, 100 samples give length 200, stored
                    // as low byte 200 and high byte 0, in a 206-byte array.
                    arrWave = new Byte[SampleCount * 2 + 6];
                    arrWave[0] = Convert.ToByte(WaveNum);
                    arrWave[1] = 0;
                    arrWave[2] = 1;
                    arrWave[3] = 0;
                    arrWave[4] = Convert.ToByte((ushort)(SampleCount * 2) & 0xff);
                    arrWave[5] = Convert.ToByte((ushort)(SampleCount * 2) >> 8);

                    // Computed once outside the loop; the clamping inside the loop gives the same
                    // result on every pass.
                    lsngValue = (Amplitude + Offset);

                    // scale for box gain errors
                    if (lsngValue < 0)
                        lsngValue = lsngValue * utility.gobjSystem.Calibration.DACPULL + DACZero;
                    else
                        lsngValue = lsngValue * utility.gobjSystem.Calibration.DACPUSH + DACZero;

                    for (int i = 0; i < SampleCount; i++)
                    {
                        if (lsngValue > 4095)
                            lsngValue = 4095;

                        if (lsngValue < 0)
                            lsngValue = 0;

                        arrWave[6 + i * 2] = Convert.ToByte(Convert.ToUInt16(lsngValue) & 0xff);
                        arrWave[6 + i * 2 + 1] = Convert.ToByte(Convert.ToUInt16(lsngValue) >> 8);

                    }
                }

                return true;
            }
            catch
            {
                arrWave = new Byte[0];
                return false;
            }
        }

        /// <summary>
        /// Generate the waveform of 2 frequencies
        /// </summary>
        public float[] CreateWave2(float fAmpl0, float fOffs0, float fAmpl1, float fOffs1)
        {
            // Phase step per sample is 2π·Freq/SampleFreq. A Freq1 of 0 makes SampleFreq/Freq1
            // infinite and the step 0, so the second term adds only its offset. No DAC scaling or
            // clamping is applied, unlike CreateWave.
            float dx0 = (float)((2 * Math.PI) / (SampleFreq / Freq0));
            float dx1 = (float)((2 * Math.PI) / (SampleFreq / Freq1));
            float[] farrWave = new float[SampleCount];
            for(int i = 0; i < SampleCount; i++)
            {
                farrWave[i] = fAmpl0 * (float)(System.Math.Sin(i * dx0)) + fOffs0 + fAmpl1 * (float)(System.Math.Sin(i * dx1)) + fOffs1;
            }
            return farrWave;
        }
    }
}
