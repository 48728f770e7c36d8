/*
 * Serves a PC link by creating a DallenoControl on a port, hooking its who-is, request and status
 * events, and answering each one by reading or changing instrument state held in the static
 * utility objects. OnRequest dispatches incoming commands by name and returns an eRspStatus code
 * plus response text. It can suppress the standard reply when a handler has already streamed data
 * through the sender. TogglePort and DebugLog only reach the control after Setup has created it.
 * The firmware-now command runs later on a one-shot timer, so its request returns first.
 */
using System;
using System.IO;

using Dalleno.CE.Control;

namespace Bite3
{
	public class clsPCInterface : IDisposable
	{
		/// <summary>
		/// Null until Setup runs; TogglePort and DebugLog skip the control while it is null.
		/// </summary>
		private DallenoControl mclsControl = null;
		/// <summary>
		/// Held in a field so the one-shot timer stays referenced until it fires and can be
		/// released in Dispose.
		/// </summary>
		private System.Threading.Timer mobjAsyncTimer = null;
		private System.Threading.TimerCallback cbAsync = null;
		/// <summary>
		/// Gates event logging in the request handlers; Setup resets it to false.
		/// </summary>
		private bool mblnDebug = false;

		~clsPCInterface()
		{
			Dispose();
		}

		/// <summary>
		/// Each field is set to null after it is released, so a second call, such as from the
		/// finalizer, finds nothing left to dispose.
		/// </summary>
		public void Dispose()
		{
			if(mclsControl != null)
			{
				mclsControl.Dispose();
			}
			mclsControl = null;

			if(mobjAsyncTimer != null)
				mobjAsyncTimer.Dispose();
			mobjAsyncTimer = null;

			cbAsync = null;
		}

		public bool Setup(int pintPort, string pstrEncoding)
		{
			try
			{
				mblnDebug = false;

				// Handlers are attached before mclsControl.Setup runs, so they are in place when
				// it returns. Setup clears mblnDebug but does not set LogEvents, so call DebugLog
				// afterwards to enable logging on the new control.
				mclsControl = new DallenoControl();
				mclsControl.ERequestWhoIsEvent += new Dalleno.CE.Control.DallenoControl.ERequestWhoIs(OnRequestWhoIs);
				mclsControl.ERequestEvent += new Dalleno.CE.Control.DallenoControl.ERequest(OnRequest);
				mclsControl.EStatusEvent += new Dalleno.CE.Control.DallenoControl.EStatus(OnStatus);

				// A false result logs "Comport not opened" and returns false, while mclsControl
				// still holds the control so Dispose can release it.
				if(!mclsControl.Setup(pintPort, pstrEncoding))
				{
					utility.LogError("clsPCInterface.Setup", "Comport not opened");
					return false;
				}
				return true;
			}
			catch(Exception e)
			{
				utility.LogError("clsPCInterface.Setup", e.Message);
				return false;
			}
		}

		public void TogglePort(bool pblnOpen)
		{
			try
			{
				if(mclsControl != null)
				{
					mclsControl.TogglePort(pblnOpen);
				}
			}
			catch(Exception e)
			{
				utility.LogError("clsPCInterface.TogglePort", e.Message);
			}
		}

		public void DebugLog(bool pblnDebug)
		{
			mblnDebug = pblnDebug;

			if(mclsControl != null)
			{
				mclsControl.LogEvents = pblnDebug;
			}
		}

		private void OnStatus(string pstrStatus)
		{
			try
			{
				// The status text goes through GetGlobalString before it is displayed, and each
				// status event counts as activity.
				utility.UpdateStatus(utility.GetGlobalString(pstrStatus), false);
				utility.gobjSystem.ResetActivityTimer();
			}
			catch(Exception e)
			{
				utility.LogError("clsPCInterface.OnStatus", e.Message);
			}
		}

		private void OnRequestWhoIs(ref string pstrWhoIsXML)
		{
			if(mblnDebug)
			{
				utility.LogEvent("OnRequestWhoIs");
			}

			utility.gobjSystem.ResetActivityTimer();
			utility.gobjInfo.Refresh("", false);

				
			// The reply is six sibling elements wrapped in one HEADER element. They are built with
			// the control library's xmlBuildElement, not clsXMLUtil.
			pstrWhoIsXML = Dalleno.CE.Control.Utility.xmlBuildElement("VENDOR",utility.gobjInfo.Vendor);
			pstrWhoIsXML = pstrWhoIsXML + Dalleno.CE.Control.Utility.xmlBuildElement("PRODUCT",utility.gobjInfo.Product);
			pstrWhoIsXML = pstrWhoIsXML + Dalleno.CE.Control.Utility.xmlBuildElement("CATALOG",utility.gobjInfo.Catalog);
			pstrWhoIsXML = pstrWhoIsXML + Dalleno.CE.Control.Utility.xmlBuildElement("VERSION",utility.gobjInfo.InstrVersion);
			pstrWhoIsXML = pstrWhoIsXML + Dalleno.CE.Control.Utility.xmlBuildElement("SERIALNUMBER",utility.gobjInfo.SerialNumber);
			pstrWhoIsXML = pstrWhoIsXML + Dalleno.CE.Control.Utility.xmlBuildElement("DISKSPACE",utility.gobjInfo.DiskSpace.ToString());

			pstrWhoIsXML = Dalleno.CE.Control.Utility.xmlBuildElement("HEADER",pstrWhoIsXML);
		}

		private int OnRequest(Dalleno.CE.Control.DallenoControl sender, string pstrCmd, string pstrCmdData, out string pstrRspData, out bool pblnSendResponse)
		{
			// By default a reply is sent with empty text. Each case overrides these values and
			// returns its own eRspStatus code. Any exception not caught inside a case is logged
			// with the command and data, and returns FAILURE_UNKNOWN with its message.
			pblnSendResponse = true;
			pstrRspData = "";

			utility.gobjSystem.ResetActivityTimer();

			try 
			{
				if(mblnDebug)
				{
					utility.LogEvent("OnRequest: " + pstrCmd + " - " + pstrCmdData);
				}

				// Matching ignores surrounding spaces and case: " data_getfile " selects
				// DATA_GETFILE. A null command throws here and ends in FAILURE_UNKNOWN.
				switch(pstrCmd.Trim().ToUpper())
				{
					case "INSTRUMENTCONFIG_GET":
                        utility.UpdateStatus(utility.GetGlobalString("Sending instrument information..."), true);
						pstrRspData = utility.gobjInfo.XMLFull;

						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "INSTRUMENTCONFIG_SET":
                        utility.UpdateStatus(utility.GetGlobalString("Receiving instrument settings..."), true);
						utility.LogEvent("Updating instrument settings from ProActiv.");
						// Only when Refresh accepts the data is it backed up and saved, and the
						// home screen shown through gobjMain.Invoke.
						if(utility.gobjInfo.Refresh(pstrCmdData, false))
						{
							utility.gobjInfo.Backup();
							utility.gobjInfo.Save();						
							utility.gobjMain.Invoke(utility.gobjMain.HomeScreen);
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						utility.LogEvent("Updating instrument settings from ProActiv - failed.");
						return (int)DallenoControl.eRspStatus.FAILURE;
					case "DATA_GETLIST":
                        utility.UpdateStatus(utility.GetGlobalString("Sending data list..."), true);
						// On success the list has already gone out through sender, so
						// pblnSendResponse is false and no separate reply follows. On failure, a
						// reply carries the error text.
						if(utility.gobjConfigStrings.SendTestsXML(sender))
						{
							pstrRspData = "";
							pblnSendResponse = false;
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						pstrRspData = "Failed to send data list.";
						pblnSendResponse = true;
						return (int)DallenoControl.eRspStatus.FAILED_SEND_LIST;
					case "DATA_GETFILE":
                        utility.UpdateStatus(utility.GetGlobalString("Sending data..."), true);
						// The trimmed command data is passed to the clsStringTest constructor, and
						// Loaded reports whether loading succeeded.
						clsStringTest objTest = new clsStringTest(pstrCmdData.Trim());
						if(!objTest.Loaded)
						{
							pstrRspData = "Failed to load the test.";
							return (int)DallenoControl.eRspStatus.FAILURE;
						}
						if(!objTest.SendTestXML(sender))
						{
							pstrRspData = "Failed to send data.";
							pblnSendResponse = true;
							return (int)DallenoControl.eRspStatus.FAILED_SEND_FAILED;
						}
						pstrRspData = "";
						pblnSendResponse = false;
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "DATA_SETFILE":
                        utility.UpdateStatus(utility.GetGlobalString("Receiving data..."), true);
						try
						{
							clsStringTest objTest2 = new clsStringTest();
							objTest2.XML = pstrCmdData.Trim();	
							// On a successful save the event is logged and RefreshAllTests is
							// called. An exception inside this case is logged and returned as
							// FAILURE with its message, not FAILURE_UNKNOWN.
							if(objTest2.SaveStringTest(false))
							{
								utility.LogEvent("Test received from ProActiv: " + objTest2.Site + " | " + objTest2.String + " | " + objTest2.TestDateF);
								
								pstrRspData = "";
								utility.gobjConfigStrings.RefreshAllTests();

								return (int)DallenoControl.eRspStatus.SUCCESS;
							}
							else
							{
								pstrRspData = "Failed to save test";
								return (int)DallenoControl.eRspStatus.FAILED_SAVE;
							}
						}
						catch(Exception ex)
						{
							utility.LogError("clsPCInterface.OnRequest.DATA_SETFILE", ex.Message);
							pstrRspData = "Failed: " + ex.Message;
							return (int)DallenoControl.eRspStatus.FAILURE;		
						}
					case "DATA_DELETEFILE":
                        utility.UpdateStatus(utility.GetGlobalString("Deleting data..."), true);
						// The raw command data is passed for deletion, while the log entry uses
						// the trimmed value.
						if(utility.DeleteFileAndEmptyParents(pstrCmdData))
						{
							utility.LogUserAction("StringTest", "Deleted " + pstrCmdData.Trim());
							utility.gobjConfigStrings.RefreshAllTests();
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						pstrRspData =  "Failed to delete the test.";
						return (int)DallenoControl.eRspStatus.FAILURE;
					case "STRINGCONFIG_GET":
						utility.UpdateStatus(utility.GetGlobalString("Sending string configuration..."), true);
						if(utility.gobjConfigStrings.SendAllStringsXML(sender))
						{
							pstrRspData = "";
							pblnSendResponse = false;
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						pstrRspData = "Failed to send string configuration.";
						pblnSendResponse = true;
						return (int)DallenoControl.eRspStatus.FAILED_SEND_CONFIG;
					case "STRINGCONFIG_CLEAR":
						utility.UpdateStatus(utility.GetGlobalString("Clearing string configuration..."), true);
						utility.gobjConfigStrings.ClearConfig();
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "STRINGCONFIG_SET":
						utility.UpdateStatus(utility.GetGlobalString("Receiving string configuration..."), true);
						utility.LogEvent("Updating string configuration from ProActiv.");
						// The data is assigned as received, without Trim.
						utility.gobjConfigStrings.AllStringsXML = pstrCmdData;
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "STATUS":
						utility.UpdateStatus(pstrCmdData.Trim(), true);
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "UPDATE":
                        utility.UpdateStatus(utility.GetGlobalString("Receiving update..."), true);
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "UPDATECOMPLETE":
						try
						{
							utility.LogEvent("FW update received from ProActiv.");

							// Creates a marker file holding one space if it is absent; an existing
							// marker is left unchanged.
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\Updates\\complete");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						catch(Exception ex)
						{
							pstrRspData = ex.Message;
							return (int)DallenoControl.eRspStatus.FAILURE;
						}
                    case "FWMIN":
                        try
                        {
                            // The Version object only validates the text: "1.2.3" passes, while
                            // "abc" or "" throws and returns FAILURE with "Incorrect version."
                            // before anything is saved.
                            Version objCheck = new Version(pstrCmdData.Trim());
                            utility.LogEvent("Updating FWVersionMinimum from ProActiv: " + pstrCmdData.Trim());

                            utility.gobjInfo.FWVersionMinimum = pstrCmdData.Trim();
                            utility.gobjInfo.Save();

                            return (int)DallenoControl.eRspStatus.SUCCESS;
                        }
                        catch
                        {
                            pstrRspData = "Incorrect version.";
                            return (int)DallenoControl.eRspStatus.FAILURE;
                        }
					case "UPDATEFIRMWARE_CONTROL":
						// Unparsable data leaves 0, which clears all three markers. Each bit
						// creates or deletes one marker file. For "5" (0x05), bits 0x01 and 0x04
						// create their markers, and the 0x02 marker is deleted if present.
						byte bytFirmwareUpdateControl = 0;
						try
						{
							bytFirmwareUpdateControl = Convert.ToByte(pstrCmdData);
						}
						catch
						{
						}
						if((bytFirmwareUpdateControl & 0x01) == 0x01)
						{
							//set the file to tell the system to update the Toshiba
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
						}
						else if(File.Exists(utility.gobjInfo.Location + "\\firmware\\updatetoshiba"))
						{
							File.Delete(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
						}

						if((bytFirmwareUpdateControl & 0x02)== 0x02)
						{
							//set the file to tell the system to update the Xilinx
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
						}
						else if(File.Exists(utility.gobjInfo.Location + "\\firmware\\updatexilinx"))
						{
							File.Delete(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
						}

						if((bytFirmwareUpdateControl & 0x04) == 0x04)
						{
							//set the file to tell the system not to update
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\donotupdate");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
						}
						else if(File.Exists(utility.gobjInfo.Location + "\\firmware\\donotupdate"))
						{
							File.Delete(utility.gobjInfo.Location + "\\firmware\\donotupdate");
						}
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "UPDATEFIRMWARE_NOW":
						utility.LogEvent("Updating firmware from ProActiv.");
						//needs to be done async because it's going to lock until finished
						cbAsync = new System.Threading.TimerCallback(OnUpdateFirmware);
						// Due in 1000 ms with period -1, so it fires once on a timer thread and
						// passes the command data to OnUpdateFirmware. The request returns SUCCESS
						// without waiting for it.
						mobjAsyncTimer = new System.Threading.Timer(cbAsync, pstrCmdData, 1000, -1);
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "UPDATEFIRMWARE_RESTART":
						utility.LogEvent("Updating firmware from ProActiv (restart).");

						// Defaults to 3, both update markers, when parsing fails. Unlike
						// UPDATEFIRMWARE_CONTROL, clear bits delete nothing and 0x04 is ignored.
						// Shutdown is then called before SUCCESS is returned.
						byte bytFirmwareUpdateControl2 = 3;
						try
						{
							bytFirmwareUpdateControl2 = Convert.ToByte(pstrCmdData);
						}
						catch
						{
						}
						if((bytFirmwareUpdateControl2 & 0x01) == 0x01)
						{
							//set the file to tell the system to update the Toshiba
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatetoshiba");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
						}

						if((bytFirmwareUpdateControl2 & 0x02)== 0x02)
						{
							//set the file to tell the system to update the Xilinx
							FileInfo objInfo = new FileInfo(utility.gobjInfo.Location + "\\firmware\\updatexilinx");
							if(!objInfo.Exists)
							{
								StreamWriter objSW = objInfo.CreateText();
								objSW.Write(" ");
								objSW.Close();
							}
						}
						
						utility.Shutdown();
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "SHUTDOWN":
						utility.Shutdown();
						return (int)DallenoControl.eRspStatus.SUCCESS;
					case "REGISTER_WRITE":
						try
						{
							// Convert.ToByte parses a decimal from 0 to 255. "300" or "x" throws,
							// giving FAILURE with the exception message.
							utility.gobjSystem.SetRegister(Convert.ToByte(pstrCmdData));
							return (int)DallenoControl.eRspStatus.SUCCESS;
						}
						catch(Exception ex)
						{
							pstrRspData = ex.Message;
							return (int)DallenoControl.eRspStatus.FAILURE;
						}
					default:
						pstrRspData = "Command not recognized";
						return (int)DallenoControl.eRspStatus.FAILURE_UNRECOGNIZED;
				}
			}
			catch(Exception e)
			{
				utility.LogError("clsPCInterface.OnRequest", e.Message + " - " + pstrCmd + " ; " + pstrCmdData);
				pstrRspData = e.Message;
				return (int)DallenoControl.eRspStatus.FAILURE_UNKNOWN;
			}
		}

		private void OnUpdateFirmware(object state)
		{
			try
			{
				// Defaults to 3, both flags true, if the state string does not parse. "1" updates
				// with the first flag only.
				byte bytFirmwareUpdateControl = 3;
				try
				{
					bytFirmwareUpdateControl = Convert.ToByte((string)state);
				}
					
				catch
				{
				}

                utility.UpdateStatus(utility.GetGlobalString("Attempting to update firmware..."), true);
				utility.gobjSystem.Toshiba.UpdateFirmware((bytFirmwareUpdateControl & 0x01) == 0x01,(bytFirmwareUpdateControl & 0x02) == 0x02 );
				// The status is cleared only after UpdateFirmware returns. If it throws, the error
				// is logged and the status text stays as set.
				utility.UpdateStatus("", true);
			}
			catch(Exception e)
			{
				utility.LogError("clsPCInterface.OnUpdateFirmware", e.Message);
			}
		}
	}
}
