using System;
using Bite3;
using Xunit;

[Collection("Program")]
public class StartTests
{
	private ProgramFixture mobjProgram;

	public StartTests(ProgramFixture pobjProgram)
	{
		mobjProgram = pobjProgram;
	}

	[Fact]
	public void Start_ShowsMainWindowIdleWithBoardFirmware()
	{
		// With no splash form left, the start is complete.
		Assert.Null(utility.gfrmSplash);
		Assert.Equal(enuSystemState.Idle, utility.gobjInfo.SystemState);
		Assert.Equal("1.2.3.4", utility.gobjSystem.Toshiba.FWVersion);
		Assert.True(utility.gobjSystem.InternalCommsOK);
		Assert.True(utility.gobjSystem.ExternalCommsOK);
		Assert.Equal(100, utility.gobjInfo.BatteryRemainingPerc);
	}
}
