/*
 * Holds the settings for one BITE3 test, used both to drive a DAC waveform and to set up the
 * measurement chain, and converts them between fields, XML and comma-separated text. The
 * constructor takes a frequency from global configuration and derives the sample rate and sample
 * count from it. The XML and CSV properties each write and read the 27 fields in a fixed order, so
 * a change on one side of a format needs the same change on the other. CreateWave packs a six-byte
 * header and 12-bit DAC codes scaled by the system calibration. CreateWave2 returns the unscaled
 * float sum of two sine waves.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Bite3
{
	public class stTestParams
	{
		public ushort Adc3mux = 1;                      // ADC3 Multiplexer
		public ushort Isource = 3;                      // Sel of I-Source. refer to si_IXDALIN.h
		public ushort Ilevel = 0;                       // Default 0 (68mA) - High Driver MOD-6000-6001
		public ushort IGainIndex = 0;                   // Gain of I-Amp
		public ushort VGainIndex = 0;                   // Gain of V-Amp
		public ushort DCVGainIndex = 5;                 // Gian of DC-V
		public ushort DCVAttenIndex = 0;                // Attenuation of DC-V
		public ushort EIGainIndex = 0;                  // Gain of EI-Amp
		/// <summary>
		/// The default 11 is 8 + 2 + 1, which by the bit values listed here selects detector ranges
		/// 4, 2 and 1.
		/// </summary>
		public ushort Filters = 11;                     //0 - gnd, 1 - I detector range 1, 2 - I detector range2, 4 - I detecor range3, 8 - I detector range4
	                                                    //If you want to use more than 1 detector, just add 
		public ushort ACBypass = 0;                     // Switch between AC and DC coupling. 0 - DC, 1 - AC
		public ushort CounterScale = 1;                 // Default 1
		public ushort CounterCount = 0;
		/// <summary>
		/// Added to every scaled sample in CreateWave; 2048 sits mid-way in the 0..4095 clamp
		/// range, so a sample of zero lands at mid-scale.
		/// </summary>
		public ushort DACZero = 2048;
		/// <summary>
		/// In CreateWave a value above zero gives a sine wave, and zero or below gives a constant
		/// level; CreateWave2 also uses Freq1.
		/// </summary>
		public float Freq0;
		public float Freq1;
		public float Freq2;
		public float Freq3;
		public float Freq4;
		/// <summary>
		/// Total number of samples across all periods; CreateWave divides it by the samples per
		/// period to get the repeat count.
		/// </summary>
		public int SampleCount;
		public float Amplitude;
		public float Offset;
		/// <summary>
		/// Samples per second; CreateWave divides it by Freq0 to get the samples in one period.
		/// </summary>
		public ushort SampleFreq;
		public ushort SoakTime;			                // Time in miliseconds to wait before measurements after new waveform and settings are applied.
		public ushort TPFlags;							// Enables internal BITE checks of alignment jumpers before and after BITE to validate consistency of measurements at two different ADC multiplexer settings
		/// <summary>
		/// Written as the first packet byte, so a value above 255 makes CreateWave fail.
		/// </summary>
		public ushort WaveNum;
		public byte CT_ID;                      // Code Table
		public byte LS_ID;                      // Line Section

		public stTestParams()
		{
            // A nonzero configured Frequency selects the first frequency item (index 0); zero
            // selects the second (index 1).
            int nFrequency = (utility.gobjInfo.Frequency != 0 ? 0 : 1);

            Freq0 = Convert.ToSingle(utility.gobjInfo.mcolFrequencyItems[nFrequency]);
			Freq1 = 0;
			Freq2 = 0;
			Freq3 = 0;
			Freq4 = 0;
			
            Amplitude = 0.71f;
			Offset = -0.81f;
            // For example, Freq0 = 50 gives SampleFreq = 800. The cast drops any fraction.
            SampleFreq = (ushort)(Freq0 * 16);
			// Starts as one second of samples, 800 for the 50 example.
			SampleCount = SampleFreq;
			SoakTime = 1;
            TPFlags = 0;
            WaveNum = 0;
            CT_ID = 0;
            LS_ID = 0;
        }

		public string XML
		{
			get
			{
				string xmlItems = "";

				xmlItems += clsXMLUtil.xmlBuildElement("Adc3mux", Adc3mux.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Isource", Isource.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Ilevel", Ilevel.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("IGainIndex", IGainIndex.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("VGainIndex", VGainIndex.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("DCVGainIndex", DCVGainIndex.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("DCVAttenIndex", DCVAttenIndex.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("EIGainIndex", EIGainIndex.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Filters", Filters.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("ACBypass", ACBypass.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("CounterScale", CounterScale.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("CounterCount", CounterCount.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("DACZero", DACZero.ToString());
				// Floats are written here with the current culture, unlike in CSV, which uses the
				// invariant culture.
				xmlItems += clsXMLUtil.xmlBuildElement("Freq0", Freq0.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Freq1", Freq1.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Freq2", Freq2.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Freq3", Freq3.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Freq4", Freq4.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("SampleCount", SampleCount.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Amplitude", Amplitude.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("Offset", Offset.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("SampleFreq", SampleFreq.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("SoakTime", SoakTime.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("TPFlags", TPFlags.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("WaveNum", WaveNum.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("CT_ID", CT_ID.ToString());
				xmlItems += clsXMLUtil.xmlBuildElement("LS_ID", LS_ID.ToString());
                // Every field element is wrapped in a single BITE3.TESTPARAMS element.
                return clsXMLUtil.xmlBuildElement("BITE3.TESTPARAMS", xmlItems);
			}
			set
			{
				System.Xml.XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(value);

				// Takes the first BITE3.TESTPARAMS element anywhere in the text, so it may be
				// nested inside a larger document.
				XmlNode node = xmlDocument.GetElementsByTagName("BITE3.TESTPARAMS").Item(0);

				// Fields are assigned one by one, so a conversion that throws leaves the earlier
				// fields already changed.
				Adc3mux = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "Adc3mux"));
				Isource = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "Isource"));
				Ilevel = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "Ilevel"));
				IGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "IGainIndex"));
				VGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "VGainIndex"));
				DCVGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "DCVGainIndex"));
				DCVAttenIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "DCVAttenIndex"));
				EIGainIndex = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "EIGainIndex"));
				Filters = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "Filters"));
				ACBypass = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "ACBypass"));
				CounterScale = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "CounterScale"));
				CounterCount = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "CounterCount"));
				DACZero = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "DACZero"));
				// Floats are parsed with the current culture to match the getter, so text written
				// under one culture must be read under the same one.
				Freq0 = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Freq0"));
				Freq1 = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Freq1"));
				Freq2 = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Freq2"));
				Freq3 = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Freq3"));
				Freq4 = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Freq4"));
				SampleCount = Convert.ToInt32(clsXMLUtil.xmlReadElement(node, "SampleCount"));
				Amplitude = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Amplitude"));
				Offset = Convert.ToSingle(clsXMLUtil.xmlReadElement(node, "Offset"));
				SampleFreq = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "SampleFreq"));
				SoakTime = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "SoakTime"));
				TPFlags = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "TPFlags"));
				WaveNum = Convert.ToUInt16(clsXMLUtil.xmlReadElement(node, "WaveNum"));
				CT_ID = Convert.ToByte(clsXMLUtil.xmlReadElement(node, "CT_ID"));
				LS_ID = Convert.ToByte(clsXMLUtil.xmlReadElement(node, "LS_ID"));
            }
		}

        public string CSV
        {
	        get
	        {
		        // Fields are separated by ", " and the last one, LS_ID, has no trailing separator.
		        string strCSV = Adc3mux.ToString() + ", ";

                strCSV = strCSV + Isource.ToString() + ", ";
		        strCSV = strCSV + Ilevel.ToString() + ", ";
		        strCSV = strCSV + IGainIndex.ToString() + ", ";
		        strCSV = strCSV + VGainIndex.ToString() + ", ";
		        strCSV = strCSV + DCVGainIndex.ToString() + ", ";
		        strCSV = strCSV + DCVAttenIndex.ToString() + ", ";
		        strCSV = strCSV + EIGainIndex.ToString() + ", ";
		        strCSV = strCSV + Filters.ToString() + ", ";
		        strCSV = strCSV + ACBypass.ToString() + ", ";
		        strCSV = strCSV + CounterScale.ToString() + ", ";
		        strCSV = strCSV + CounterCount.ToString() + ", ";
		        strCSV = strCSV + DACZero.ToString() + ", ";
		        strCSV = strCSV + Freq0.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + Freq1.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + Freq2.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + Freq3.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + Freq4.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + SampleCount.ToString() + ", ";
		        strCSV = strCSV + Amplitude.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + Offset.ToString(CultureInfo.InvariantCulture) + ", ";
		        strCSV = strCSV + SampleFreq.ToString() + ", ";
		        strCSV = strCSV + SoakTime.ToString() + ", ";
		        strCSV = strCSV + TPFlags.ToString() + ", ";
		        strCSV = strCSV + WaveNum.ToString() + ", ";
                strCSV = strCSV + CT_ID.ToString() + ", ";
                strCSV = strCSV + LS_ID.ToString();

                return strCSV;
	        }
	        set
	        {
		        // Split only on commas; the space left in front of each piece is accepted because
		        // Convert's default number styles allow surrounding whitespace. With fewer than 27
		        // pieces an IndexOutOfRangeException is thrown after the earlier fields have
		        // already been assigned.
		        string[] arrCSV = value.Split(',');

                Adc3mux = Convert.ToUInt16(arrCSV[0]);
                Isource = Convert.ToUInt16(arrCSV[1]);
		        Ilevel = Convert.ToUInt16(arrCSV[2]);
		        IGainIndex = Convert.ToUInt16(arrCSV[3]);
		        VGainIndex = Convert.ToUInt16(arrCSV[4]);
		        DCVGainIndex = Convert.ToUInt16(arrCSV[5]);
		        DCVAttenIndex = Convert.ToUInt16(arrCSV[6]);
		        EIGainIndex = Convert.ToUInt16(arrCSV[7]);
		        Filters = Convert.ToUInt16(arrCSV[8]);
		        ACBypass = Convert.ToUInt16(arrCSV[9]);
		        CounterScale = Convert.ToUInt16(arrCSV[10]);
		        CounterCount = Convert.ToUInt16(arrCSV[11]);
		        DACZero = Convert.ToUInt16(arrCSV[12]);
		        Freq0 = Convert.ToSingle(arrCSV[13], CultureInfo.InvariantCulture);
		        Freq1 = Convert.ToSingle(arrCSV[14], CultureInfo.InvariantCulture);
		        Freq2 = Convert.ToSingle(arrCSV[15], CultureInfo.InvariantCulture);
		        Freq3 = Convert.ToSingle(arrCSV[16], CultureInfo.InvariantCulture);
		        Freq4 = Convert.ToSingle(arrCSV[17], CultureInfo.InvariantCulture);
		        SampleCount = Convert.ToInt32(arrCSV[18]);
		        Amplitude = Convert.ToSingle(arrCSV[19], CultureInfo.InvariantCulture);
		        Offset = Convert.ToSingle(arrCSV[20], CultureInfo.InvariantCulture);
		        SampleFreq = Convert.ToUInt16(arrCSV[21]);
		        SoakTime = Convert.ToUInt16(arrCSV[22]);
		        TPFlags = Convert.ToUInt16(arrCSV[23]);
                WaveNum = Convert.ToUInt16(arrCSV[24]);
                CT_ID = Convert.ToByte(arrCSV[25]);		
                LS_ID = Convert.ToByte(arrCSV[26]);        
	        }
        }

        /// <summary>
        /// Returns true with a filled packet, or false with an empty array if any step throws, so
        /// callers must check the result. The packet layout is: wave number, number of repeats and
        /// data length in bytes, each as a 16-bit little-endian word, followed by one 16-bit
        /// little-endian DAC code per sample.
        /// </summary>
        public bool CreateWave(out byte[] arrWave)
        {
            try
            {
                if (Freq0 > 0)
                {
                    // Samples in one period. For example, 800 / 50 gives 16. Freq0 is truncated to
                    // a whole number first, so a Freq0 below 1 divides by zero and the method
                    // returns false.
                    ushort nSampleFreq = (ushort)(SampleFreq / (ushort)Freq0);
                    float fRadFreq = (float)(2 * System.Math.PI / (nSampleFreq));
                    
                    // With 16 samples this gives 38 bytes: a 6-byte header and 32 data bytes.
                    arrWave = new byte[nSampleFreq * 2 + 6];

                    arrWave[0] = Convert.ToByte(WaveNum);
                    arrWave[1] = 0;

                    // The repeat count, 800 / 16 = 50 in the example; more than 255 repeats makes
                    // Convert.ToByte throw and the method return false.
                    arrWave[2] = Convert.ToByte((ushort)(SampleCount / nSampleFreq));
                    arrWave[3] = 0;

                    // The data length fits in this one byte only up to 127 samples per period; a
                    // larger count throws and the method returns false.
                    arrWave[4] = Convert.ToByte(nSampleFreq * 2);
                    arrWave[5] = 0;
                    
                    bool bOutOfRange = false;
                    float nData;
                    for (int i = 0; i < nSampleFreq; i++)
                    {
                        // One full sine period: i runs from 0 to nSampleFreq - 1 with a step of 2π
                        // / nSampleFreq radians.
                        nData = (float)(Amplitude * System.Math.Sin(i * fRadFreq) + Offset);

                        // Negative and positive swings use separate calibration gains, DACPULL and
                        // DACPUSH, before the DACZero midpoint is added.
                        if (nData < 0)
                        {
                            nData = nData * utility.gobjSystem.Calibration.DACPULL + DACZero;
                        }
                        else
                        {
                            nData = nData * utility.gobjSystem.Calibration.DACPUSH + DACZero;
                        }

                        // Samples are clamped to the 0..4095 code range, and any clamp raises the
                        // flag so that one event is logged after the loop.
                        if (nData > 4095)
                        {
                            nData = 4095;
                            bOutOfRange = true;
                        }
                        if (nData < 0)
                        {
                            nData = 0;
                            bOutOfRange = true;
                        }

                        // Convert.ToUInt16 rounds to the nearest whole code, and the low byte is
                        // stored first.
                        arrWave[6 + i * 2] = Convert.ToByte(Convert.ToUInt16(nData) & 0xff);
                        arrWave[6 + i * 2 + 1] = Convert.ToByte(Convert.ToUInt16(nData) >> 8);
                    }

                    if (bOutOfRange)
                    {
                        utility.LogEvent("DAC output over limits!");
                    }
                }
                else
                {
                    // With no frequency the output is flat: SampleCount identical samples played
                    // once, as byte 2 shows.
                    arrWave = new byte[SampleCount * 2 + 6];

                    arrWave[0] = Convert.ToByte(WaveNum);
                    arrWave[1] = 0;

                    arrWave[2] = 1;
                    arrWave[3] = 0;

                    // Unlike the sine branch, the length is written as a full 16-bit value, low
                    // byte first.
                    arrWave[4] = Convert.ToByte((ushort)(SampleCount * 2) & 0xff);
                    arrWave[5] = Convert.ToByte((ushort)(SampleCount * 2) >> 8);

                    // The level is computed once. With the defaults, 0.71 + -0.81 = -0.10, which
                    // is negative, so it is scaled by DACPULL.
                    float nData = Amplitude + Offset;
                    if (nData < 0)
                    {
                        nData = nData * utility.gobjSystem.Calibration.DACPULL + DACZero;
                    }
                    else
                    {
                        nData = nData * utility.gobjSystem.Calibration.DACPUSH + DACZero;
                    }

                    for (int i = 0; i < SampleCount; i++)
                    {
                        // Clamping happens inside the loop, but since nData never changes only the
                        // first pass can alter it, and no event is logged in this branch.
                        if (nData > 4095)
                        {
                            nData = 4095;
                        }
                        if (nData < 0)
                        {
                            nData = 0;
                        }

                        arrWave[6 + i * 2] = Convert.ToByte(Convert.ToUInt16(nData) & 0xff);
                        arrWave[6 + i * 2 + 1] = Convert.ToByte(Convert.ToUInt16(nData) >> 8);
                    }
                }
                return true;
            }
            catch
            {
                // Any exception, such as a division by zero or a byte overflow, ends here with an
                // empty packet.
                arrWave = new byte[0];
                return false;
            }
        }

        /// <summary>
        /// Produces SampleCount raw float samples of two sines at Freq0 and Freq1, each with its
        /// own amplitude and offset taken from the arguments rather than the fields. No calibration
        /// or clamping is applied.
        /// </summary>
        public float[] CreateWave2(float fAmpl0, float fOffs0, float fAmpl1, float fOffs1)
        {

            // Radians per sample, 2π·Freq0/SampleFreq. For example, 800 and 50 give π/8, so 16
            // samples per period.
            float fSinCoef0 = (float)(2 * Math.PI / ((float)SampleFreq / Freq0));
            // With Freq1 = 0, as the constructor sets it, SampleFreq / 0 is infinity and the
            // coefficient is 0, so the second term becomes the constant fOffs1.
            float fSinCoef1 = (float)(2 * Math.PI / ((float)SampleFreq / Freq1));

            float[] arrWave = new float[SampleCount];

            for (int i = 0; i < SampleCount; i++)
            {
                arrWave[i] = (float)(fAmpl0 * Math.Sin(i * fSinCoef0) + fOffs0) + (float)(fAmpl1 * Math.Sin(i * fSinCoef1) + fOffs1);
            }

            return arrWave;
        }

	}
}
