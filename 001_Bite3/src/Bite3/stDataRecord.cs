/*
 * Holds one measurement record for a numbered cell, or for a lettered strap within that cell, with
 * its readings, derived percentages and pass/fail flags. The Number property joins the cell number
 * and strap letters into one label and splits such a label back apart. Sort order depends on the
 * shared clsStringTest.SortOrder setting. The date properties use the date format chosen in
 * utility.gobjInfo. The static helpers produce the next cell or strap label.
 */
using System;

namespace Bite3
{
	public class stDataRecord : IComparable
	{
		public uint CellNumber;
		public string StrapNumber;
		public DateTime RecordDateTime;
		public float Impedance;
		public float DCVolts;
		public float StrapResistance;
		public float Frequency;
		public float ROhm;
		public float Rct;
		public float Cdl;
		public float Z1;
		public float Z2;
		public float Z3;
		public float Z4;
		public stTestParams TestParams;
		public float PercDev;
		public float PercVar;
		public float PercChange;
		public bool Warn;
		public bool Fail;
		public bool ChangeFailed;
		public bool DevFailed;

        public string RecordDateTimeF
        {
            get
            {
                // Shows the date in the configured format, then the time as 24-hour HH:mm.
                return this.RecordDateTime.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]) + " " + this.RecordDateTime.ToString("HH:mm"); }
        }
        public string RecordDateTimeD
        {
            get
            {
                return this.RecordDateTime.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]);
            }
        }

        public string RecordDateTimeT
        {
            get { return this.RecordDateTime.ToString("HH:mm"); }
        }
      
        public string Number
        {
            get
            {
                return CellNumber.ToString()+ StrapNumber;
            }
            set
            {

                int i;
                int iStart;
                bool bFail;
                bFail = false;
                iStart = 0;

                // The loop grows the numeric prefix one character at a time until a conversion
                // fails. For "12A", "1" and "12" parse, "12A" throws, and StrapNumber becomes "A".
                // An all-digit value never fails, so StrapNumber keeps its previous value.
                for (i = 1; i <= value.Length && !bFail; i++)
                {
                    try
                    {
                        CellNumber = Convert.ToUInt32(value.Substring(0, i));
                        iStart = i;
                    }
                    catch 
                    {

                        bFail = true;
                    }
                }
                if (bFail)
                {
                    StrapNumber = value.Substring(iStart, value.Length - iStart);

                }
            }
        }

        public stDataRecord()
		{
			RecordDateTime= DateTime.Now;
			CellNumber= 0;
			StrapNumber="";
			PercDev=0;
			PercVar=0;
			PercChange=0;
			Warn=false;
			Fail=false;
			ChangeFailed=false;
			DevFailed=false;
			Impedance=0;
			DCVolts=0;
			StrapResistance=0;
			Frequency=0;
		}

        public bool IsStrap
        {
            get
            {
                if ((StrapNumber != null) && (StrapNumber != ""))
                    return true;
                else
                    return false;
            }
        }
		int IComparable.CompareTo(Object obj)
		{
			try
			{
				// A SortOrder of 1 sorts by impedance. Any other value sorts by cell number, then
				// by strap letters.
				if (clsStringTest.SortOrder==1) return (this.Impedance.CompareTo(((stDataRecord)obj).Impedance));
				else 
				{
					int val=this.CellNumber.CompareTo(((stDataRecord)obj).CellNumber);
					if (val==0) val=this.StrapNumber.CompareTo(((stDataRecord)obj).StrapNumber);
					return val;
				}
			}
			catch 
			{
				// Any exception, such as an object of another type, makes the two records compare
				// as equal.
				return 0;
			}
		}

		public static string IncrementStrap(string strStrap)
		{
			//If the string is empty then increment is "A"
			if (strStrap=="")
			{
				return "A";
			}
			else
			{
				//Strap cannot go beyond 'Z'
				if (strStrap=="Z")
				{
					return "Z";
				}
				else
				{
					System.Char character;
					// Only the first character is advanced, so "AB" becomes "B".
					character=Convert.ToChar(strStrap.Substring(0, 1));
					return Convert.ToString(Convert.ToChar(character+1));
				}
			}
		}
		public static string IncrementCell(string strCell)
		{
            //If the string is empty then increment is "1"
            if (strCell == "")
            {
                return "1";
            }
            else
            {
                // Convert.ToInt32 throws on non-numeric text, so "7" becomes "8" but "7A" fails.
                return Convert.ToString(Convert.ToInt32(strCell) + 1);
            }
		}

    }
}
