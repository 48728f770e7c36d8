// clsCalibration.cs file
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;

//*****************************************************************************
namespace Bite3
{
    /// <summary>
    /// Runs a step-by-step calibration wizard for the instrument and holds the correction factors
    /// it produces. Each measured range has a ratio array (names ending in M), an offset array
    /// (ending in B), accepted ratio limits (HI/LO) and a calibrated flag (CAL). The flags together
    /// decide IsCalibrated. The values persist as XML text, through the private XML property, in a
    /// permanent file and a temporary working file in utility.gobjInfo.Location.
    /// </summary>
    public class clsCalibration
    {
		#region Declarations
	 
		/// <summary>
		/// Permanent file name. The working copy uses the literal "calibtemp.xml" in each file
		/// method. Both names are joined to utility.gobjInfo.Location with a backslash.
		/// </summary>
		private const string mstrFileName   = "calib.xml";
		/// <summary>
		/// Schema number given to a fresh calibration by SetDefaultCalibration. A loaded file
		/// replaces CalSchema with whatever number it stores.
		/// </summary>
		private const int mCALSCHEMA        = 1;
		/// <summary>
		/// Placeholder calibration date parsed by SetDefaultCalibration. Day and month are both 1,
		/// so the culture's date order does not change the result.
		/// </summary>
		private const string mNOCALDATE     = "1/1/2000";

		/// <summary>
		/// Index of the last wizard step, the save step. It is also a case label in
		/// PerformCalibration and the upper clamp in NextState, so the steps run 0 through 28.
		/// </summary>
		private const int miMaxState        = 28;
		/// <summary>
		/// Default DAC push factor. Step 1 also resets DACPUSH to this value before each attempt,
		/// so a repeated attempt scales from the same base and not from the previous result.
		/// </summary>
		private const float mDACSTART       = 1048.0F;

		/// <summary>
		/// Current wizard step. The value -1 marks a failed step; PerformCalibration then shows its
		/// failure screen, and only ResetCalibration or NextState brings it back into range.
		/// </summary>
		private int miState = 0;
		/// <summary>
		/// Phase within a step. In the measurement steps 0 shows instructions, 1 runs the
		/// measurement and 2 reads and checks the operator's reference value. It is reset to 0
		/// whenever the step changes.
		/// </summary>
		private int miSubState = 0;

		/// <summary>
		/// Scratch values that survive between separate PerformCalibration calls. mX1, and mX2 for
		/// the voltage steps, hold the instrument reading taken in phase 1. mY1 holds the reference
		/// value derived in phase 2 from what the operator typed.
		/// </summary>
		private float mX1 = 0;
		private float mX2 = 0;
		private float mY1 = 0;

		public int CalSchema;
		public DateTime CalibDate;
		/// <summary>
		/// Kept here during the wizard. It is copied to utility.gobjInfo only after the permanent
		/// save succeeds in the final step.
		/// </summary>
		public string SerialNumber;

		/// <summary>
		/// Step 1 derives the push factor and copies the same value into DACPULL. Both are accepted
		/// or rejected together, using only the push limits.
		/// </summary>
		public float DACPUSH;
		private float DACPUSHHI;
		private float DACPUSHLO;
		private bool DACPUSHCAL;
		public float DACPULL;
		private bool DACPULLCAL;
		public float DACshunt;

		/// <summary>
		/// Current ratio, offset, limits and flag per gain index, each of length 10. Only index 0
		/// is measured, limited and checked by IsCalibrated. The offsets are only defaulted to 0,
		/// saved and loaded.
		/// </summary>
		public float[] IM;
		public float[] IB;
		public float[] IMHI;
		public float[] IMLO;
		private bool[] ICAL;
		/// <summary>
		/// Shunt resistances in ohms; the wizard shows them multiplied by 1000 with an "mOhm"
		/// label. Ishunt uses index 0 and Vshunt uses indices 1 to 5.
		/// </summary>
		public float[] Ishunt;

		/// <summary>
		/// Voltage ratio per gain index. Steps 25 and 3 to 6 fill indices 1 to 5.
		/// </summary>
		public float[] VM;
		public float[] VB;
		public float[] VMHI;
		public float[] VMLO;
		private bool[] VCAL;
		public float[] Vshunt;

		/// <summary>
		/// DC voltage ratio per gain index. Steps 7 to 14 fill indices 1 to 8.
		/// </summary>
		public float[] DCVM;
		public float[] DCVB;
		public float[] DCVMHI;
		public float[] DCVMLO;
		private bool[] DCVCAL;

		/// <summary>
		/// External current ratios measured with test type 3 in the odd steps 15 to 23, indices 0
		/// to 4.
		/// </summary>
		public float[] EIM;
		public float[] EIB;
		public float[] EIMHI;
		public float[] EIMLO;
		private bool[] EICAL;

		/// <summary>
		/// External current ratios measured with test type 9 in the even steps 16 to 24, indices 0
		/// to 4. The screen labels these steps "(unfiltered)".
		/// </summary>
		public float[] EIMU;
		public float[] EIBU;
		public float[] EIMUHI;
		public float[] EIMULO;
		private bool[] EIUCAL;

		/// <summary>
		/// Battery voltage factor, accepted between 3.0 and 3.6. Step 26 derives it outside
		/// CalibExecute.
		/// </summary>
		public float BATTV;
		private float BATTVHI;
		private float BATTVLO;
		private bool BATTVCAL;

		#endregion Declarations

	 
		#region Initialization

		/// <summary>
		/// ResetCalibration runs before the arrays exist; this works because it only touches the
		/// step counters. Every ratio stays 0 until SetupCalibration fills in defaults, and
		/// SetupCalibration can only run once this constructor has created the arrays.
		/// </summary>
		public clsCalibration()
		{
			//---Start with default values
			ResetCalibration();

			//---Create fixed size arrays
			IM =     	new float[10];
			// All arrays have 10 slots whatever the number of gain indices each one uses. The XML
			// getter and setter loop over Length, so resizing an array changes the element names
			// written and expected.
			IB =      	new float[10];
			IMHI =    	new float[10];
			IMLO =    	new float[10];
			ICAL =    	new bool [10];
			Ishunt = 	new float[10];

			VM =      	new float[10];
			VB =      	new float[10];
			VMHI =    	new float[10];
			VMLO =    	new float[10];
			VCAL =    	new bool [10];
			Vshunt = 	new float[10];

			DCVM =    	new float[10];
			DCVB =    	new float[10];
			DCVMHI =  	new float[10];
			DCVMLO =  	new float[10];
			DCVCAL =  	new bool [10];

			EIM =     	new float[10];
			EIB =     	new float[10];
			EIMHI =   	new float[10];
			EIMLO =   	new float[10];
			EICAL =   	new bool [10];

			EIMU =    	new float[10];
			EIBU =    	new float[10];
			EIMUHI =  	new float[10];
			EIMULO =  	new float[10];
			EIUCAL =  	new bool [10];

			//---these "hi/lo" acceptable limits for calibration
			DACPUSHHI  = 1258.0F;
			DACPUSHLO  =  838.0F;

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

			//---these "calibrated" flags define whether we are calibrated or not
			DACPUSHCAL  = false;
			DACPULLCAL  = false;

			// Clears every slot, including indices the wizard never calibrates. IsCalibrated
			// ignores those slots.
			for (int z = 0; z < 10; z++)
			{
				ICAL[z] = false;
				VCAL[z] = false;
				DCVCAL[z] = false;
				EICAL[z] = false;
				EIUCAL[z] = false;
			}
			BATTVCAL = false;

			//---calibration resistor (shunt) values
			DACshunt = 0.100F;   
			Ishunt[0] = 0.1000F;
			Vshunt[1] = 0.1000F;
			Vshunt[2] = 0.1000F;
			Vshunt[3] = 0.0120F;
			Vshunt[4] = 0.0020F;
			Vshunt[5] = 0.000333F;
		}

		/// <summary>
		/// Order matters. Defaults go in first, so with no file, or a file that fails to parse
		/// partway, the fields not reached keep usable in-range values. If any required flag is
		/// still false afterwards, status message 15 is queued.
		/// </summary>
		public void SetupCalibration()
		{
			SetDefaultCalibration();					//default the stuff first
			LoadCalibration(false);						//ok try to load the stuff
		
			if (!IsCalibrated())
			{
				utility.gobjInfo.StatusMessages.Add(
					new stStatusMessages(15, "Instrument not calibrated.")
);
			} 
		}

		/// <summary>
		/// Puts the wizard back at step 0, phase 0. Needed to start again after a failure, because
		/// PerformCalibration never moves away from -1 by itself.
		/// </summary>
		public void ResetCalibration()
		{
			miState = 0;
			miSubState = 0;
		}

		#endregion Initialization
	 

		#region Setup & Calibration

		/// <summary>
		/// Removes the permanent or the working file. Does nothing if the file is absent.
		/// </summary>
		public void DeleteCalibration(bool bTemp)
		{
			string strFileName = bTemp ? "calibtemp.xml" : mstrFileName;

			if (File.Exists(utility.gobjInfo.Location + "\\" + strFileName))
			{
				File.Delete(utility.gobjInfo.Location + "\\" + strFileName);
			}
		}

		/// <summary>
		/// Replaces the chosen file with the current XML text. File errors are logged and give
		/// false. If the XML getter failed, it writes an empty line and still returns true.
		/// </summary>
		public bool SaveCalibration(bool bTemp)
		{
			string strFileName = bTemp ? "calibtemp.xml" : mstrFileName;

			try
			{
				FileInfo objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\" + strFileName);
				if (objFileInfo.Exists) 
				{
					objFileInfo.Delete();
				}

				StreamWriter objWriter = objFileInfo.CreateText();
				objWriter.WriteLine(XML);
				objWriter.Close();

				return true;
			}
			catch (Exception objExp) 
			{
				utility.LogError("clsCalibration.SaveCalibration", objExp.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns false if the file is missing or cannot be read. Returns true once the text is
		/// read, even if the XML setter then fails to parse it, because the setter catches and logs
		/// its own errors.
		/// </summary>
		private bool LoadCalibration(bool bTemp)
		{
			string strFileName = bTemp ? "calibtemp.xml" : mstrFileName;

			string strTemp;

			try 
			{
				//Check first so we don't throw an exception for nothing
				if(!File.Exists(utility.gobjInfo.Location + "\\" + strFileName))
				  return false;  

				strTemp = "";
				FileInfo objFileInfo = new FileInfo(utility.gobjInfo.Location + "\\" + strFileName);
				if (!objFileInfo.Exists) return false;
			
				var objReader = objFileInfo.OpenText();
				strTemp = objReader.ReadToEnd();
				objReader.Close();

				// Assigning the property parses the text and overwrites the fields in order.
				XML = strTemp;
				return true;
			}
			catch (Exception objExp) 
			{
				utility.LogError("clsCalibration.LoadCalibration", objExp.Message);
				return false;
			}
		}

		/// <summary>
		/// Skips forward without running or checking the current step, so that step's flag stays as
		/// loaded. The step is clamped at the save step.
		/// </summary>
		public void NextState()
		{
			miSubState = 0;

			miState++;
			if (miState > miMaxState) miState = miMaxState;
		}

		/// <summary>
		/// Steps back, clamped at 0. From -1 this also lands on 0.
		/// </summary>
		public void PreviousState()
		{
			miSubState = 0;

			miState--;
			if (miState < 0) miState = 0;
		}

		/// <summary>
		/// Called once per operator button press. Each call runs the current phase of the current
		/// step, and the helpers advance miSubState and miState as phases succeed. Returns true
		/// only when the final step's permanent save succeeds. Otherwise it returns false, and if
		/// the state has left the 0–28 range it paints the failure screen.
		/// </summary>
		public bool PerformCalibration(frmCalibrate formCalib)
		{
			clsTest objTest;
			string strResult;
			int iStartState;

			// iStartState lets the loop condition below tell whether this pass completed a step.
			// For example, step 3 phase 2 accepted moves the wizard to step 4, phase 0. The loop
			// then runs again, shows step 4's instructions and stops, so the operator sees the
			// next step without an extra press.
			do
			{
				iStartState = miState;

				switch (miState) 
				{
					//---Initialize
					case 0:
						// Step 0 shows the ready screen and prepares the working file. It advances
						// directly, but the loop excludes step 0, so the next press starts step 1.
						formCalib.labelCounterText.Text = miState.ToString();
						formCalib.labelStatusText.Text = "Ready";
						formCalib.labelActionText.Text = "";
						formCalib.labelData.Text = "";
						formCalib.textData.Hide();
						formCalib.labelUnitsText.Text = "";
						formCalib.labelNextText.Text = "Press RED button to start >>>";

						//load existing cal values:
						LoadCalibration(true);
						SaveCalibration(true);

						miState++;
						break;

					case 1: //Voltage(push) gain calibration (filtered)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating DAC (push)",
									("METER: mVAC" + "\n" + "SHUNT: " + Convert.ToString(DACshunt * 1000.0F) + " mOhm"));							
								break;

							case 1:
								//- Configure
								DACPUSH = mDACSTART;
								objTest = new clsTest(3);	//Voltage(push) gain cal
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.Offset = 0.81F;
								// mX1 is the test's configured amplitude read before the test
								// runs, not a measured value.
								mX1 = objTest.mTestParams.Amplitude;

								//- Use this COMMON method for the rest:
								CalibExecute(
									formCalib,
									objTest,
									"mVAC",
									false,
									0);						//- DAC test so iType = 0

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// The entry in mVAC across DACshunt becomes a current
									// multiplied by 1.414214. For example, 50 mV gives 0.05 / 0.1
									// = 0.5, then 0.7071. If mX1 is 0.75, DACPUSH = 1048 × 0.75 /
									// 0.7071 ≈ 1111.6, which is inside 838 to 1258. A zero result
									// keeps the previous factor.
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									mY1 = (mY1 / DACshunt) * 1.414214F;
									DACPUSH = mY1 != 0 ? DACPUSH * mX1 / mY1 : DACPUSH;
									DACPULL = DACPUSH;

									// Push and pull are marked calibrated together. CalibCheck has
									// already moved to step 2 before the working file is saved.
									if (CalibCheck(formCalib, DACPUSH, DACPUSHHI, DACPUSHLO))
									{
										DACPUSHCAL = true;
										DACPULLCAL = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Step 2 calibrates current gain index 0 against Ishunt[0], with the reading
					// taken from the test's mfIfilt.
					case 2:	//Current gain calibration (filtered)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating IC gain0",
									("METER: mVAC" + "\n" + "SHUNT: " + Convert.ToString(Ishunt[0] * 1000.0F) + " mOhm"));							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Current gain cal
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.IGainIndex = 0;
								objTest.mTestParams.Offset = 0.81F;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mVAC",
									false,
									1))						//- Gain_I test so iType = 1
									mX1 = objTest.mfIfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								//- Special processing
								if (CalibProcess(formCalib, out strResult))
								{
									// For example, 10 mVAC gives 0.01 / 0.1 = 0.1 A. With mfIfilt
									// 1000, IM[0] = 0.0001, which is inside 0.00005 to 0.00015.
									mY1 = (Convert.ToSingle(strResult) / 1000.0F) / Ishunt[0];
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

					// Steps 3 to 6 share one pattern, changing only VGainIndex, the shunt shown
					// and the VM index they fill.
					case 3:	//Voltage gain calibration (filtered) (gain 2)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating V gain2",
									("SHUNT: " + Convert.ToString(Vshunt[2] * 1000.0F) + " mOhm"));							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Voltage gain cal (filtered) (gain 2)
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.VGainIndex = 2;
								objTest.mTestParams.IGainIndex = 0;
								objTest.mTestParams.Offset = 0.81F;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mOhm",
									false,
									2))						//- Gain_V test so iType = 2
								{
									// Keeps both the voltage reading and the measured rms current,
									// because phase 2 needs both.
									mX1 = objTest.mfVfilt;
									mX2 = objTest.mfIrms;
								}

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								//- Special processing
								if (CalibProcess(formCalib, out strResult))
								{
									// The operator enters a resistance in mOhm, and multiplying by
									// the measured current gives a voltage. For example, 100 mOhm
									// with mX2 0.5 gives mY1 0.05. With mX1 5000, VM[2] = 0.00001,
									// which is inside 0.0000049 to 0.000015.
									mY1 = mX2 * (Convert.ToSingle(strResult) / 1000.0F);
									VM[2] = mX1 != 0 ? mY1 / mX1 : VM[2];

									if (CalibCheck(formCalib, VM[2], VMHI[2], VMLO[2]))
									{
										VCAL[2] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 3, for gain index 3 and Vshunt[3].
					case 4:	//Voltage gain calibration (filtered) (gain 3)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating V gain3",
									("SHUNT: " + Convert.ToString(Vshunt[3] * 1000.0F) + " mOhm"));							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Voltage gain cal (filtered) (gain 3)
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.VGainIndex = 3;
								objTest.mTestParams.IGainIndex = 0;
								objTest.mTestParams.Offset = 0.81F;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mOhm",
									false,
									2))						//- Gain_V test so iType = 2
								{
									mX1 = objTest.mfVfilt;
									mX2 = objTest.mfIrms;
								}

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								//- Special processing
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = mX2 * (Convert.ToSingle(strResult) / 1000.0F);
									VM[3] = mX1 != 0 ? mY1 / mX1 : VM[3];

									if (CalibCheck(formCalib, VM[3], VMHI[3], VMLO[3]))
									{
										VCAL[3] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 3, for gain index 4 and Vshunt[4].
					case 5:	//Voltage gain calibration (filtered) (gain 4)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating V gain4",
									("SHUNT: " + Convert.ToString(Vshunt[4] * 1000.0F) + " mOhm"));							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Voltage gain cal (filtered) (gain 4)
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.VGainIndex = 4;
								objTest.mTestParams.IGainIndex = 0;
								objTest.mTestParams.Offset = 0.81F;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mOhm",
									false,
									2))						//- Gain_V test so iType = 2
								{
									mX1 = objTest.mfVfilt;
									mX2 = objTest.mfIrms;
								}

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								//- Special processing
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = mX2 * (Convert.ToSingle(strResult) / 1000.0F);
									VM[4] = mX1 != 0 ? mY1 / mX1 : VM[4];

									if (CalibCheck(formCalib, VM[4], VMHI[4], VMLO[4]))
									{
										VCAL[4] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					case 6:	//Voltage gain calibration (filtered) (gain 5)
						switch (miSubState) 
						{
							case 0:
								// Formats with at most three decimals, so the 0.333 mOhm shunt
								// prints compactly.
								float fTemp = Vshunt[5] * 1000.0F;
								CalibSetup(
									formCalib,
									"Calibrating V gain5",
									("SHUNT: " + fTemp.ToString("0.###") + " mOhm"));							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);		//Voltage gain cal (filtered) (gain 5)
								objTest.mTestParams.Isource = 2;
								objTest.mTestParams.VGainIndex = 5;
								objTest.mTestParams.IGainIndex = 0;
								objTest.mTestParams.Offset = 0.81F;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mOhm",
									false,
									2))							//- Gain_V test so iType = 2
								{
									mX1 = objTest.mfVfilt;
									mX2 = objTest.mfIrms;
								}

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								//- Special processing
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = mX2 * (Convert.ToSingle(strResult) / 1000.0F);
									VM[5] = mX1 != 0 ? mY1 / mX1 : VM[5];

									if (CalibCheck(formCalib, VM[5], VMHI[5], VMLO[5]))
									{
										VCAL[5] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Steps 7 to 14 calibrate DC voltage gain indices 1 to 8 with test type 9 at
					// 400 samples and 800 sample frequency. Steps 12 to 14 take the entry in mVDC.
					case 7:	//DCV 100 gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain1",
									"METER: VDC" + "\n" + "SOURCE: 24 VDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV100 gain cal (gain 1)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 1;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"VDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// For example, a 24 VDC entry with mfXfilt 2730 gives DCVM[1]
									// ≈ 0.00879, which is inside 0.0044 to 0.013.
									mY1 = Convert.ToSingle(strResult);
									DCVM[1] = mX1 != 0 ? mY1 / mX1 : DCVM[1];

									if (CalibCheck(formCalib, DCVM[1], DCVMHI[1], DCVMLO[1]))
									{
										DCVCAL[1] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 7, for DC gain index 2.
					case 8:	//DCV 30 gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain2",
									"METER: VDC" + "\n" + "SOURCE: 12 VDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV30 gain cal (gain 2)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 2;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"VDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									DCVM[2] = mX1 != 0 ? mY1 / mX1 : DCVM[2];

									if (CalibCheck(formCalib, DCVM[2], DCVMHI[2], DCVMLO[2]))
									{
										DCVCAL[2] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 7, for DC gain index 3.
					case 9: //DCV 12 gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain3",
									"METER: VDC" + "\n" + "SOURCE: 12 VDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV12 gain cal (gain 3)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 3;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"VDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									DCVM[3] = mX1 != 0 ? mY1 / mX1 : DCVM[3];

									if (CalibCheck(formCalib, DCVM[3], DCVMHI[3], DCVMLO[3]))
									{
										DCVCAL[3] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 7, for DC gain index 4.
					case 10: //DCV 6 gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain4",
									"METER: VDC" + "\n" + "SOURCE: 2 VDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV6 gain cal (gain 4)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 4;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"VDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									DCVM[4] = mX1 != 0 ? mY1 / mX1 : DCVM[4];

									if (CalibCheck(formCalib, DCVM[4], DCVMHI[4], DCVMLO[4]))
									{
										DCVCAL[4] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 7, for DC gain index 5.
					case 11: //DCV 1.2 gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain5",
									"METER: VDC" + "\n" + "SOURCE: 1.4 VDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV1.2 gain cal (gain 5)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 5;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"VDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									DCVM[5] = mX1 != 0 ? mY1 / mX1 : DCVM[5];

									if (CalibCheck(formCalib, DCVM[5], DCVMHI[5], DCVMLO[5]))
									{
										DCVCAL[5] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 7, for DC gain index 6; the reference is entered in
					// mVDC.
					case 12: //DCV 240mV gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain6",
									"METER: mVDC" + "\n" + "SOURCE: 240 mVDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV240mV gain cal (gain 6)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 6;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mVDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// Millivolts are converted to volts first. For example, 240 mV
									// gives 0.24, and with mfXfilt 5500 the ratio is ≈ 0.0000436,
									// which is inside 0.000022 to 0.000065.
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									DCVM[6] = mX1 != 0 ? mY1 / mX1 : DCVM[6];

									if (CalibCheck(formCalib, DCVM[6], DCVMHI[6], DCVMLO[6]))
									{
										DCVCAL[6] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 12, for DC gain index 7.
					case 13: //DCV 40mV gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain7",
									"METER: mVDC" + "\n" + "SOURCE: 40 mVDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV40mV gain cal (gain 7)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 7;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mVDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									DCVM[7] = mX1 != 0 ? mY1 / mX1 : DCVM[7];

									if (CalibCheck(formCalib, DCVM[7], DCVMHI[7], DCVMLO[7]))
									{
										DCVCAL[7] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 12, for DC gain index 8.
					case 14: //DCV 7mV gain calibration
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating DCV gain8",
									"METER: mVDC" + "\n" + "SOURCE: 7 mVDC");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//DCV7mV gain cal (gain 8)
								objTest.mTestParams.Adc3mux = 2;
								objTest.mTestParams.DCVGainIndex = 8;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 400;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mVDC",
									false,
									3))						//- DCV test so iType = 3
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									DCVM[8] = mX1 != 0 ? mY1 / mX1 : DCVM[8];

									if (CalibCheck(formCalib, DCVM[8], DCVMHI[8], DCVMLO[8]))
									{
										DCVCAL[8] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;


					// Steps 15 to 24 alternate in pairs for each external gain index 0 to 4. The
					// odd step uses test type 3 and fills EIM/EICAL. The even step uses test type
					// 9 at 800 samples and fills EIMU/EIUCAL. Both pass true for bUseCT.
					case 15:	//Ext. current gain cal (gain 0)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating EI gain0",
									"SOURCE: 75A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Ext. current gain cal (gain 0)
								objTest.mTestParams.EIGainIndex = 0;
								objTest.mTestParams.Amplitude = 0F;
								objTest.mTestParams.Offset = 0F;
								objTest.mTestParams.Isource = 0;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// For example, 75 A with mfXfilt 3061 gives EIM[0] ≈ 0.0245,
									// which is inside 0.012 to 0.037.
									mY1 = Convert.ToSingle(strResult);
									EIM[0] = mX1 != 0 ? mY1 / mX1 : EIM[0];

									if (CalibCheck(formCalib, EIM[0], EIMHI[0], EIMLO[0]))
									{
										EICAL[0] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Writes EIMU[0] and EIUCAL[0]; the screen title calls this step unfiltered.
					case 16:	//Ext. current gain cal (filtered) (gain 0)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating EI gain0 (unfiltered)",
									"SOURCE: 75A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Ext. current gain cal (filtered) (gain 0)
								objTest.mTestParams.EIGainIndex = 0;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									EIMU[0] = mX1 != 0 ? mY1 / mX1 : EIMU[0];

									if (CalibCheck(formCalib, EIMU[0], EIMUHI[0], EIMULO[0]))
									{
										EIUCAL[0] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 15, for external gain index 1.
					case 17:	//Ext. current gain cal (gain 1)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating EI gain1",
									"SOURCE: 12A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Ext. current gain cal (gain 1)
								objTest.mTestParams.EIGainIndex = 1;
								objTest.mTestParams.Amplitude = 0F;
								objTest.mTestParams.Offset = 0F;
								objTest.mTestParams.Isource = 0;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									EIM[1] = mX1 != 0 ? mY1 / mX1 : EIM[1];

									if (CalibCheck(formCalib, EIM[1], EIMHI[1], EIMLO[1]))
									{
										EICAL[1] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 16, for external gain index 1.
					case 18:	//Ext. current gain cal (filtered) (gain 1)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating EI gain1 (unfiltered)",
									"SOURCE: 12A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Ext. current gain cal (filtered) (gain 1)
								objTest.mTestParams.EIGainIndex = 1;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									EIMU[1] = mX1 != 0 ? mY1 / mX1 : EIMU[1];

									if (CalibCheck(formCalib, EIMU[1], EIMUHI[1], EIMULO[1]))
									{
										EIUCAL[1] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 15, for external gain index 2.
					case 19:	//Ext. current gain cal (gain 2)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating EI gain2",
									"SOURCE: 2A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Ext. current gain cal (gain 2)
								objTest.mTestParams.EIGainIndex = 2;
								objTest.mTestParams.Amplitude = 0F;
								objTest.mTestParams.Offset = 0F;
								objTest.mTestParams.Isource = 0;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									EIM[2] = mX1 != 0 ? mY1 / mX1 : EIM[2];

									if (CalibCheck(formCalib, EIM[2], EIMHI[2], EIMLO[2]))
									{
										EICAL[2] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 16, for external gain index 2.
					case 20:	//Ext. current gain cal (filtered) (gain 2)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating EI gain2 (unfiltered)",
									"SOURCE: 2A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Ext. current gain cal (filtered) (gain 2)
								objTest.mTestParams.EIGainIndex = 2;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"Amps(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									EIMU[2] = mX1 != 0 ? mY1 / mX1 : EIMU[2];

									if (CalibCheck(formCalib, EIMU[2], EIMUHI[2], EIMULO[2]))
									{
										EIUCAL[2] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 15, for external gain index 3.
					case 21:	//Ext. current gain cal (gain 3)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating EI gain3",
									"SOURCE: 300mA @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Ext. current gain cal (gain 3)
								objTest.mTestParams.EIGainIndex = 3;
								objTest.mTestParams.Amplitude = 0F;
								objTest.mTestParams.Offset = 0F;
								objTest.mTestParams.Isource = 0;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mA(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// Indices 3 and 4 take the entry in mA. For example, 300 mA
									// gives 0.3, and with mfXfilt 2290 the ratio is ≈ 0.000131,
									// which is inside 0.000066 to 0.0002.
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									EIM[3] = mX1 != 0 ? mY1 / mX1 : EIM[3];

									if (CalibCheck(formCalib, EIM[3], EIMHI[3], EIMLO[3]))
									{
										EICAL[3] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 16, for external gain index 3.
					case 22:	//Ext. current gain cal (filtered) (gain 3)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating EI gain3 (unfiltered)",
									"SOURCE: 300mA @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Ext. current gain cal (filtered) (gain 3)
								objTest.mTestParams.EIGainIndex = 3;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mA(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									EIMU[3] = mX1 != 0 ? mY1 / mX1 : EIMU[3];

									if (CalibCheck(formCalib, EIMU[3], EIMUHI[3], EIMULO[3]))
									{
										EIUCAL[3] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 15, for external gain index 4.
					case 23:	//Ext. current gain cal (gain 4)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating EI gain4",
									"SOURCE: 50mA @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(3);	//Ext. current gain cal (gain 4)
								objTest.mTestParams.EIGainIndex = 4;
								objTest.mTestParams.Amplitude = 0F;
								objTest.mTestParams.Offset = 0F;
								objTest.mTestParams.Isource = 0;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mA(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									EIM[4] = mX1 != 0 ? mY1 / mX1 : EIM[4];

									if (CalibCheck(formCalib, EIM[4], EIMHI[4], EIMLO[4]))
									{
										EICAL[4] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Same sequence as step 16, for external gain index 4.
					case 24:	//Ext. current gain cal (filtered) (gain 4)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating EI gain4 (unfiltered)",
									"SOURCE: 50mA @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Ext. current gain cal (filtered) (gain 4)
								objTest.mTestParams.EIGainIndex = 4;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mA(rms)",
									true,
									4))						//- CT test so iType = 4
									mX1 = objTest.mfXfilt;

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult) / 1000.0F;
									EIMU[4] = (mX1 != 0) ? mY1 / mX1 : EIMU[4];

									if (CalibCheck(formCalib, EIMU[4], EIMUHI[4], EIMULO[4]))
									{
										EIUCAL[4] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Step 25 calibrates voltage gain index 1 with test type 9 and no internal
					// current source; the operator supplies the 3 A shown on screen.
					case 25: //Push gain cal (filt) (gain 1)
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib,
									"Calibrating V gain1",
									"SHUNT: " + Convert.ToString(Vshunt[1] * 1000.0F) + " mOhm" + "\n" +
									"CURRENT: 3.00A @ 50Hz");							
								break;

							case 1:
								//- Configure
								objTest = new clsTest(9);	//Voltage(push) gain cal (filtered) (gain 1)
								objTest.mTestParams.Isource = 0;
								objTest.mTestParams.VGainIndex = 1;
								objTest.mTestParams.Offset = 0.0F;
								objTest.mTestParams.Amplitude = -0.1F;
								objTest.mTestParams.Freq0 = 0.0F;
								objTest.mTestParams.SampleCount = 800;
								objTest.mTestParams.SampleFreq = 800;

								//- Use this COMMON method for the rest:
								if (CalibExecute(
									formCalib,
									objTest,
									"mOhm",
									false,
									2))						//- Gain_V test so iType = 2
								{
									mX1 = objTest.mfVfilt;
									// The current is the fixed 3.0 A the operator was told to
									// apply, not a measured value.
									mX2 = 3.0F;
								}

								//- Done
								objTest.Dispose(); objTest = null;
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									// For example, 100 mOhm gives 3.0 × 0.1 = 0.3 V. With mfVfilt
									// 5093, VM[1] ≈ 0.0000589, which is inside 0.000029 to
									// 0.000088.
									mY1 = mX2 * (Convert.ToSingle(strResult) / 1000.0F);
									VM[1] = mX1 != 0 ? mY1 / mX1 : VM[1];

									if (CalibCheck(formCalib, VM[1], VMHI[1], VMLO[1]))
									{
										VCAL[1] = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Step 26 does its own phase 1 instead of CalibExecute, reading the battery
					// voltage directly, but follows the same screen, LED and phase changes.
					case 26: //Battery voltage gain cal
						switch (miSubState) 
						{
							case 0:
								CalibSetup(
									formCalib, 
									"Calibrating Battery Voltage",
									"METER: VDC");							
								break;

							case 1:
								formCalib.labelActionText.Text = "Performing calibration...";
								formCalib.labelNextText.Text = "";
								clsTest.SetLEDstate(LED.Yellow);

								//- Update the LM75A and AD7415 ADC readings
								if (utility.gobjSystem.Toshiba.UpdateVoltsTemp())
								{
									float fTemp, fVolts;

									//- Read the LM75A
									utility.gobjSystem.Toshiba.ReadVoltsTemp(out fVolts, out fTemp);

									//- Convert to meaningful units
									mX1 = fVolts / BATTV;

									//- Update screen, get user input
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
									// A failed update aborts the wizard through the -1 state.
									miState = -1;
								}
								break;

							case 2:
								if (CalibProcess(formCalib, out strResult))
								{
									mY1 = Convert.ToSingle(strResult);
									// Continuing the example, an entry of 3.9 VDC over 1.2 gives
									// BATTV = 3.25, which is inside 3.0 to 3.6.
									BATTV = mY1 / mX1;
									BATTV = (mX1 != 0) ? (mY1 / mX1) : BATTV;

									if (CalibCheck(formCalib, BATTV, BATTVHI, BATTVLO))
									{
										BATTVCAL = true;
										SaveCalibration(true);
									}
								}
								break;
						}
						break;

					// Step 27 collects the serial number. It has no range check and is accepted
					// whenever the text is not empty.
					case 27:	//Serial Number
						switch (miSubState) 
						{
							case 0:
								formCalib.labelCounterText.Text = miState.ToString();
								formCalib.labelStatusText.Text = "Serial Number";
								formCalib.labelActionText.Text = "Please enter the serial number.";
								formCalib.labelData.Text = "S/N:";
								formCalib.labelUnitsText.Text = "";
								formCalib.labelNextText.Text = "Press RED button to continue";
								// Switches the on-screen keypad to accept letters as well as
								// digits.
								formCalib.mobjANKeypad.AlphaMode = true;

								formCalib.textData.Text = utility.gobjInfo.SerialNumber;
								formCalib.textData.Show();
								formCalib.textData.Focus();
								miSubState++;
								break;

							case 1:
								// An empty entry leaves the step and phase unchanged, so the next
								// press checks the text box again.
								if (formCalib.textData.Text.Length > 0) 
								{
									SerialNumber = formCalib.textData.Text;
									SaveCalibration(true);
									miSubState = 0;
									// Advancing to step 28 satisfies the loop condition, so the
									// save screen appears in the same call.
									miState++;
								}

								break;
						}
						break;

					//---Store the calibration data info.
					case miMaxState:
						switch (miSubState) 
						{
							case 0:
								formCalib.labelCounterText.Text = miState.ToString();
								formCalib.labelStatusText.Text = "Done";
								formCalib.labelActionText.Text = "Press the RED button to save the calibration data or exit to cancel.";
								formCalib.labelData.Text = "";
								formCalib.textData.Hide();
								formCalib.labelUnitsText.Text = "";
								formCalib.labelNextText.Text = "Press RED button to save data";
								miSubState++;
								break;

							case 1:
								// Only the permanent save counts; the working file is then
								// deleted. The serial number goes to utility.gobjInfo, which calls
								// Backup before Save.
								if (SaveCalibration(false))
								{
									//-Permanent-
									DeleteCalibration(true);
								
									//Save the serial number:
									utility.gobjInfo.SerialNumber = SerialNumber;
									utility.gobjInfo.Backup();
									utility.gobjInfo.Save();

									return true;
								}
								else
								{
									// A failed permanent save ends in the failure screen below.
									miState = -1;
									break;
								}
						}
						break;
				}

				//---A completed step goes straight on to the next one
			} while (iStartState > 0 && iStartState < miMaxState && miState == iStartState + 1);

			// Any state still in 0 to 28 simply waits for the next press. Only an out-of-range
			// state, in practice -1, reaches the failure screen.
			if (miState >= 0 && miState <= miMaxState) return false;

			formCalib.labelCounterText.Text = "#";
			formCalib.labelStatusText.Text = "INTERNAL ERROR";
			formCalib.labelActionText.Text = "### CALIBRATION FAILED - PLEASE EXIT ###";
			formCalib.labelData.Text = "";
			formCalib.textData.Hide();
			formCalib.labelUnitsText.Text = "";
			formCalib.labelNextText.Text = "";
			return false;
		}

	 	#endregion Setup & Calibration


		#region Automatic temperature compensation

		/// <summary>
		/// Automatic temperature compensation is not required presently (06-19-2007).  Currently, a NULL stub only. Return the input unchanged.
		/// </summary>
		public float CompensateTemp(float fInput, float fTemp)
		{
			return fInput;
		}

		#endregion Automatic temperature compensation


		#region Common Implementation: Utilities

		/// <summary>
		/// Requires exactly the 27 flags the wizard sets: DAC push and pull, current 0, voltage 1
		/// to 5, DC voltage 1 to 8, both external sets 0 to 4, and the battery. Other array slots
		/// are ignored. A step skipped with NextState keeps its flag as loaded.
		/// </summary>
		public bool IsCalibrated()
		{
			bool bIsCalibrated = (DACPUSHCAL && DACPULLCAL);
			bIsCalibrated      = bIsCalibrated && ICAL[0];
			bIsCalibrated      = (bIsCalibrated) && (VCAL[1] && VCAL[2] && VCAL[3] && VCAL[4] && VCAL[5]);
			bIsCalibrated      = (
				bIsCalibrated
				) && (
					DCVCAL[1] && DCVCAL[2] && DCVCAL[3] && DCVCAL[4] && DCVCAL[5] &&
					DCVCAL[6] && DCVCAL[7] && DCVCAL[8])
				;
			bIsCalibrated      = bIsCalibrated && EICAL[0] && EICAL[1] && EICAL[2] && EICAL[3] && EICAL[4];
			bIsCalibrated      = (
				bIsCalibrated
				) && (
					EIUCAL[0] && EIUCAL[1] && EIUCAL[2] && EIUCAL[3] && EIUCAL[4])
				;
			bIsCalibrated      = bIsCalibrated && BATTVCAL;

			return bIsCalibrated;
		}
	
		#endregion Common Implementation: Utilities
	 
	 
		#region Helpers 

		/// <summary>
		/// Converts all stored calibration to and from one XML string. Elements are named
		/// Cal/Ratio/Offset plus the index inside a group element per measurement type, under a
		/// BITE3.CALIBRATION root.
		/// </summary>
		private string XML
		{
			get
			{
				try
				{
					string strOut;
					string strTemp = "";

					//-- Setup()
					strTemp += clsXMLUtil.xmlBuildElement("CalSchema", CalSchema.ToString());
					// Records the current date on every save, not the CalibDate field.
					strTemp += clsXMLUtil.xmlBuildElement("CalibDate", utility.ToBITE3DateTime(DateTime.Today));
					strTemp += clsXMLUtil.xmlBuildElement("SerialNumber", SerialNumber);

					//-- Push
					strOut = "";
					strOut += clsXMLUtil.xmlBuildElement("PushCal", DACPUSHCAL.ToString());
					strOut += clsXMLUtil.xmlBuildElement("Push", DACPUSH.ToString());
					strOut += clsXMLUtil.xmlBuildElement("PullCal", DACPULLCAL.ToString());
					strOut += clsXMLUtil.xmlBuildElement("Pull", DACPULL.ToString());
					strTemp += clsXMLUtil.xmlBuildElement("DAC", strOut);

					//-- Current gains
					strOut = "";
					// Writes all 10 slots, so the file always holds Cal0…Cal9, Ratio0…Ratio9 and
					// Offset0…Offset9 in each group, used or not.
					for (int z = 0; z < IM.Length; z++) 
					{
						strOut += clsXMLUtil.xmlBuildElement("Cal" + z.ToString(), ICAL[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Ratio" + z.ToString(), IM[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Offset" + z.ToString(), IB[z].ToString());
					}
					strTemp += clsXMLUtil.xmlBuildElement("Current", strOut);

					//-- Voltage gains
					strOut = "";
					for (int z = 0; z < VM.Length; z++) 
					{
						strOut += clsXMLUtil.xmlBuildElement("Cal" + z.ToString(), VCAL[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Ratio" + z.ToString(), VM[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Offset" + z.ToString(), VB[z].ToString());
					}
					strTemp += clsXMLUtil.xmlBuildElement("Voltage", strOut);

					//-- DCV gains
					strOut = "";
					for (int z = 0; z < DCVM.Length; z++) 
					{
						strOut += clsXMLUtil.xmlBuildElement("Cal" + z.ToString(), DCVCAL[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Ratio" + z.ToString(), DCVM[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Offset" + z.ToString(), DCVB[z].ToString());
					}
					strTemp += clsXMLUtil.xmlBuildElement("DCVoltage", strOut);

					//-- Ext. current gains
					strOut = "";
					for (int z = 0; z < EIM.Length; z++) 
					{
						strOut += clsXMLUtil.xmlBuildElement("Cal" + z.ToString(), EICAL[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Ratio" + z.ToString(), EIM[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Offset" + z.ToString(), EIB[z].ToString());
					}
					strTemp += clsXMLUtil.xmlBuildElement("ExternalCurrent", strOut);

					//-- Ext. current gains (unfiltered)
					strOut = "";
					for (int z = 0; z < EIMU.Length; z++) 
					{
						strOut += clsXMLUtil.xmlBuildElement("Cal" + z.ToString(), EIUCAL[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Ratio" + z.ToString(), EIMU[z].ToString());
						strOut += clsXMLUtil.xmlBuildElement("Offset" + z.ToString(), EIBU[z].ToString());
					}
					strTemp += clsXMLUtil.xmlBuildElement("ExternalCurrentU", strOut);

					//-- Battery voltage
					strOut = "";
					strOut += clsXMLUtil.xmlBuildElement("Cal", BATTVCAL.ToString());
					strOut += clsXMLUtil.xmlBuildElement("Factor", BATTV.ToString());
					strTemp += clsXMLUtil.xmlBuildElement("BattVoltage", strOut);

					//-- Done
					return clsXMLUtil.xmlBuildElement("BITE3.CALIBRATION", strTemp);
				}
				catch (Exception objExp) 
				{
					// Returning "" means SaveCalibration writes an empty file instead of failing.
					utility.LogError("Saving Calibration: ", objExp.Message);
					return "";
				}
			}

			set
			{
				try 
				{
					//-Setup the XML reader
					XmlDocument objDocument = new XmlDocument();
					// A null resolver stops XmlDocument from fetching external DTDs or entities
					// while parsing.
					objDocument.XmlResolver = null;
					objDocument.LoadXml(value);
					XmlNode objNode = objDocument.GetElementsByTagName("BITE3.CALIBRATION").Item(0);
				
					//-- Setup()
					CalSchema = Convert.ToInt32(clsXMLUtil.xmlReadElement(objNode, "CalSchema"));
					CalibDate = utility.FromBITE3DateTime(clsXMLUtil.xmlReadElement(objNode, "CalibDate"));
					SerialNumber = clsXMLUtil.xmlReadElement(objNode, "SerialNumber");
				
					//-- DAC
					DACPUSHCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "DAC", "PushCal"));
					DACPUSH = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "DAC", "Push"));
					DACPULLCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "DAC", "PullCal"));
					DACPULL = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "DAC", "Pull"));

					//-- Load Current gains
					for (int z = 0; z < IM.Length; z++) 
					{
						ICAL[z]	= Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "Current", "Cal" + z.ToString()));
						IM[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "Current", "Ratio" + z.ToString()));
						IB[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "Current", "Offset" + z.ToString()));
					}

					//-- Voltage gains
					for (int z = 0; z < VM.Length; z++) 
					{
						VCAL[z]	= Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "Voltage", "Cal" + z.ToString()));
						VM[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "Voltage", "Ratio" + z.ToString()));
						VB[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "Voltage", "Offset" + z.ToString()));
					}
				
					//-- DCV gains
					for (int z = 0; z < DCVM.Length; z++) 
					{
						DCVCAL[z]	= Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "DCVoltage", "Cal" + z.ToString()));
						DCVM[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "DCVoltage", "Ratio" + z.ToString()));
						DCVB[z] = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "DCVoltage", "Offset" + z.ToString()));
					}
				
					//-- Load Ext. current gains
					for (int z = 0; z < EIM.Length; z++) 
					{
						EICAL[z] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrent", "Cal" + z.ToString()));
						EIM[z]   = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrent", "Ratio" + z.ToString()));
						EIB[z]   = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrent", "Offset" + z.ToString()));
					}

					//-- Load Ext. current gains (unfiltered)
					for (int z = 0; z < EIMU.Length; z++) 
					{
						EIUCAL[z] = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrentU", "Cal" + z.ToString()));
						EIMU[z]   = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrentU", "Ratio" + z.ToString()));
						EIBU[z]   = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "ExternalCurrentU", "Offset" + z.ToString()));
					}

					//-- Battery voltage
					BATTVCAL = Convert.ToBoolean(clsXMLUtil.xmlReadElementL2(objNode, "BattVoltage", "Cal"));
					BATTV = Convert.ToSingle(clsXMLUtil.xmlReadElementL2(objNode, "BattVoltage", "Factor"));

				}
				catch (Exception objExp) 
				{
					utility.LogError("Loading Calibration: ", objExp.Message);
				}
			} 		
		}

		/// <summary>
		/// Sets nominal values for every factor so that checks and measurements work before any
		/// calibration. Each default lies inside its HI/LO range from the constructor. For example,
		/// BATTV is 3.3 within 3.0 to 3.6, and DCVM[8] is 0.00000124 within 0.00000062 to
		/// 0.0000019. All calibrated flags are left unchanged.
		/// </summary>
		private void SetDefaultCalibration()
		{
			int z;
			
			// Initialize these defaults so we will not get overlimit errors up front for no apparent reason.

			CalSchema = mCALSCHEMA;
			CalibDate = DateTime.Parse(mNOCALDATE);
			SerialNumber = "---";

			// Sets every slot to ratio 1 and offset 0 first. The used indices are then overwritten
			// with their nominal ratios below.
			for (z = 0; z < 10; z++)
			{
				IM[z] = 1.0F;   IB[z] = 0.0F;  
				VM[z] = 1.0F;   VB[z] = 0.0F;  
				DCVM[z] = 1.0F; DCVB[z] = 0.0F;
				EIM[z] = 1.0F;  EIB[z] = 0.0F; 
				EIMU[z] = 1.0F; EIBU[z] = 0.0F;
			}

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

			BATTV = 3.3F;
		}

		/// <summary>
		/// Shows a step's instructions and moves to phase 1, so the next press runs the
		/// measurement.
		/// </summary>
		private void CalibSetup(frmCalibrate formCal, string strStatusText, string strActionText)
		{
			formCal.labelCounterText.Text = miState.ToString();
			formCal.labelStatusText.Text = strStatusText;
			formCal.labelActionText.Text = strActionText;
			formCal.labelData.Text = "";
			formCal.textData.Hide();
			formCal.labelUnitsText.Text = "";
			formCal.labelNextText.Text = "Press RED button to start >>>";
			miSubState++;
		}

		/// <summary>
		/// Runs the configured test, asks it to update the gain selected by iType, and on success
		/// prompts for the reference value and moves to phase 2. Any test or gain failure lights
		/// the red LED and sets the state to -1.
		/// </summary>
		private bool CalibExecute(frmCalibrate formCal, clsTest classT, string strUnits, bool bUseCT, int iType)
		{
			formCal.labelActionText.Text = "Performing calibration...";
			formCal.labelNextText.Text = "";
			clsTest.SetLEDstate(LED.Yellow);
	
			float fTemp, fVolts, fCurrent;
			if (classT.DoTest(bUseCT, out fTemp, out fVolts, out fCurrent))
			{
				// Starting at 99 makes an unrecognised iType count as a failure.
				int err = 99;
				// Every gain update receives false for bNewCal and must report a change of 0 to
				// pass.
				bool bNewCal = false;
				int iChange = 0;

				switch (iType) 
				{
					case 0:	//Gain_DAC
						err = 0;
						break;
					case 1:	//Gain_I
						err = classT.UpdateGainI(bNewCal, out iChange);
						break;
					case 2:	//Gain_V
						err = classT.UpdateGainV(bNewCal, out iChange);
						break;
					case 3:	//Gain_AC(est) | Gain_DC
						err = classT.UpdateGainDC(bNewCal, out iChange);
						break;
					case 4:	//Gain_EI
						err = classT.UpdateGainCT(bNewCal, out iChange);
						break;
					default:
						break;
				}

				// A non-zero error or change is logged with the type and codes, and the wizard is
				// aborted instead of retried.
				if (err != 0 || iChange != 0)
				{
					//ERROR: updating gain
					clsTest.SetLEDstate(LED.Red);

					utility.LogEvent
					(
						"Calibration Error: " + 
						"iType=" + iType.ToString() + ", " + 
						"iError=" + err.ToString() + ", " +
						"iChange=" + iChange.ToString()
						);
					miState = -1;
					return false;
				}
				else
				{
					//SUCCESS
					formCal.labelActionText.Text = "Enter results";
					formCal.labelData.Text = "Data:";
					formCal.textData.Text = "";
					formCal.textData.Show();
					formCal.textData.Focus();
					formCal.labelUnitsText.Text = strUnits;
					formCal.labelNextText.Text = "Press RED button to continue >>>";
					clsTest.SetLEDstate(LED.Green);
				
					miSubState++;
					return true;
				}	
			}
			else
			{
				//ERROR: DoTest() error
				clsTest.SetLEDstate(LED.Red);
				miState = -1;
				return false;
			}
		}

		/// <summary>
		/// Rejects blank or non-numeric text and leaves the phase at 2, so the operator can correct
		/// the entry and press again. A true result guarantees the text passed
		/// utility.IsValidNumber before the callers convert it.
		/// </summary>
		private bool CalibProcess(frmCalibrate formCal, out string strResult)
		{
			strResult = formCal.textData.Text;

			if (strResult.Trim() != "" && utility.IsValidNumber(strResult)) 
			{
				return(true);
			}
			else
			{
				formCal.labelActionText.Text = "### PLEASE RE-ENTER THE DATA ###";
				return false;
			}
		}

		/// <summary>
		/// Inclusive range check that always returns the phase to 0. In range, it advances the
		/// step. Out of range, the same step restarts from its instructions. The rejected factor
		/// stays in its field, but its flag is not set and the working file is not saved.
		/// </summary>
		private bool CalibCheck(frmCalibrate formCal, float fValue, float fHi, float fLo)
		{
			miSubState = 0;

			if (fValue >= fLo && fValue <= fHi)
			{
				miState++;
				return(true);
			}
			else
			{
				formCal.labelActionText.Text = "### OUT OF RANGE ###";
				return false;
			}
		}

		#endregion Helpers


	}
}
