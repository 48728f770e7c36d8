/*
 * Runs a command-and-reply protocol over a serial port. Incoming text is buffered and cut into
 * complete <DALLENO.COMMAND> packets, each packet is parsed as XML, and the packet's CMD text
 * picks a file-system handler or a host event. The handler's reply is then built as a
 * <DALLENO.RESPONSE> string and written back to the port. Setup must run first: it creates the
 * port, attaches OnCommPortDataAvailable to its data event and opens it. Two fields are shared
 * state: the received-text buffer and the current command node. CheckCommandXML sets the node and
 * trims the buffer, and the Request_ methods read their arguments from that node.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace Dalleno.CE.Control
{
	/// <summary>
	/// Summary description for DallenoControl.
	/// </summary>
	public class DallenoControl : IDisposable
	{
		/// <summary>
		/// Host handler for commands without a built-in case. It returns an error code, with 0
		/// meaning success, and puts its reply text in pstrRspData. Setting pblnSendResponse to
		/// false suppresses any reply, which Request_Default turns into an empty string.
		/// </summary>
		public delegate int ERequest(DallenoControl sender, string pstrCmd, string pstrCmdData, out string pstrRspData, out bool pblnSendResponse);
		/// <summary>
		/// Lets the host supply the XML payload for the WHOIS reply by reference; the string passed
		/// in starts empty.
		/// </summary>
		public delegate void ERequestWhoIs(ref string pstrWhoIsXML);
		/// <summary>
		/// Receives status text: HandleRequest raises it with a fixed message for every command it
		/// handles and with an empty string when handling throws.
		/// </summary>
		public delegate void EStatus(string pstrStatus);
		public enum eRspStatus { SUCCESS = 0, FAILURE, FAILED_SEND_LIST, FAILED_SEND_FAILED, FAILED_SAVE, FAILED_SEND_CONFIG, FAILURE_UNRECOGNIZED, FAILURE_UNKNOWN }

		//Internal Member Declarations...
        public event ERequest ERequestEvent;
        public event ERequestWhoIs ERequestWhoIsEvent;
        public event EStatus EStatusEvent;
		/// <summary>
		/// Largest number of file bytes one SENDFILE reply carries. For example, a 12000-byte file
		/// read from offset 10240 yields a final block of Math.Min(5120, 1760) = 1760 bytes.
		/// </summary>
		private const Int32 mintBlockSize = 5120;
		/// <summary>
		/// Message of the last exception caught by a handler, exposed through ErrorMessage. It
		/// stays null until the first failure and is not reset on success.
		/// </summary>
		private string mstrErrorMessage;
		/// <summary>
		/// Accumulates serial text until a whole command packet has arrived. Each parsed packet is
		/// removed from the front, together with any text that preceded it.
		/// </summary>
		private string mstrStringReceived;
		private clsCommPort mobjPort;
		/// <summary>
		/// Root element of the command being handled. CheckCommandXML sets it just before
		/// HandleRequest runs, and HandleRequest and the Request_ methods read their arguments from
		/// it.
		/// </summary>
		private XmlNode mXmlNodeCMD;

        /// <summary>
        /// When true, HandleDebugInfo writes its messages to the event log file.
        /// </summary>
        public bool LogEvents;
		/// <summary>
		/// Backing value for LogTrace, kept here so that Setup can apply it to a port created
		/// later.
		/// </summary>
		private bool _LogTrace;

        /// <summary>
        /// Only initialises the buffer and the logging flags; no port exists until Setup is called.
        /// </summary>
        public DallenoControl()
        {
            try
            {
                this.mstrStringReceived = "";
                this.LogEvents = false;
                this.LogTrace = false;
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.CTor", ex);
            }
        }

        /// <summary>
        /// Runs Dispose so the port is released even if the owner never disposed this object.
        /// </summary>
        ~DallenoControl()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes and drops the port. A repeated call does nothing, because the field is already
        /// null after the first call.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mobjPort != null)
                    mobjPort.Dispose();
                mobjPort = null;
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Dispose", ex);
            }
        }

        public string ErrorMessage
        {
            get { return this.mstrErrorMessage; }
        }

        /// <summary>
        /// Gets or sets the current TraceOn setting.
        /// </summary>
        /// <value>True to log communications trace information.</value>
        public bool LogTrace
        {
            get { return _LogTrace; }
            // Applies the new value to the port immediately when one exists; otherwise Setup
            // copies it when it creates the port.
            set
            {
                _LogTrace = value;
                if (mobjPort != null)
                    mobjPort.TraceOn = _LogTrace;
            }
        }


        /// <summary>
        /// Creates, configures and opens the port for the given port number. It returns false,
        /// after logging, if any step throws, including Open.
        /// </summary>
        public bool Setup(int pintPort, string pstrEncoding)
        {
            try
            {
                // Create com port object...
                mobjPort = new clsCommPort(pintPort);
                // Every chunk of text the port receives reaches OnCommPortDataAvailable through
                // this handler, and that handler drives all request processing.
                mobjPort.EDataAvailable +=
                    new clsCommPort.CommPortHandler(OnCommPortDataAvailable);
                mobjPort.TraceOn = this._LogTrace;

                // Setup default values...
                mobjPort.BaudRate = 115200;
                mobjPort.ByteSize = 8;
                mobjPort.Parity = 0;
                mobjPort.StopBits = 0;
                mobjPort.FlowControl = 1;	//Hardware flow control

                // Only the exact string "ASCII" selects ASCII. Any other value, such as "ascii",
                // an empty string or null, selects UTF-8.
                if (pstrEncoding == "ASCII")
                    mobjPort.Encoding = new ASCIIEncoding();
                else
                    mobjPort.Encoding = new UTF8Encoding();

                // First clear out any strings that are in the buffer...
                mstrStringReceived = "";
                // Now open port to start receiving...
                mobjPort.Open();
                return true;
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Setup", ex);
                return false;
            }
        }

        /// <summary>
        /// Opens or closes the port only when its state differs from the one requested, and does
        /// nothing before Setup. Failures are logged, not thrown.
        /// </summary>
        public void TogglePort(bool pblnOpen)
        {
            try
            {
                // Without braces the else binds to the inner if, so both branches are guarded by
                // the null check.
                if (mobjPort != null)
                    if (pblnOpen && !mobjPort.Opened)
                        mobjPort.Open();
                    else if (!pblnOpen && mobjPort.Opened)
                        mobjPort.Close();
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.TogglePort", ex.Message);
            }
        }

        /// <summary>
        /// Answers WHOIS with the host's XML as DATA. It returns code 1 when no handler is attached
        /// and code 2 if the handler throws.
        /// </summary>
        private string Request_WhoIs()
        {
            try
            {
                if (ERequestWhoIsEvent != null)
                {
                    string strWhoIsXML = "";
                    ERequestWhoIsEvent(ref strWhoIsXML);
                    return this.BuildResponseXML("WHOIS", 0, "", strWhoIsXML);
                }                
                return this.BuildResponseXML("WHOIS", 1, "No event handler.", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_WhoIs", ex.Message);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("WHOIS", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Passes unrecognised commands to ERequestEvent and turns its result into a reply. It
        /// returns an empty string when the handler asks for no response, and HandleRequest then
        /// writes nothing.
        /// </summary>
        private string Request_Default(string pstrCmd, string pstrCmdData)
        {
            try
            {
                if (this.ERequestEvent != null)
                {
                    // Preset to true so that a reply is sent unless the handler clears the flag.
                    bool blnSendResponse = true;
                    string strRspData = "";
                    int retc = this.ERequestEvent(this, pstrCmd, pstrCmdData, out strRspData, out blnSendResponse);
                    if (blnSendResponse)
                    {
                        // strRspData is passed as both message and data, and BuildResponseXML uses
                        // only one of them. For example, a return of 5 with "busy" becomes
                        // <ERROR>5</ERROR> with <ERRORMSG>busy</ERRORMSG>. A negative return is
                        // not above zero, so it goes out as ERROR 0 with strRspData as DATA.
                        if (retc != 0)
                            return this.BuildResponseXML(pstrCmd.ToUpper(), retc, strRspData, strRspData);
                        else
                            return this.BuildResponseXML(pstrCmd.ToUpper(), retc, "", strRspData);
                    }
                    else
                        return "";  // No data response to send back.
                }
                else
                    return this.BuildResponseXML(pstrCmd.ToUpper(), 1, "No event handler.", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_Default", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML(pstrCmd.ToUpper(), 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Lists either the available drive roots or the contents of one directory as DIRECTORY and
        /// FILE elements. File sizes are given in bytes as an attribute. A missing or unreadable
        /// directory throws and is answered with code 2.
        /// </summary>
        private string Request_GetFileList(string pstrPath)
        {
            try
            {
                string strCMD = "";
                DirectoryInfo DrvInfo;
                DirectoryInfo LclDirInfo;
                FileInfo LclFileInfo;

                // An empty PATH asks for drive roots; only the two fixed root folders that exist
                // are reported.
                if (pstrPath == "")
                {
                    // Get drive info...
                    if (Directory.Exists(@"\Hard Disk"))
                        strCMD += "<DRIVE>\\Hard Disk</DRIVE>";
                    if (Directory.Exists(@"\Hard Disk2"))
                        strCMD += "<DRIVE>\\Hard Disk2</DRIVE>";
                }
                else
                {
                    // Subdirectories are listed before files, each in the order the file system
                    // returns them.
                    DrvInfo = new DirectoryInfo(pstrPath);
                    // Get list of subdirectories...
                    foreach (DirectoryInfo LclDirInfo1 in DrvInfo.GetDirectories())
                    {
                        LclDirInfo = LclDirInfo1;
                        // Both the display name and the full path are escaped, so names containing
                        // &, <, > or quotes keep the reply parseable and the single-quoted
                        // attribute intact.
                        strCMD += "<DIRECTORY DISPLAY='" + XmlEscape(LclDirInfo.Name) + "'>" +
                            XmlEscape(LclDirInfo.FullName) + "</DIRECTORY>";
                    }

                    // Get list of files...
                    foreach (FileInfo LclFileInfo1 in DrvInfo.GetFiles())
                    {
                        LclFileInfo = LclFileInfo1;
                        strCMD += "<FILE DISPLAY='" + XmlEscape(LclFileInfo.Name) + "' SIZE='" + LclFileInfo.Length + "'>" +
                            XmlEscape(LclFileInfo.FullName) + "</FILE>";
                    }
                }
                // The element list goes into DATA as markup rather than as escaped text, so the
                // client reads nested elements.
                return this.BuildResponseXML("GETFILELIST", 0, "", strCMD);
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_GetFileList (" + pstrPath + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("GETFILELIST", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Returns one block of a file from the byte offset the client gives. The block is base64
        /// text in BIN with a CRC of the raw bytes, and FILESIZE carries the total length. The
        /// client uses that total to request further offsets until it has the whole file. An empty
        /// name gives code 3, a missing file code 4 and any exception code 2.
        /// </summary>
        private string Request_SendFile(string pstrFileName, string pstrOffset)
        {
            try
            {
                if (pstrFileName == "")
                    return this.BuildResponseXML("SENDFILE", 3, "No file specified.", "");
                if (File.Exists(pstrFileName) == false)
                    return this.BuildResponseXML("SENDFILE", 4, "File does not exist.", "");
                // The inner try covers converting the offset, opening and reading, and it answers
                // failures with the same code 2 as the outer one.
                try
                {
                    // Open file...
                    Int32 offset = Convert.ToInt32(pstrOffset);
                    byte[] bin = null;
                    FileInfo objFileName = new FileInfo(pstrFileName);
                    FileStream stream = objFileName.OpenRead();
                    // pos holds the total file length, not a read position; it is what FILESIZE
                    // reports.
                    long pos = stream.Length;
                    string strXML = "<FILESIZE>" + pos.ToString() + "</FILESIZE>";
                    // An empty file is answered with FILESIZE 0 and no BIN element.
                    if (pos > 0)
                    {
                        // The block holds the smaller of the block size and the bytes left after
                        // the offset; a 3000-byte file read at offset 0 gives 3000 bytes. An
                        // offset past the end makes the length negative, so the allocation throws
                        // and the reply is code 2.
                        bin = new byte[(Int32)Math.Min(mintBlockSize, pos - offset)];
                        stream.Position = offset;
                        stream.Read(bin, 0, bin.Length);
                        stream.Close();

                        string strBlockData = Convert.ToBase64String(bin, 0, bin.Length);
                        // The CRC covers the raw bytes, before base64 encoding, using the same
                        // routine RECEIVEFILE uses to check incoming blocks.
                        UInt16 crc = Crc.generate_crc(bin);

                        // The six-argument overload adds the BIN element carrying BDATA and CRC
                        // after DATA.
                        strXML = BuildResponseXML("SENDFILE", 0, "", strXML, strBlockData, crc);
                    }
                    else
                    {
                        stream.Close();
                        strXML = BuildResponseXML("SENDFILE", 0, "", strXML);
                    }
                    return strXML;
                }
                catch (Exception ex)
                {
                    Utility.LogError("DallenoControl.Request_SendFile (" + pstrFileName + ")", ex.Message);
                    this.mstrErrorMessage = ex.Message;
                    return this.BuildResponseXML("SENDFILE", 2, this.mstrErrorMessage, "");
                }
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_SendFile (" + pstrFileName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("SENDFILE", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Stores one block of an upload. The block's data and CRC are read from BIN/BDATA and
        /// BIN/CRC in the current command node, not from parameters. Blocks go into a side file
        /// named with "__" appended, and that file replaces the target once its length equals
        /// FILESIZE. A FILESIZE of 0 just creates an empty target file.
        /// </summary>
        private string Request_ReceiveFile(string pstrFileName, string pstrFileSize, string pstrBlock)
        {
            try
            {
                if (pstrFileName == "")
                    return this.BuildResponseXML("RECEIVEFILE", 3, "No file specified.", "");
                string response = "";

                // An empty or non-numeric FILESIZE or BLOCK makes these conversions throw, and the
                // reply is code 2.
                Int64 filesize = Convert.ToInt64(pstrFileSize);
                Int32 block = Convert.ToInt32(pstrBlock);

                if (filesize > 0)
                {
                    // If BIN or CRC is missing, the lookup yields null, InnerText then throws, and
                    // the reply is code 2.
                    UInt16 crc = Convert.ToUInt16(Utility.xmlSelectNode(mXmlNodeCMD, "BIN", "CRC").InnerText);
                    byte[] bin = Convert.FromBase64String(Utility.xmlSelectNode(mXmlNodeCMD, "BIN", "BDATA").InnerXml);
                    UInt16 crc_cmp = Crc.generate_crc(bin);
                    // On a mismatch nothing is written, so the client can resend the same block
                    // number.
                    if (crc_cmp != crc)
                    {
                        response = this.BuildResponseXML("RECEIVEFILE", 1, "CRC mismatch.", "");
                        this.HandleDebugInfo("RECEIVEFILE: CRC mismatch");
                        return response;
                    }

                    FileStream stream;
                    // Writing into a side file leaves an existing target untouched until the whole
                    // upload has arrived.
                    FileInfo objFileName = new FileInfo(pstrFileName + "__");
                    DirectoryInfo objDirName = new DirectoryInfo(objFileName.DirectoryName);
                    // Missing parent directories are created, so an upload can target a new
                    // folder.
                    if (objDirName.Exists == false)
                        objDirName.Create();
                    
                    // Block 0 truncates any side file left from an earlier attempt, and any other
                    // number appends. Blocks must therefore arrive in order and each only once.
                    if (block == 0)
                        stream = objFileName.Open(FileMode.Create, FileAccess.Write, FileShare.None);
                    else
                        stream = objFileName.Open(FileMode.Append, FileAccess.Write, FileShare.None);

                    stream.Write(bin, 0, bin.Length);
                    stream.Close();

                    // Completion is detected by length alone. For example, with FILESIZE 12000
                    // sent as blocks of 5120, 5120 and 1760 bytes, the side file reaches 12000 on
                    // the third block.
                    FileStream stream2 = objFileName.OpenRead();
                    Boolean bRet = (filesize == stream2.Length);
                    stream2.Close();

                    if (bRet)
                    {
                        // File transfer is complete!!!!
                        if (File.Exists(pstrFileName))
                            File.Delete(pstrFileName);
                        File.Move(pstrFileName + "__", pstrFileName);
                        File.Delete(pstrFileName + "__");
                    }
                }
                else
                {
                    FileInfo objFileName = new FileInfo(pstrFileName);
                    DirectoryInfo objDirName = new DirectoryInfo(objFileName.DirectoryName);
                    if (objDirName.Exists == false)
                        objDirName.Create();
                    FileStream stream = objFileName.Open(FileMode.Create);
                    stream.Close();
                }

                // response is still empty here, so a successful reply carries an empty DATA
                // element.
                response = this.BuildResponseXML("RECEIVEFILE", 0, "", response);
                this.HandleDebugInfo("Sending XML response for RECEIVEFILE");
                return response;
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_ReceiveFile (" + pstrFileName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("RECEIVEFILE", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Removes a directory together with everything inside it. An empty name or a missing
        /// directory both give code 3.
        /// </summary>
        private string Request_DeleteDir(string pstrDirName)
        {
            try
            {
                if (pstrDirName == "")
                    return this.BuildResponseXML("DELETEDIR", 3, "No directory specified.", "");
                DirectoryInfo objDirName = new DirectoryInfo(pstrDirName);
                if (objDirName.Exists == false)
                    return this.BuildResponseXML("DELETEDIR", 3, "Directory '" + pstrDirName + "' does not exist.", "");

                // The true argument makes the delete recursive, so a non-empty directory is
                // removed along with its contents.
                objDirName.Delete(true);

                return this.BuildResponseXML("DELETEDIR", 0, "", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_DeleteDir (" + pstrDirName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("DELETEDIR", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Creates a directory, including missing parents. An empty name or an existing directory
        /// both give code 3.
        /// </summary>
        private string Request_MkDir(string pstrDirName)
        {
            try
            {
                if (pstrDirName == "")
                    return this.BuildResponseXML("MKDIR", 3, "No directory specified.", "");
                DirectoryInfo objDirName = new DirectoryInfo(pstrDirName);
                if (objDirName.Exists)
                    return this.BuildResponseXML("MKDIR", 3, "Directory '" + pstrDirName + "' already exists.", "");

                objDirName.Create();

                return this.BuildResponseXML("MKDIR", 0, "", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_MkDir (" + pstrDirName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("MKDIR", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Renames or moves a file without overwriting. An empty name, a missing source or an
        /// existing destination gives code 3.
        /// </summary>
        private string Request_RenameFile(string pstrFromName, string pstrToName)
        {
            try
            {
                if (pstrFromName == "" || pstrToName == "")
                    return this.BuildResponseXML("RENAMEFILE", 3, "Files not specified.", "");
                if (File.Exists(pstrFromName) == false)
                    return this.BuildResponseXML("RENAMEFILE", 3, "File '" + pstrFromName + "' does not exist.", "");
                if (File.Exists(pstrToName))
                    return this.BuildResponseXML("RENAMEFILE", 3, "File '" + pstrToName + "' already exists.", "");

                File.Move(pstrFromName, pstrToName);

                return this.BuildResponseXML("RENAMEFILE", 0, "", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_RenameFile (" + pstrFromName + ", " + pstrToName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("RENAMEFILE", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Deletes a single file; an empty name or a missing file gives code 3.
        /// </summary>
        private string Request_DeleteFile(string pstrFileName)
        {
            try
            {
                if (pstrFileName == "")
                    return this.BuildResponseXML("DELETEFILE", 3, "No file specified.", "");
                FileInfo objFileName = new FileInfo(pstrFileName);
                if (objFileName.Exists == false)
                    return this.BuildResponseXML("DELETEFILE", 3, "File '" + pstrFileName + "' does not exist.", "");

                objFileName.Delete();

                return this.BuildResponseXML("DELETEFILE", 0, "", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_DeleteFile (" + pstrFileName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("DELETEFILE", 2, this.mstrErrorMessage, "");
            }
        }

        /// <summary>
        /// Answers every request with code 3; the file name is used only in the error log.
        /// </summary>
        private string Request_ExecuteFile(string pstrFileName)
        {
            try
            {
                return this.BuildResponseXML("EXECUTEFILE", 3, "Command not implemented.", "");
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.Request_ExecuteFile (" + pstrFileName + ")", ex);
                this.mstrErrorMessage = ex.Message;
                return this.BuildResponseXML("EXECUTEFILE", 2, this.mstrErrorMessage, "");
            }
        }


        /// <summary>
        /// Dispatches the parsed command and writes back any reply. Arguments are read from the
        /// DATA children of the current command node, and a missing element reads as an empty
        /// string, which the handlers check.
        /// </summary>
        private void HandleRequest(string pstrCmd)
        {
            try
            {
                this.HandleDebugInfo("Handling XML request..." + pstrCmd);
                // Signal parent that data was received...
                if (this.EStatusEvent != null)
                    this.EStatusEvent("Connected to ProActiv...");
                string strRetXML = "";
                string strFileName = "";
                string strFromName, strToName;
                // Matching ignores case, but Request_Default still receives the command text as
                // sent.
                switch (pstrCmd.ToUpper())
                {
                    case "GETFILELIST":
                        strRetXML = Request_GetFileList(Utility.xmlReadDataElement(mXmlNodeCMD, "PATH"));
                        break;
                    case "SENDFILE":
                        // FILENAME, FROMNAME and TONAME pass through GetCompleteFileName, which
                        // expands [APPPATH].
                        strFileName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "FILENAME"));
                        strRetXML = Request_SendFile(strFileName, Utility.xmlReadDataElement(mXmlNodeCMD, "OFFSET"));
                        break;
                    case "RECEIVEFILE":
                        strFileName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "FILENAME"));
                        strRetXML = Request_ReceiveFile(strFileName, Utility.xmlReadDataElement(mXmlNodeCMD, "FILESIZE"), Utility.xmlReadDataElement(mXmlNodeCMD, "BLOCK"));
                        break;
                    case "DELETEFILE":
                        strFileName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "FILENAME"));
                        strRetXML = Request_DeleteFile(strFileName);
                        break;
                    case "EXECUTEFILE":
                        strFileName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "FILENAME"));
                        strRetXML = Request_ExecuteFile(strFileName);
                        break;
                    case "RENAMEFILE":
                        strFromName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "FROMNAME"));
                        strToName = Utility.GetCompleteFileName(Utility.xmlReadDataElement(mXmlNodeCMD, "TONAME"));
                        strRetXML = Request_RenameFile(strFromName, strToName);
                        break;
                    case "DELETEDIR":
                        // DIRNAME and PATH are used as given, without [APPPATH] expansion.
                        strRetXML = Request_DeleteDir(Utility.xmlReadDataElement(mXmlNodeCMD, "DIRNAME"));
                        break;
                    case "MKDIR":
                        strRetXML = Request_MkDir(Utility.xmlReadDataElement(mXmlNodeCMD, "DIRNAME"));
                        break;
                    case "WHOIS":
                        strRetXML = Request_WhoIs();
                        break;
                    default:
                        // Unrecognised commands receive the whole inner XML of DATA, not a single
                        // child element.
                        strRetXML = Request_Default(pstrCmd, Utility.xmlReadElement(mXmlNodeCMD, "DATA"));
                        break;
                }
                // An empty reply means the host handler chose not to respond, so nothing is
                // written.
                if (strRetXML != "")
                    mobjPort.Write(strRetXML);
                //Call the garbage collector to free up any resource locks on files
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.HandleRequest", ex);
                this.mstrErrorMessage = ex.Message;
                // An empty status string signals that the last request failed while being handled.
                if (this.EStatusEvent != null)
                    this.EStatusEvent("");
            }
        }

		/// <summary>
		/// Lets the host write arbitrary text on the same port. The call is ignored before Setup,
		/// and write failures are only logged.
		/// </summary>
		public void WritePort(string pstrData)
		{
            try
            {
                if (mobjPort != null)
                    mobjPort.Write(pstrData);
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.WritePort", ex);
            }
		}

		/// <summary>
		/// Appends each chunk to the buffer, then handles every complete packet it now holds, in
		/// arrival order. A packet split across chunks waits until its closing tag arrives.
		/// </summary>
		private void OnCommPortDataAvailable( string pstrData )
		{
            try
            {
                this.HandleDebugInfo("Com port data: " + pstrData);

                mstrStringReceived += pstrData;

                int iStart, iEnd;
                // The loop ends because each pass shrinks the buffer: CheckCommandXML removes the
                // parsed packet, or clears everything when the XML is bad.
                while (this.CheckValidXMLReceived(out iStart, out iEnd))
                {
                    string strCmd = "";
                    if (this.CheckCommandXML(ref strCmd, iStart, iEnd))
                        this.HandleRequest(strCmd);
                }
                // Lets the application process pending window messages after a burst of requests.
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                Utility.LogError("DallenoControl.OnCommPortDataAvailable", ex);
            }
		}

		/*
		 * 
		 * Make sure we have a complete packet.
		 * 
		 * Whole xml packet is as follows:
		 *  <DALLENO.COMMAND> <CMD> CMD_TEXT </CMD> <DATA> optional data </DATA> </DALLENO.COMMAND> or
		 *  <DALLENO.RESPONSE> <CMD> RESPONSE_TEXT </CMD> <ERROR> #[,#[,...]] />
		 * 
		 * So we want to check if there is a packet there...
		 * 
		 * return = true if complete packet, else return false
		 * pintStart = starting position
		 * pintEnd = ending position
		 */
        private bool CheckValidXMLReceived(out int pintStart, out int pintEnd)
        {
            // The outputs stay 0 whenever no complete packet is found.
            pintStart = 0;
            pintEnd = 0;
            try
            {
                // When no opening tag is found, iStart is -1, and starting iEnd at -1 makes the
                // test below report no packet.
                int iStart, iEnd = -1;	// Use iEnd = -1 !!!

                iStart = mstrStringReceived.IndexOf("<DALLENO.COMMAND>");
                if (iStart >= 0)
                {
                    // Search for ending...
                    iEnd = mstrStringReceived.IndexOf("</DALLENO.COMMAND>", (iStart + 5));
                }
                if (iEnd <= iStart)
                    return false;
                else
                {
                    pintStart = iStart;
                    // pintEnd points just past the closing tag, which is 18 characters long. For
                    // example, an opening tag at 3 and a closing tag at 40 give start 3 and end
                    // 58.
                    pintEnd = iEnd + "</DALLENO.COMMAND>".Length;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Parses the located packet, stores its root as the current command node and returns the
		/// CMD text. Malformed XML, or a packet without CMD, discards the whole buffer, including
		/// any later partial packet.
		/// </summary>
		private bool CheckCommandXML( ref string pstrCmd, int pintStart, int pintEnd )
		{
            try
            { 
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(mstrStringReceived.Substring(pintStart, pintEnd - pintStart));
                // The root is chosen by exact name among the document's top-level nodes; if none
                // matches, the CMD lookup below throws.
                this.mXmlNodeCMD = Utility.xmlSelectNode(doc.ChildNodes, "DALLENO.COMMAND");

                // Now parse XML...
                pstrCmd = Utility.xmlSelectNode(this.mXmlNodeCMD, "CMD").InnerText;

                // Now shorten string...
                mstrStringReceived = mstrStringReceived.Remove(0, pintEnd);

                return true;
            }
            catch
            {
                // Must have been a problem with the XML so clear the whole string...
                pstrCmd = "";
                mstrStringReceived = "";
                return false;
            }

		}

        /*
         * Response xml is as follows:
         *  <DALLENO.RESPONSE> 
         *      <CMD> CMD_TEXT </CMD> 
         *      <ERROR> error # (0 - no error) </ERROR>
         *      <ERRORMSG> If error > 0 </ERRORMSG>
         *      <DATA> optional data </DATA> 
         *      <!--- Binary data options for get file (given error and error message above is 0) ---/>
         *      <BIN> Binary data as Base64 
         *          <BDATA> binary data as Base64 </BDATA> 
         *          <CRC> checksum from binary data </CRC> 
         *      </BIN> 
         *  </DALLENO.RESPONSE>
         */
        private string BuildResponseXML(string pstrCmd, int pintErrCode, string pstrError, string pstrData, string pstrBinary, ushort pintCRC)
        {
            string strRetVal = "";
            strRetVal = "<DALLENO.RESPONSE> " +
                "<CMD>" + pstrCmd.ToUpper() + "</CMD> ";
            // A code above zero sends ERROR and ERRORMSG and drops the data; zero or a negative
            // code sends ERROR 0 with DATA. The message and the data are inserted as given,
            // without escaping.
            if (pintErrCode > 0)
            {
                strRetVal += " <ERROR>" + pintErrCode + "</ERROR> ";
                strRetVal += " <ERRORMSG>" + pstrError + "</ERRORMSG> ";
            }
            else
            {
                strRetVal += " <ERROR>0</ERROR> ";
                strRetVal += Utility.xmlBuildElement("DATA", pstrData);
                // BIN is added only on success and only when the binary text is not empty.
                if (pstrBinary != "")
                {
                    strRetVal += "<BIN> ";
                    strRetVal += Utility.xmlBuildElement("BDATA", pstrBinary);
                    strRetVal += Utility.xmlBuildElement("CRC", pintCRC.ToString());
                    strRetVal += "</BIN> ";
                }
            }
            strRetVal += " </DALLENO.RESPONSE>";
            return strRetVal;
        }

        private string BuildResponseXML(string pstrCmd, int pintErrCode, string pstrError, string pstrData)
        {
            // Builds the same reply as the six-argument overload, but without a BIN section.
            string strRetVal = "";
            strRetVal = "<DALLENO.RESPONSE> " +
                "<CMD>" + pstrCmd.ToUpper() + "</CMD> ";
            if (pintErrCode > 0)
            {
                strRetVal += " <ERROR>" + pintErrCode + "</ERROR> ";
                strRetVal += " <ERRORMSG>" + pstrError + "</ERRORMSG> ";
            }
            else
            {
                strRetVal += " <ERROR>0</ERROR> ";
                strRetVal += Utility.xmlBuildElement("DATA", pstrData);
            }
            strRetVal += " </DALLENO.RESPONSE>";
            return strRetVal;
        }

        private void HandleDebugInfo(string pstrMessage)
        {
            // Writes only while LogEvents is on, so turning it off skips the file access entirely.
            if (this.LogEvents)
                Utility.LogEvent(pstrMessage);
        }

        /// <summary>
        /// Replaces &amp; first so that the ampersands added by the later replacements are not
        /// escaped again. For example, "a&lt;b" becomes "a&amp;lt;b".
        /// </summary>
        private static string XmlEscape(string pstrText)
        {
            return pstrText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                .Replace("'", "&apos;").Replace("\"", "&quot;");
        }

    }
}
