/*
 * Manages the unit's hardware links: a serial channel to an internal processor, a PC-facing serial
 * interface, a control register for power, backlight and keypad lines, and calibration data. The
 * constructor builds the register, calibration and controller objects and starts a 30-second
 * watchdog. IniComms must then be called to open both ports and bring the internal processor up.
 * SendCMD and SendBinaryCMD send a command and, when asked, pump the message loop until the
 * processor IO's response event sets a shared flag or a timeout timer fires. The watchdog runs
 * periodic battery checks and an inactivity power-off, and comm-port activity events reset the
 * inactivity clock.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dalleno.CE.DeviceIO;
using Dalleno.CE.Control;

namespace Bite3
{
	public class clsSystem : IDisposable
    {
        public clsCalibration Calibration;
		/// <summary>
		/// Controller object that is given this instance and receives every response and status
		/// message arriving on the internal channel.
		/// </summary>
		public clsInternalController Toshiba;

		/// <summary>
		/// Null until PrepareInternalComms runs and again after CloseInternalComms; SendCMD and
		/// SendBinaryCMD refuse to send while it is null.
		/// </summary>
		public clsInterProcIO mobjProcessorIO;
		public clsControlRegister mobjControlRegister;
		private clsPCInterface mobjPCInterface;
        private clsCommPortPassthrough mobjPassThrough;

		/// <summary>
		/// Command currently awaiting a reply, handed to Toshiba.ProcessResponse so the reply can
		/// be matched; it is cleared after each response and at the end of each send.
		/// </summary>
		private string mstrLastCMD;
		/// <summary>
		/// Set by ProcessResponse when the response event is raised and polled by the send loops;
		/// it is reset before and after each send.
		/// </summary>
		private bool mblnResponseReceived;
		/// <summary>
		/// Set only by the per-send timeout timer callback and reset at the start of each send.
		/// </summary>
		private bool mblnTimeOut;
		/// <summary>
		/// Per-send timeout timer, created only when a send waits for a response and disposed when
		/// the wait ends.
		/// </summary>
		private System.Threading.Timer mobjTimer;
		private System.Threading.TimerCallback tTimeout;
		
		private System.Threading.Timer mobjWatchdogTimer;
        private System.Threading.TimerCallback tWatchdog;

		/// <summary>
		/// Result of the last PrepareInternalComms; it is also false when the donotopenic marker
		/// file is present.
		/// </summary>
		public bool InternalCommsOK;
		public bool ExternalCommsOK;

        /// <summary>
        /// Time of the last comm-port activity; the watchdog measures inactivity from here to
        /// decide on automatic power-off.
        /// </summary>
        private DateTime mdatSuspendTimer;
        private DateTime mdatBatteryTimer;
        
        /// <summary>
        /// Seconds between battery checks. Because the watchdog ticks every 30 s, the default of
        /// 600 fires on the first tick at or after ten minutes.
        /// </summary>
        public int mintBattCheckFreq;

        public bool mbContinuous;
        public bool mbLogVT;
        /// <summary>
        /// While true, the watchdog skips both battery checks and automatic power-off.
        /// </summary>
        public bool mbMeasureMode;
        public bool mbLogTest;
        public bool mbLogData;
        public bool mbLogTestAll;

		/// <summary>
		/// Reason for the last SendCMD or SendBinaryCMD failure, cleared at the start of each call.
		/// </summary>
		public string ErrorStr;

		#region Constructor

		/// <summary>
		/// Exceptions are logged and not rethrown, so a failure part way leaves the later fields
		/// null, including the watchdog timer.
		/// </summary>
		public clsSystem()
		{
			try
			{

                this.mstrLastCMD = "";
                this.mdatSuspendTimer = DateTime.Now;
                this.mdatBatteryTimer = DateTime.Now;
                this.mintBattCheckFreq = 600;

                this.mbContinuous = false;
                this.mbLogVT = false;
                this.mbMeasureMode = false;
                this.mbLogTest = false;
                this.mbLogData = false;
                this.mbLogTestAll = false;

				this.mobjControlRegister = new clsControlRegister();
                // Lets pending window messages be processed between the slower setup steps.
                Application.DoEvents();

                this.Calibration = new clsCalibration();
                this.Calibration.SetupCalibration();
                
                this.Toshiba = new clsInternalController(this);
                // Both comm-port classes raise a static activity event, so traffic on a port of
                // either kind postpones automatic power-off.
                Dalleno.CE.Control.clsCommPort.EActivity += new Dalleno.CE.Control.clsCommPort.CommPortActivity(this.ResetActivityTimer);
				Dalleno.CE.DeviceIO.clsCommPort.EActivity += new Dalleno.CE.DeviceIO.clsCommPort.CommPortActivity(this.ResetActivityTimer);

                this.mblnResponseReceived = false;
                this.mblnTimeOut = false;
                this.tTimeout = new System.Threading.TimerCallback(this.OnTimerTimeout);				
				this.tWatchdog = new System.Threading.TimerCallback(this.OnTimerWatchdog);
				// First fires after 30 s and then every 30 s on a thread-pool thread, which sets
				// the granularity of the battery and suspend checks.
				this.mobjWatchdogTimer = new System.Threading.Timer(this.tWatchdog, null, 30000, 30000);
  
			    Application.DoEvents();
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.Ctor", ex.Message);
			}
		}

        /// <summary>
        /// Opens the internal channel, then the external one. A failure of either sets FatalError
        /// with a status message but does not stop the other step. Only when the internal channel
        /// opened is the processor switched to operational and its protocol initialised; if the
        /// controller then reports not OK, the processor is switched off through the control
        /// register.
        /// </summary>
        public void IniComms()
        {
            try
            {
                this.PrepareInternalComms();
                Application.DoEvents();
                if (!this.InternalCommsOK)
                {
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(99, "Could not open the internal communication channel (COM" + utility.gobjInfo.COMInternal.ToString() + ").");
                }
 
                this.PrepareExternalComms();				
                Application.DoEvents();
                if (!this.ExternalCommsOK)
                {				
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(80, "Could not open the external communication channel (COM" + utility.gobjInfo.COMPC.ToString() + ").");
                }

                if (this.InternalCommsOK)
                {
                    this.mobjControlRegister.ToshibaOperational();
                    this.Toshiba.InitializeInternalComms(false);
                    Application.DoEvents();
                    if (this.Toshiba.IsOK)
                    {
                        Application.DoEvents();
                    }
                    else
                    {
                        this.mobjControlRegister.ToshibaOff();
                    }
                }                
            }
            catch (Exception ex)
            {
                utility.LogError("clsSystem.IniComms", ex.Message);
            }
        }    

		~clsSystem()
		{
			this.Dispose();
		}

		/// <summary>
		/// Disposes both serial wrappers and both timers and drops references to the other parts;
		/// null checks let a second call pass without error.
		/// </summary>
		public void Dispose()
		{
			try
			{				
				if (this.mobjProcessorIO != null)
				{
					this.mobjProcessorIO.Dispose();
				}

				if (this.mobjPCInterface != null)
				{
					this.mobjPCInterface.Dispose();
				}

                this.mobjProcessorIO = null;
                this.mobjPCInterface = null;
                this.mobjControlRegister = null;
                this.Calibration = null;
                this.Toshiba = null;

                if(this.mobjTimer != null)
                {
                    this.mobjTimer.Dispose();
                }

                if (this.mobjWatchdogTimer != null)
                {
                    this.mobjWatchdogTimer.Dispose();
                }
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.Dispose", ex.Message);
			}
		}
		#endregion

		#region Communications

		/// <summary>
		/// Builds a new IO object on every call. Callers that reopen the channel close the old one
		/// first, as ResetToshiba does. Response and status handlers are attached only when Setup
		/// succeeds, so a failed open delivers no events.
		/// </summary>
		public void PrepareInternalComms()
		{
			try
			{				
                mobjProcessorIO = new clsInterProcIO();
				mobjProcessorIO.Debug = utility.gobjInfo.TraceMode;
				mobjProcessorIO.Trace = utility.gobjInfo.TraceMode;

                // A file named donotopenic in the application folder forces InternalCommsOK to
                // false without touching the port.
                if (System.IO.File.Exists(utility.gobjInfo.Location + "\\donotopenic"))
                {
                    InternalCommsOK = false;
                }
                else
                {
                    InternalCommsOK = mobjProcessorIO.Setup(utility.gobjInfo.COMInternal);
                    if (InternalCommsOK)
                    {
                        mobjProcessorIO.EResponseAvailable += new clsInterProcIO.ResponseAvailable(this.ProcessResponse);
                        mobjProcessorIO.EStatusAvailable += new clsInterProcIO.StatusAvailable(this.ProcessStatus);
                    }
                }

			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.PrepareInternalComms", ex.Message);
			}

		}

		public void CloseInternalComms()
		{
			if(this.mobjProcessorIO != null)
			{
                this.mobjProcessorIO.Dispose();
			}
            this.mobjProcessorIO = null;
		}

		/// <summary>
		/// Acts only while no PC interface exists, so a repeated call keeps the current port and
		/// leaves ExternalCommsOK as it was. CloseExternalComms must run first to reopen the port.
		/// </summary>
		public void PrepareExternalComms()
		{
			try
			{
                if (this.mobjPCInterface == null)
                {
                    this.mobjPCInterface = new clsPCInterface();
                    Application.DoEvents();

                    if (System.IO.File.Exists(utility.gobjInfo.Location + "\\donotopenpc"))
                    {
                        ExternalCommsOK = false;
                    }
                    else
                    {
                        ExternalCommsOK = this.mobjPCInterface.Setup(utility.gobjInfo.COMPC, utility.gobjInfo.COMEncoding);
                    }
                }
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.PrepareExternalComms", ex.Message);
			}

		}

		public void CloseExternalComms()
		{
            if (this.mobjPCInterface != null)
            {
                this.mobjPCInterface.Dispose();
            }
            this.mobjPCInterface = null;
		}

		/// <summary>
		/// Turns the port off without disposing the interface, so EnableExternalComms can turn it
		/// back on.
		/// </summary>
		public void DisableExternalComms()
		{
			if (this.mobjPCInterface != null)
			{
				this.mobjPCInterface.TogglePort(false);
			}
		}

		public void EnableExternalComms()
		{
			if (this.mobjPCInterface != null)
			{
				this.mobjPCInterface.TogglePort(true);
			}
		}

		public void PCInterfaceDebug(bool pblnDebug)
		{
			if (this.mobjPCInterface != null)
			{
				this.mobjPCInterface.DebugLog(pblnDebug);
			}
		}

		/// <summary>
		/// Called from comm-port activity events, possibly on other threads; it only stores the
		/// current time for the watchdog.
		/// </summary>
		public void ResetActivityTimer()
		{
			this.mdatSuspendTimer = System.DateTime.Now;
		}

		/// <summary>
		/// Both channels are closed first so the pass-through object can open the same two ports.
		/// While it is active, SendCMD fails because the processor IO is null. Returns whether the
		/// pass-through reports itself opened.
		/// </summary>
		public bool PassThroughModeOn()
		{
			try
			{
                this.CloseExternalComms();
                this.CloseInternalComms();
                this.mobjPassThrough = new clsCommPortPassthrough(utility.gobjInfo.COMPC, utility.gobjInfo.COMInternal);
                this.mobjPassThrough.Open();
                return this.mobjPassThrough.Opened;
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.PassThroughModeOn", ex.Message);
                return false;
			}
		}

		/// <summary>
		/// Reopens the external and internal channels but does not rerun
		/// Toshiba.InitializeInternalComms, unlike IniComms.
		/// </summary>
		public void PassThroughModeOff()
		{
			try
			{
                if (this.mobjPassThrough != null)
                {
                    this.mobjPassThrough.Dispose();
                }
                this.mobjPassThrough = null;
				this.PrepareExternalComms();
				this.PrepareInternalComms();
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.PassThroughModeOff", ex.Message);
			}
		}

		/// <summary>
		/// The finally block releases a waiting send loop even if the controller throws while
		/// handling the reply; that exception still propagates to the code that raised the event.
		/// </summary>
		private void ProcessResponse(int pintEC, string pstrData)
		{
			try
			{
				Toshiba.ProcessResponse(this.mstrLastCMD, pintEC, pstrData);
				if (utility.gobjInfo.DebugMode)
				{
					utility.LogEvent("RSP received: " + pintEC.ToString() + ", " + pstrData);
				}
			}
			finally
			{
				this.mblnResponseReceived = true;
                this.mstrLastCMD = "";
			}
		}

		/// <summary>
		/// Status messages are forwarded without touching the send flags, so they never end a wait.
		/// </summary>
		private void ProcessStatus(string pstrData)
		{
			Toshiba.ProcessStatus(pstrData);
		}
		
        private void OnTimerTimeout(object state)
		{
			mblnTimeOut = true;
		}

        #endregion

        #region Power/Boot
        /// <summary>
        /// Turns off both backlight channels selected by the second argument, then asks the OS for
        /// a power-state change with the flag shown in hex on that line.
        /// </summary>
        public void PowerSuspend()
        {
            mobjControlRegister.Backlight(false, true);
            mobjControlRegister.Backlight(false, false);
            CEAPI.SetSystemPowerState(null, 2097152, 0); //0x00200000
        }

        /// <summary>
        /// Never returns: after shutting the channels and setting the clean-reboot flag, the
        /// finally block waits 500 ms, switches the processor off and loops forever, even if an
        /// earlier step threw. The watchdog timer is disposed first so it cannot call this again.
        /// </summary>
        public void PowerOff()
        {
            try
            {
                if (this.mobjWatchdogTimer != null)
                {
                    this.mobjWatchdogTimer.Dispose();
                }


                clsDirectIO io = new clsDirectIO((ushort)0x184);
                io.WriteByte(0xFF);
                io = null;

                //switch off the LCD power before we close the port
                mobjControlRegister.LCDControl(false); 

                this.CloseExternalComms();
                this.CloseInternalComms();
                CEAPI.SetCleanRebootFlag();
            }
            finally
            {
                System.Threading.Thread.Sleep(500);
                mobjControlRegister.ToshibaOff();
                while (true) ;
            }
        }
        #endregion

        #region Front Panel

        /// <summary>
        /// Only the backlight channel selected by a true second argument is changed.
        /// </summary>
        public void BacklightControl(bool pblnState)
		{
			try
			{
				mobjControlRegister.Backlight(pblnState, true);
			}
			catch (Exception ex)
			{
				utility.LogError("clsSystem.BacklightControl", ex.Message);
			}
		}

		public void KeypadControl(bool pblnState)
		{
			try
			{
				mobjControlRegister.Keypad(pblnState);
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.KeypadControl", ex.Message);
			}
		}

		/// <summary>
		/// No exception handling, so a failure of the control register reaches the caller.
		/// </summary>
		public void SetRegister(byte pbytValue)
		{
			mobjControlRegister.SetRegister(pbytValue);
		}

        #endregion

        #region Processor

		/// <summary>
		/// Stops the internal channel, sets the Updating state and puts the processor in downloader
		/// mode, then writes sections 0 to 4 through WriteHex20FileToROM. Whatever the outcome, it
		/// restores operational mode and reopens the channel. It returns true only if every section
		/// returned 0.
		/// </summary>
		public bool UpdateToshiba(string pstrFileName, bool pblnDebug)
		{
			try
			{
				if(this.mobjProcessorIO != null)
				{
					this.mobjProcessorIO.Dispose();
				}
                utility.gobjInfo.SystemState = enuSystemState.Updating;
				mobjControlRegister.ToshibaDownloader();

				uint intReturn;
                bool blnOK;

				string strReturn = "";
                for (byte z = 0; z < 5; z++)
				{
					intReturn = CEAPI.WriteHex20FileToROM(z);
                    if (utility.gfrmSplash != null)
                        utility.gfrmSplash.update_ProgressBar();
					// A return of 101 retries the same section with no limit: for example, z=2
					// returning 101 becomes 1, and the loop increment brings it back to 2. The
					// progress bar advances on every attempt, including retries.
					if (intReturn == 101)
					{
						z -= 1;
					}
					else if (intReturn != 0)
					{
						strReturn = "WriteHex20FileToROM() error code: " + intReturn.ToString();
						break;
					}
				}
    
                if (strReturn != "")
				{
					blnOK = false;
					utility.LogError("clsSystem.UpdateToshiba", "Failed: " + strReturn);
				}
				else
				{
					blnOK = true;
				}

				mobjControlRegister.ToshibaOperational();
                this.PrepareInternalComms();
				if (!this.InternalCommsOK)
				{
                    utility.gobjInfo.SystemState = enuSystemState.FatalError;
                    utility.gobjInfo.AddStatusMessage(99, "Could not open the communication channel to the internal processor (COM" + utility.gobjInfo.COMInternal.ToString() + ").");
				}

				return blnOK;
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.UpdateToshiba", ex.Message);
                return false;
			}
		}

		/// <summary>
		/// Closes the channel, forces a collection, restarts the processor in operational mode and
		/// reinitialises the protocol. The result reflects only whether the port reopened, not
		/// Toshiba.IsOK.
		/// </summary>
		public bool ResetToshiba()
		{
			try
			{
				this.CloseInternalComms();
				System.GC.Collect();
                mobjControlRegister.ToshibaOperational();
                this.PrepareInternalComms();
				Toshiba.InitializeInternalComms(false);
				return this.InternalCommsOK;
			}
			catch(Exception ex)
			{
				utility.LogError("clsSystem.ResetToshiba", ex.Message);
                return false;
			}
		}

        /// <summary>
        /// Same sequence as ResetToshiba, but leaves the processor in downloader mode.
        /// </summary>
        public bool ResetToshibaBoot()
        {
            try
            {
                this.CloseInternalComms();
                System.GC.Collect();
                mobjControlRegister.ToshibaDownloader();
                this.PrepareInternalComms();
                Toshiba.InitializeInternalComms(false);
                return this.InternalCommsOK;
            }
            catch (Exception ex)
            {
                utility.LogError("clsSystem.ResetToshibaBoot", ex.Message);
                return false;
            }
        }

        #endregion

        public void SetTrace(bool pblnOn)
		{
			if (mobjProcessorIO != null)
			{
				mobjProcessorIO.Debug = pblnOn;
				mobjProcessorIO.Trace = pblnOn;
			}

			if (mobjPCInterface != null)
			{
				mobjPCInterface.DebugLog(pblnOn);
			}
		}

        /// <summary>
        /// Sends a text command and, when pblnWaitForResponse is set, blocks while pumping window
        /// messages until ProcessResponse sets the flag or the timeout timer fires. The timer's 120
        /// s or 60 s is separate from pintTimeOut, which only goes to the IO layer. For example, a
        /// wait with pintBytesToExpect 0 and no reply ends at 60 s, returning false with the
        /// timeout ErrorStr. All state is shared with SendBinaryCMD, so only one send may be in
        /// progress at a time.
        /// </summary>
        public bool SendCMD(string pstrCMD, string pstrParams, uint pintTimeOut, uint pintBytesToExpect, bool pblnWaitForResponse)
        {            
            this.ErrorStr = "";

            if ((mobjProcessorIO == null) || (!this.InternalCommsOK))
			{
                this.ErrorStr = "SendCMD() is not working";
                return false;
			}

            this.mblnTimeOut = false;
            this.mblnResponseReceived = false;

            if (pblnWaitForResponse)
            {
                if (pintBytesToExpect > 0)
                {
                    // The period is never reached, because the timer is disposed as soon as the
                    // wait ends.
                    this.mobjTimer = new System.Threading.Timer(this.tTimeout, null, 120000, 2 * 120000);  //double timeout for RPD's
                }
                else
                {
                    this.mobjTimer = new System.Threading.Timer(this.tTimeout, null, 60000, 2 * 60000);
                }
            }

			this.mstrLastCMD = pstrCMD;

			byte bytErr;

            // Without a wait this returns true as soon as the command is sent. Since mstrLastCMD
            // is then cleared, a reply arriving later reaches the controller with an empty
            // command.
            if (mobjProcessorIO.SendCommand(pstrCMD, pstrParams, out bytErr, pintTimeOut, pintBytesToExpect, pblnWaitForResponse))
            {
                if (pblnWaitForResponse)
                {
                    while ((!this.mblnResponseReceived) && (!this.mblnTimeOut)) Application.DoEvents();
                }
				// The field is not cleared after disposal, so a later send that does not wait
				// disposes the old timer again, which has no further effect.
				if(this.mobjTimer != null)
				{
                    this.mobjTimer.Dispose();
				}
                this.mblnResponseReceived = false;
				this.mstrLastCMD = "";

                if (this.mblnTimeOut)
				{
                    this.ErrorStr = "SendCMD() mblnTimeout";
                    return false;
				}
				else
				{
                    return true;
				}
			}
            else
            {
				if(this.mobjTimer != null)
				{
					this.mobjTimer.Dispose();
				}
                this.mblnResponseReceived = false;
				this.mstrLastCMD = "";

                this.ErrorStr = "SendCMD() error code: " + bytErr.ToString();
                return false;
            }
        }


        /// <summary>
        /// Same flow, flags and timeout rules as SendCMD, but sends a byte payload through
        /// SendBinaryCommand.
        /// </summary>
        public bool SendBinaryCMD(string pstrCMD, byte[]arrData, uint pintTimeOut, uint pintBytesToExpect, bool pblnWaitForResponse)
        {
            this.ErrorStr = "";

            if ((mobjProcessorIO == null) || (!this.InternalCommsOK))
            {
                this.ErrorStr = "SendBinaryCMD() is not working";
                return false;
            }

            this.mblnTimeOut = false;
            this.mblnResponseReceived = false;

            if (pblnWaitForResponse)
            {
                if (pintBytesToExpect > 0)
                {
                    this.mobjTimer = new System.Threading.Timer(this.tTimeout, null, 120000, 2 * 120000);  //double timeout for RPD's
                }
                else
                {
                    this.mobjTimer = new System.Threading.Timer(this.tTimeout, null, 60000, 2 * 60000);
                }
            }

            this.mstrLastCMD = pstrCMD;

            byte bytErr;

            if (mobjProcessorIO.SendBinaryCommand(pstrCMD, arrData, out bytErr, pintTimeOut, pintBytesToExpect, pblnWaitForResponse))
            {
                if (pblnWaitForResponse)
                {
                    while ((!this.mblnResponseReceived) && (!this.mblnTimeOut)) Application.DoEvents();
                }
                if (this.mobjTimer != null)
                {
                    this.mobjTimer.Dispose();
                }
                this.mblnResponseReceived = false;
                this.mstrLastCMD = "";

                if (this.mblnTimeOut)
                {
                    this.ErrorStr = "SendBinaryCmd() mblnTimeout";
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (this.mobjTimer != null)
                {
                    this.mobjTimer.Dispose();
                }
                this.mblnResponseReceived = false;
                this.mstrLastCMD = "";

                this.ErrorStr = "SendBinaryCmd() error code: " + bytErr.ToString();
                return false;
            }
        }

        #region Utility

        /// <summary>
        /// Runs on a thread-pool thread. Invoke marshals the status-expiry check onto the main
        /// form's thread, and this thread waits for it to finish.
        /// </summary>
        public void OnTimerWatchdog(object state)
        {
            DateTime datNow;

            if (utility.gobjMain != null)
            {
                utility.gobjMain.Invoke(utility.gobjMain.CheckStatusExpire);
            }

            datNow = DateTime.Now;
            // Dividing ticks by 10,000,000 gives whole seconds. With the default 600, a tick 630 s
            // after the last check runs a new one. The timestamp is reset even in measure mode, so
            // a skipped check waits a full period again.
            if (((datNow.Ticks - mdatBatteryTimer.Ticks) / 10000000) >= this.mintBattCheckFreq)
            {
                this.mdatBatteryTimer = DateTime.Now;

                if (!this.mbMeasureMode)
                {
                    this.Toshiba.CheckBatteryStatus();
                }
            }

            // The suspend list is indexed by SuspendSeconds and its entry is read as seconds; a
            // value of 0 or less disables automatic power-off. With 300 and the last activity 310
            // s ago, PowerOff runs; it never returns and so holds this thread.
            if (System.Convert.ToInt32(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]) > 0)
            {
                if (((System.DateTime.Now.Ticks - mdatSuspendTimer.Ticks) / 10000000) >= System.Convert.ToInt32(utility.gobjInfo.mcolSuspendItems[utility.gobjInfo.SuspendSeconds]))
                {
                    this.mdatSuspendTimer = System.DateTime.Now;
                    if (!this.mbMeasureMode)
                    {
                        this.PowerOff();
                    }
                }
            }
        }

        #endregion
	}
}
