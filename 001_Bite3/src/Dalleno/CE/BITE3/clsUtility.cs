	//	Define the menu items for Culture/Language


namespace Dalleno.CE.BITE3
{
	/// <summary>
	/// Values are set explicitly and skip 3, so any stored or compared number must match these
	/// exact values.
	/// </summary>
	public enum enuSystemState { Idle = 1, Testing = 2, Initializing = 4, Updating = 5, FatalError = 99};
	public enum enuUnits { None = 0, mOhms = 1, Volts = 2, Amps = 3 };
	public struct stCultureOptions { public string	Name; public string Description; }

	/// <summary>
	/// No values are given, so Off is 0 and is also the default of an unset LED.
	/// </summary>
	public enum LED
	{
		Off,
		Red,
		Green,
		Yellow,
		BlinkRed,
		BlinkGreen,
		BlinkYellow,
		Invalid
	}
}
