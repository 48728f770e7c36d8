using System;
using System.Windows.Forms;
using Dalleno.CE.Control;

namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// contains a record of a single reading
	/// 
	/// </summary>
	/// 
	public class stDataRecord : IComparable
	{
		#region Public Vars
    /// <summary>
    /// the date of the readings
    /// </summary>
    public DateTime RecordDateTime;

		/// <summary>
		/// cell number of this reading
		/// </summary>
		public uint		CellNumber;

		/// <summary>
		/// strap number 
		/// </summary>
		public string  StrapNumber;				
		
		/// <summary>
		/// main impedance of the reading
		/// </summary>
		public float	Impedance;	

    /// <summary>
    /// the dc volts of the reading 
    /// </summary>
    public float  DCVolts;

    /// <summary>
    /// the strap resistance
    /// </summary>
    public float  StrapResistance;

		/// <summary>
		/// the frequency of the readings
		/// </summary>
		public float	Frequency;				

		/// <summary>
		/// this is the frequency impedance that ROhm Balance was run at [if any]
		/// </summary>
		public float ROhm;

		/// <summary>
		/// this is the balance impedance for R1 in the ROhm adjust
		/// </summary>
		public float Rct;

		/// <summary>
		/// this is the balance impedance for R2 in the ROhm adjust
		/// </summary>
		public float Cdl;

		/// <summary>
		/// these are the impedances at frequencies Z1...Z4 + any roh adjust reading
		/// </summary>
		public float Z1,Z2,Z3,Z4;
		
    /// <summary>
    /// the test params at the time of the reading
    /// </summary>
    public stTestParams TestParams;
		
		/// <summary>
		/// calculated % deviation
		/// </summary>
		public float		PercDev;					

    /// <summary>
    /// calculated percent variation
    /// </summary>
    public float    PercVar;

    /// <summary>
    /// calculatedpercentage change [different to variation]
    /// </summary>
    public float    PercChange;

    /// <summary>
    /// a flag to say the warn condition was warned, used in 2131
    /// </summary>
    public bool  Warn;

    /// <summary>
    /// a flag to say the fail condition was failed, used in 2131
    /// </summary>
    public bool  Fail;

    /// <summary>
    /// if PercChange failed, used for 2131
    /// </summary>
    public bool  ChangeFailed;

    /// <summary>
    /// if percDeviation failed, used for 2131
    /// </summary>
    public bool  DevFailed;
		#endregion
		
		#region Public Properties
    /// <summary>
    /// Returns a string representing the date time this reading was made, converted to the users settings.
    /// </summary>
    public string RecordDateTimeF
    {
      // The date part follows the user's chosen format, while the time is always 24-hour HH:mm.
      get { return RecordDateTime.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]) + " " + RecordDateTime.ToString("HH:mm"); }
    }
    /// <summary>
    /// Returns a string representing the date that this reading was made, converted to the users setings as a string.
    /// </summary>
    public string RecordDateTimeD
    {
      get { return RecordDateTime.ToString((string)utility.gobjInfo.mcolDateFormatItems[utility.gobjInfo.DateFormat]); }
    }

    /// <summary>
    /// RecordDateTimeT
    /// </summary>
    public string RecordDateTimeT
    {
      get { return RecordDateTime.ToString("HH:mm"); }
    }

    /// <summary>
    /// Number - a conveinient method for getting/setting the cell/strap numbers with the string,
    /// this way old stringtest code works fine [essentially]
    /// </summary>
    public string Number
    {
      // Cell 12 with strap "A" gives "12A". With no strap it gives "12".
      get { return CellNumber.ToString() + StrapNumber; }
      set
      {
        //set up a split string for this value
        int i;
        // The prefix grows one character at a time until conversion fails, and a holds the longest
        // numeric prefix, so "12A" gives cell 12 and strap "A". An all-digit value leaves
        // StrapNumber unchanged. A value with no leading digit leaves CellNumber unchanged and
        // makes the whole value the strap.
        int a = 0;
        bool b = false;

        //loop through the string, trying to convert each character to a number
        for (i = 1; (i <= value.Length) && (!b); i++)
        {
          try
          {
            CellNumber = Convert.ToUInt32(value.Substring(0, i));
            a = i;
          }
          catch { b = true; }
        }
        //parse out the final strap numbe
        if (b) StrapNumber = value.Substring(a, value.Length - a);
      }
    }//Number
    /// <summary>
    /// default constructor
    /// </summary>
    public stDataRecord()
    {
      // ROhm, Rct, Cdl, Z1 to Z4 and TestParams keep their type defaults.
      RecordDateTime = System.DateTime.Now;
      CellNumber = 0;
      StrapNumber = "";
      PercDev = 0.0F;
      PercVar = 0.0F;
      PercChange = 0.0F;
      Warn = false;
      Fail = false;
      ChangeFailed = false;
      DevFailed = false;
      Impedance = 0.0F;
      DCVolts = 0.0F;
      StrapResistance = 0.0F;
      Frequency = 0.0F;
    }//constructor

    /// <summary>
    /// returns true if this item is in a strap
    /// </summary>
    public bool IsStrap
    {
      // Both null and empty mean the record is not a strap.
      get { return (StrapNumber != null) && StrapNumber != ""; }
    }

    /// <summary>
    /// implements a generic sort
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    int IComparable.CompareTo(Object obj)
    {
      try
      {
        // SortOrder is static, so every record in one sort uses the same field. Any exception,
        // such as obj not being an stDataRecord, makes the two compare as equal.
        if (clsStringTest.SortOrder == clsSortComparer.SortField.Impedance)
          //sort on impedance
          return Impedance.CompareTo(((stDataRecord)obj).Impedance);
        else
        {
          //sort on cell/strap number
          int i = CellNumber.CompareTo(((stDataRecord)obj).CellNumber);
          if (i == 0)
            return StrapNumber.CompareTo(((stDataRecord)obj).StrapNumber);
          else
            return i;
        }
      }
      catch { return 0; }
    }//IComparable.CompareTo()

    /// <summary>
    /// returns the next strap number or leter
    /// </summary>
    /// <param name="strStrap"></param>
    /// <returns></returns>
    static public string IncrementStrap(string strStrap)
    {
      //check for empty strap, initial number was passed in
      if (strStrap == "") return "A";
      //if the strap is already 'Z' then leave it
      else if (strStrap == "Z") return "Z";
      else
      {
        //increment the charector
        char chrTemp = Convert.ToChar(strStrap.Substring(0, 1));
        // Only the first character is incremented, so "B" gives "C" and "AB" gives "B". "Z" is
        // capped and stays "Z".
        return Convert.ToString(Convert.ToChar(chrTemp + 1));
      }//increment
    }//IncrementStrap()

    /// <summary>
    /// returns the next cell number
    /// </summary>
    /// <param name="strCell"></param>
    /// <returns></returns>
    static public string IncrementCell(string strCell)
    {
      //just for compitability
      if (strCell == "")  return "1";    
      // "" gives "1" and "7" gives "8". Non-numeric text throws FormatException.
      return Convert.ToString(Convert.ToInt32(strCell) + 1);
    }//IncrementCell()
    #endregion //End Public Methods
  } //End stDataRecord
}//End namespace
