using System;
using System.Data;
using System.Threading;
using System.IO;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// a class to interface with the PC
	/// </summary>
	public class clsPCInterface : IDisposable
	{
		#region Private Vars
		/// <summary>
		/// Owned by this class: created in Setup and released in Dispose.
		/// </summary>
		private DallenoControl mclsControl;			// control class to communicate with the pc
		/// <summary>
		/// Held in a field so the one-shot firmware update timer stays referenced until it fires.
		/// </summary>
		private Timer mobjAsyncTimer;							// used to check the control class
		private TimerCallback cbAsync;						// callback function for the async timer
		private bool mblnDebug;										// held debug
		#endregion

		#region Constructors
		/// <summary>
		/// destroy the class
		/// </summary>
		~clsPCInterface()
		{
			this.Dispose();
		}
		#endregion

		#region Methods
		/// <summary>
		/// dispose this class
		/// 
		/// </summary>
		public void Dispose()
		{
			// Each member is set to null after it is released, so a second call, such as from the
			// finalizer after an explicit Dispose, does nothing.
			if (mclsControl != null)				mclsControl.Dispose();
			mclsControl = null;

			if (mobjAsyncTimer != null)			mobjAsyncTimer.Dispose();
			mobjAsyncTimer = null;
			cbAsync = null;
		}

		/// <summary>
		/// sets up the pc interface
		/// returns true if successful
		/// </summary>
		/// <returns></returns>
    public bool Setup(int pintPort, string pstrEncoding)
    {
      // Never throws. Returns false if the port fails to open or if anything in setup raises an
      // exception.
      try
      {
        //set up the debug variable
        mblnDebug = false;

        //set up the control class
        mclsControl = new DallenoControl();
        // Handlers are attached before the port is set up, so anything raised once it opens
        // already has a handler.
        mclsControl.ERequestWhoIsEvent += new DallenoControl.ERequestWhoIs(OnRequestWhoIs);
        mclsControl.ERequestEvent += new DallenoControl.ERequest(OnRequest);
        mclsControl.EStatusEvent += new DallenoControl.EStatus(OnStatus);

        //set it up
        if (!mclsControl.Setup(pintPort, pstrEncoding))
        {
          // On failure mclsControl stays assigned, so Dispose still releases it.
          utility.LogError("clsPCInterface.Setup", "Comport not opened");
          return false;
        }

        return true;
      }
      catch (Exception err)
      {
        utility.LogError("clsPCInterface.Setup", err.Message);
        return false;
      }
    }//Setup()

		/// <summary>
		/// opens or closes the com port
		/// 
		/// (for 2100, closes the Control com port (1) after it is opened from the ActivRoot program)
		/// </summary>
		public void TogglePort(bool pblnOpen)
		{
			try
			{
				// Does nothing before Setup. Exceptions are logged, not passed to the caller.
				if (mclsControl != null)			mclsControl.TogglePort(pblnOpen);
			}
			catch (Exception err)
			{
				utility.LogError("clsPCInterface.TogglePort",err.Message);
			}
		}//TogglePort()

		/// <summary>
		/// a debug log event
		/// </summary>
		/// <param name="pblnDebug"></param>
		public void DebugLog(bool pblnDebug)
		{
			// Kept here so the request logging in this class follows the same switch as the
			// control's own event logging.
			mblnDebug = pblnDebug;
			if (mclsControl != null)		mclsControl.LogEvents = pblnDebug;
		}//DebugLog()
		#endregion

		#region DallenoControl Events
		/// <summary>
		/// on status event
		/// </summary>
		/// <param name="pstrStatus"></param>
		private void OnStatus(string pstrStatus)
		{
			try
			{
				utility.UpdateStatus(utility.GetGlobalString(pstrStatus), false);
				// Every status, WhoIs or request from the PC counts as activity and resets the
				// activity timer.
				utility.gobjSystem.ResetActivityTimer();
			}
			catch (Exception err)
			{
				utility.LogError("clsPCInterface.OnStatus", err.Message);
			}
		}//OnStatus()

		/// <summary>
		/// OnRequestWhoIs, fills in the pstrWhoIsXML with the global instrument infomation
		/// </summary>
		/// <param name="pstrWhoIsXML"></param>
		private void OnRequestWhoIs(ref string pstrWhoIsXML)
		{
			// This handler has no catch, so an exception reaches the DallenoControl that raised
			// the event.
			if (mblnDebug) utility.LogEvent("OnRequestWhoIs");

			utility.gobjSystem.ResetActivityTimer();

			//refresh and us
			utility.gobjInfo.Refresh("", false);

			//now fill in the whole thing, just easier than to go through a function here
			pstrWhoIsXML = Utility.xmlBuildElement("VENDOR", utility.gobjInfo.Vendor);
			pstrWhoIsXML = pstrWhoIsXML + Utility.xmlBuildElement("PRODUCT", utility.gobjInfo.Product);
			pstrWhoIsXML = pstrWhoIsXML + Utility.xmlBuildElement("CATALOG", utility.gobjInfo.Catalog);
			pstrWhoIsXML = pstrWhoIsXML + Utility.xmlBuildElement("VERSION", utility.gobjInfo.InstrVersion);
			pstrWhoIsXML = pstrWhoIsXML + Utility.xmlBuildElement("SERIALNUMBER", utility.gobjInfo.SerialNumber);
			pstrWhoIsXML = pstrWhoIsXML + Utility.xmlBuildElement("DISKSPACE", utility.gobjInfo.DiskSpace.ToString());
			// The six elements are joined flat first and then wrapped once, giving HEADER around
			// VENDOR, PRODUCT, CATALOG, VERSION, SERIALNUMBER and DISKSPACE, in that order.
			pstrWhoIsXML = Utility.xmlBuildElement("HEADER", pstrWhoIsXML);
		}//OnRequestWhoIs()

		/// <summary>
		/// OnRequest
		/// </summary>
		/// <param name="pstrCmd"></param>
		/// <param name="pstrCmdData"></param>
		/// <param name="pstrRspData"></param>
		/// <returns></returns>
		private int OnRequest(DallenoControl sender, string pstrCmd, string pstrCmdData, out string pstrRspData, out bool pblnSendResponse)
		{
			//convert the pased in command to upper case and trim it for a match in all cases
			string strCmd = pstrCmd.Trim().ToUpper();

			//the file stuff
			FileInfo objFileInfo;
			StreamWriter objStream;

			//class of the string test i wish to save
			clsStringTest objStringTest;
		
			//the current version of the string tester software
			Version objVersion;
		
			//the control bytes for the FPGA
			byte bytControl=0x0;

			//starting out we require no response data
			pblnSendResponse = true;
			// By default a response with empty data is sent. Only the cases that send their own
			// reply clear pblnSendResponse.
			pstrRspData = "";

			utility.gobjSystem.ResetActivityTimer();

			// Any exception not caught inside a case comes back as
			// CONTROL_STRING_ERROR_FROM_READ_WRITE, with the exception message as the response
			// data.
			try
			{
				//log a debug event if we are expecting one
				if (mblnDebug) utility.LogEvent("OnRequest: " + pstrCmd + " - " + pstrCmdData);

				// Matching uses the trimmed upper-case form, so "data_getfile " selects
				// DATA_GETFILE.
				switch (strCmd)
				{
					case "INSTRUMENTCONFIG_GET":
						//NOTE: the pstrCmdData is not used here in the remote

						utility.UpdateStatus(utility.GetGlobalString("Sending instrument information..."), true);

						//return the response to the command
						pstrRspData = utility.gobjInfo.XMLFull;
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// Backup, save and the welcome screen update happen only if Refresh accepts
					// the data. Otherwise nothing is persisted and ERROR_COMMAND_PARAMETERS is
					// returned.
					case "INSTRUMENTCONFIG_SET":
						utility.UpdateStatus(utility.GetGlobalString("Receiving instrument settings..."), true);

						//debgging
						utility.LogEvent("Updating instrument settings from ProActiv.");

						//refresh from the host
						if (utility.gobjInfo.Refresh(pstrCmdData, false)) 
						{
							//make a backup
							utility.gobjInfo.Backup();

							//and save it to the flash drive
							utility.gobjInfo.Save();

							//update the welcome screen
							utility.gobjMain.UpdateWelcomeScreen();

							//return to the host
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
						else
						{
							//return to the host
							utility.LogEvent("Updating instrument settings from ProActiv - failed.");
							return (int)Constants.tagERROR_CODES.ERROR_COMMAND_PARAMETERS;
						}

					// When SendTestsXML succeeds, pblnSendResponse is false, so the control does
					// not send a second reply on top of the one sent by SendTestsXML.
					case "DATA_GETLIST":
						utility.UpdateStatus(utility.GetGlobalString("Sending data list..."), true);

						//now, this function will send back the response data itself
						//the reason for this is the [first time, potentially] buildup of the XML can go over
						//the 30 second timeout, therefore we need to send a response to the PC 
						//within that time frame, and save the response for later - when the 
						//system is responding a busy response message 
						if (!utility.gobjConfigStrings.SendTestsXML(sender))
						{
							//oh well, get ready to send back a response
							pstrRspData = "Failed to send data list.";
							pblnSendResponse = true;

							//and return an error
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}
						else
						{
							//we will send the response ourselves
							pstrRspData = "";
							pblnSendResponse = false;

							//return a sucess message
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}

					// The test name is trimmed. A load failure returns ERROR_COMMAND_PARAMETERS
					// and still sends the failure text as the response.
					case "DATA_GETFILE":
						utility.UpdateStatus(utility.GetGlobalString("Sending data..."), true);

						//create a class with the pased in test name, and let the class
						//do its thing in getting the XML
						objStringTest = new clsStringTest(pstrCmdData.Trim());

						//if that faileled loaded then domt continue
						if (!objStringTest.Loaded)
						{
							pstrRspData = "Failed to load the test.";
							return (int)Constants.tagERROR_CODES.ERROR_COMMAND_PARAMETERS;
						}

						//and return the XML to ProActive,
						//send back the errors 
						if (!objStringTest.SendTestXML(sender))
						{
							//oh well, get ready to send back a response
							pstrRspData = "Failed to send data.";
							pblnSendResponse = true;

							//and return an error
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}
						else
						{
							//we will send the response ourselves
							pstrRspData = "";
							pblnSendResponse = false;

							//return a sucess message
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
	
					// This case has its own catch, so parse or save errors return
					// ERROR_COMMAND_PARAMETERS with a "Failed: " message instead of the outer
					// error code.
					case "DATA_SETFILE":
						utility.UpdateStatus(utility.GetGlobalString("Receiving data..."), true);

						//declare errors 
						try
						{
							//create a new test
							objStringTest = new clsStringTest();
							objStringTest.XML = pstrCmdData.Trim(); 

							//save away this string test
							if (objStringTest.SaveStringTest(false))
							{
								//write out debug information
								utility.LogEvent("Test received from ProActiv: " + objStringTest.Site + " | " + 
									objStringTest.String + " | " + objStringTest.TestDateF);

								//we may have just overwritten a file, better update 
								pstrRspData = "";
								utility.gobjConfigStrings.RefreshAllTests();

								//return a sucess message
								return (int)Constants.tagERROR_CODES.CONTROL_OK;
							}
							else
							{
								//oh well
								pstrRspData = "Failed to save test";
								return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
							}
						}
						catch(Exception err)
						{
							utility.LogError("clsPCInterface.OnRequest.DATA_SETFILE", err.Message);
							pstrRspData = "Failed: " + err.Message;
							return (int)Constants.tagERROR_CODES.ERROR_COMMAND_PARAMETERS;
						}

					// The test list is refreshed only on a successful delete. On failure it is
					// left as it was.
					case "DATA_DELETEFILE":
						utility.UpdateStatus(utility.GetGlobalString("Deleting data..."), true);

						//try to delete the file with the pasted in name
						if (utility.DeleteFileAndEmptyParents(pstrCmdData))
						{
							utility.LogUserAction("StringTest", "Deleted " + pstrCmdData.Trim());

							//refresh our list of string tests...
							utility.gobjConfigStrings.RefreshAllTests();

							//return a sucess message
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
						else
						{
							//oh well...
							pstrRspData = "Failed to delete the test.";
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}

					// Follows the same self-send pattern as DATA_GETLIST.
					case "STRINGCONFIG_GET":
						utility.UpdateStatus(utility.GetGlobalString("Sending string configuration..."), false);

						//as before, need to do the sending ourselves
						if (!utility.gobjConfigStrings.SendAllStringsXML(sender))
						{
							//oh well, get ready to send back a response
							pstrRspData = "Failed to send string configuration.";
							pblnSendResponse = true;

							//and return an error
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}
						else
						{
							//we will send the response ourselves
							pstrRspData = "";
							pblnSendResponse = false;

							//return a sucess message
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}

					case "STRINGCONFIG_CLEAR":
						utility.UpdateStatus(utility.GetGlobalString("Clearing string configuration..."), false);

						//just clear it out, the response to the command will be generated
						//when ProActive calls back for STRINGCONFIG_GET, 
						//(it always does this after a clear)
						utility.gobjConfigStrings.ClearConfig();

						//return  sucess message
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// Always returns CONTROL_OK. An exception from the setter falls through to the
					// outer catch.
					case "STRINGCONFIG_SET":
						utility.UpdateStatus(utility.GetGlobalString("Receiving string configuration..."), false);

						//write out a log message
						utility.LogEvent("Updating string configuration from ProActiv.");

						//update the string config
						utility.gobjConfigStrings.AllStringsXML = pstrCmdData;

						//return the status as ok
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// The text is shown exactly as received, without the global string lookup the
					// other cases use.
					case "STATUS":
						//the data here is the message to display in the status bar
						utility.UpdateStatus(pstrCmdData.Trim(), false);

						//return the response to the command
						return (int)Constants.tagERROR_CODES.CONTROL_OK;
					
					// This case only reports status and returns OK.
					case "UPDATE":
						utility.UpdateStatus(utility.GetGlobalString("Receiving update..."), false);

						//return the response to the command
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// Writes a marker file at Updates\complete under gobjInfo.Location. An
					// existing marker is left alone. If the Updates folder is missing, CreateText
					// throws and the catch returns ERROR_FILE_READ_WRITE.
					case "UPDATECOMPLETE":
						try
						{
							//the signifies to that the update file has completed
							utility.LogEvent("FW update received from ProActiv.");

							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\Updates\\complete");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}

							//and we are done
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
						catch(Exception err)
						{
							//oh well
							pstrRspData = err.Message;
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}
					// The Version object only validates the format. "1.2.3" is accepted, while "1"
					// or "abc" throws and gives "Incorrect version.", so nothing is saved.
					case "FWMIN":
						try
						{
							//get the version
							objVersion = new Version(pstrCmdData.Trim());

							//write out a log entry
							utility.LogEvent("Updating FWVersionMinimum from ProActiv: " + pstrCmdData.Trim());

							//update the firmware version minimum, 
							utility.gobjInfo.FWVersionMinimum = pstrCmdData.Trim();
							utility.gobjInfo.Save();	//save it to teh flash drive as well

							//return the response to the command
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
						catch 
						{
							//oh well
							pstrRspData = "Incorrect version.";
							return (int)Constants.tagERROR_CODES.ERROR_FILE_READ_WRITE;
						}

					// Bit 0 controls updatetoshiba, bit 1 controls updatexilinx and bit 2 controls
					// donotupdate. Each marker is created when its bit is set and deleted when it
					// is clear, so the folder matches the last byte sent. For example, "5" (0x05)
					// creates updatetoshiba and donotupdate and removes updatexilinx. Data that
					// cannot be converted, such as "x" or "256", leaves 0 and removes all three
					// markers.
					case "UPDATEFIRMWARE_CONTROL":
						//if there was an error reading it this will stay 0, this will cause the default 
						//behaviour of also updateing the lattice if it is there, and any pre process 
						//shriks if there is a XSH file for the toshiba device
						bytControl = 0;

						//get the byte of control data
						try	{ bytControl = Convert.ToByte(pstrCmdData); } catch {}

						//check for a lattice or toshiba fw update
						if ((bytControl & 0x01)==0x01)
						{
							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}
						}
						else
						{
							//make sure it doesnt exist
							if (File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
								File.Delete(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
						}

						//check for a lattice or toshiba fw update
						if ((bytControl & 0x02)==0x02)
						{
							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}
						}
						else
						{
							//make sure it doesnt exist
							if (File.Exists(utility.gobjInfo.Location + "\\firmware\\updatexilinx"))
								File.Delete(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
						}

						//check for a lattice or toshiba fw update
						if ((bytControl & 0x04)==0x04)
						{
							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\donotupdate");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}
						}
						else
						{
							//make sure it doesnt exist
							if (File.Exists(utility.gobjInfo.Location + "\\firmware\\donotupdate"))
								File.Delete(utility.gobjInfo.Location + "\\firmware\\donotupdate");
						}

						//return a sucess response
						return (int)Constants.tagERROR_CODES.CONTROL_OK;
					
					// The update runs once, 1000 ms later, on a timer thread, so this call returns
					// its response first. The command data is passed as the timer state.
					case "UPDATEFIRMWARE_NOW":
						utility.LogEvent("Updating firmware from ProActiv.");

						//log an event
						utility.LogEvent("Updating firmware from ProActiv.");

						//start a async timer to try an update the firmware
						cbAsync = new TimerCallback(this.OnUpdateFirmware);
						mobjAsyncTimer = new Timer(cbAsync, pstrCmdData, 1000, System.Threading.Timeout.Infinite);
						
						//return the response to the command
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// Unlike UPDATEFIRMWARE_CONTROL, this case only creates markers for set bits.
					// It never deletes any, and it does not touch donotupdate.
					case "UPDATEFIRMWARE_RESTART":
						utility.LogEvent("Updating firmware from ProActiv (restart).");
					
						//if there was an error reading it this will stay 0, this will cause the default 
						//behaviour of also updateing the lattice if it is there, and any pre process 
						//shriks if there is a XSH file for the toshiba device
						bytControl = 0;

						//get the byte of control data
						try	{ bytControl = Convert.ToByte(pstrCmdData); } catch {}

						//check for a lattice or toshiba fw update
						if ((bytControl & 0x01)==0x01)
						{
							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}
						}

						//check for a lattice or toshiba fw update
						if ((bytControl & 0x02)==0x02)
						{
							//create the file, just touching it will do
							objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
							if (!objFileInfo.Exists)
							{
								//write the file out
								objStream = objFileInfo.CreateText();
								objStream.Write(" ");
								objStream.Close();
							}
						}

						// Shutdown is called before the response is returned.
						utility.Shutdown();

						//return a sucess response
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					case "SHUTDOWN":
						//log an event
						utility.LogEvent("Updating firmware from ProActiv (restart).");

						//shutdown
						utility.Shutdown();

						//return the response to the command
						return (int)Constants.tagERROR_CODES.CONTROL_OK;

					// The data must be a decimal number from 0 to 255. Anything else, such as
					// "0x10" or "300", returns ERROR_COMMAND_PARAMETERS with the conversion
					// message.
					case "REGISTER_WRITE":
						try 
						{
							//get the value
							utility.gobjSystem.SetRegister(Convert.ToByte(pstrCmdData));

							//return the response to the command
							return (int)Constants.tagERROR_CODES.CONTROL_OK;
						}
						catch (Exception err)
						{
							//oh well
							pstrRspData = err.Message;
							return (int)Constants.tagERROR_CODES.ERROR_COMMAND_PARAMETERS;
						}
		
					default:
						//return an error, so that the PC will try the command over 
						pstrRspData = "Command not recognized";
						return (int)Constants.tagERROR_CODES.ERROR_UNRECOGNIZED_COMMAND;

				}//switch
			}
			catch(Exception err)
			{
				//write out the command information
				utility.LogError("clsPCInterface.OnRequest", err.Message + " - " + pstrCmd + " ; " + pstrCmdData);

				//the error responce is to send back the error message, do that for all
				//cases now
				pstrRspData = err.Message;
				return (int)Constants.tagERROR_CODES.CONTROL_STRING_ERROR_FROM_READ_WRITE;
			}
		}//OnRequest()

		/// <summary>
		/// tries to update the firmware
		/// </summary>
		/// <param name="state"></param>
		private void OnUpdateFirmware(Object state)
		{
      // Runs on the timer thread. Exceptions are logged rather than let out of the callback.
      try
      {
        //the bits of control data for the update of a firmware device
        byte bytControl = 0x03;

        // Defaults to 0x03, unlike the 0 used by the command cases, so empty or unconvertible data
        // updates both devices.
        try { bytControl = Convert.ToByte((string)state); }
        catch { }

        //pass on to the toshiba class to update the firmware routine
        utility.UpdateStatus(utility.GetGlobalString("Attempting to update firmware..."), true);
        // Bit 0 goes to the first argument and bit 1 to the second. For example, "2" updates only
        // the second device.
        utility.gobjSystem.Toshiba.UpdateFirmware((bytControl & 0x01) == 0x01, (bytControl & 0x02) == 0x02);
        // Clears the status text once UpdateFirmware returns.
        utility.UpdateStatus("", true);
      }
      catch (Exception err)
      {
        utility.LogError("clsPCInterface.OnUpdateFirmware", err.Message);
      }
    }//OnUpdateFirmware()
		#endregion
  } //End clsPCInterface
}//end namespace Dalleno.CE.BITE3
