using UnityEngine;
using Xunit;

public class SmokeTests : GameTest
{
	[Fact]
	public void LevelStarts()
	{
		GameSceneDirector director = StartLevel(1);
		Assert.Equal("Level: 1", director.levelUI.text);
	}

	[Fact]
	public void SignsIn()
	{
		SignIn();
		Assert.Equal("Sam Tester", OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username));
	}
}
