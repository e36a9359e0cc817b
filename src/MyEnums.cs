namespace MyEnums
{
	// The prefs key is the member name (LocalStorage uses ToString()).
	public enum LocalStorageKey
	{
		LevelData,
		LeaderboardDataList,
		MyLeaderboardEntry,
		TrophyCollection,
		PlayCountsToUpload,
		NewComboMeterMaxCount,
		TestGroup,
		FollowUsCount,
		RateUsCount,
		LastNagTime
	}

	public enum Scene
	{
		Title,
		Levels,
		Game
	}

	public enum TrackedButton
	{
		Start,
		About,
		TwitterFollow,
		FacebookFollow,
		RateOnAppStore,
		RateOnGooglePlay,
		Exit,
		Pause,
		FullScreen
	}

	public enum AnalyticsEvent
	{
	}

	public enum ErrorCode
	{
	}

	public enum OnlineStatusEvent
	{
		LoggedIn,
		LoggedOut,
		Authenticating,
		Faulted
	}

	// Each member names an FSM string variable and the Parse column "FB_" + member.
	public enum ProfileInfo
	{
		username
	}

	public enum LeaderboardData
	{
		LevelCompleted,
		Combo,
		KillSize,
		TrophyCount,
		Score
	}

	public enum Trophy
	{
		Kill3,
		Kill4,
		Kill5,
		Kill6,
		Kill7,
		Kill8,
		Combo2x,
		Combo3x,
		Combo4x,
		RepeatCombo2,
		RepeatCombo3,
		FillErUp,
		KillBlue,
		KillGreen,
		Rainbow,
		ChapterStars
	}

	// None is an empty cell; the others are the real colours.
	public enum BlockColor
	{
		None,
		Red,
		Blue,
		Green
	}

	public enum CompletionStatus
	{
		Incomplete,
		Complete = 1
	}

	// 0, what a missing prefs key gives, is no group.
	public enum eTestGroup
	{
		A = 1,
		B = 2
	}

	public static class MyExtensions
	{
		public static string GetTitle(this Trophy trophy)
		{
			switch (trophy)
			{
				case Trophy.Kill3: return "Kill 3 Viruses";
				case Trophy.Kill4: return "Kill 4 Viruses";
				case Trophy.Kill5: return "Kill 5 Viruses";
				case Trophy.Kill6: return "Kill 6 Viruses";
				case Trophy.Kill7: return "Kill 7 Viruses";
				case Trophy.Kill8: return "Kill 8 Viruses";
				case Trophy.Combo2x: return "Double Combo";
				case Trophy.Combo3x: return "Triple Combo";
				case Trophy.Combo4x: return "Quadruple Combo";
				case Trophy.RepeatCombo2: return "Combo Twice";
				case Trophy.RepeatCombo3: return "Combo Three Times";
				case Trophy.FillErUp: return "Fill 'Er Up";
				case Trophy.KillBlue: return "Blue Hunter";
				case Trophy.KillGreen: return "Green Hunter";
				case Trophy.Rainbow: return "Rainbow";
				default: return "Chapter Stars";
			}
		}
	}
}

public static class BlockColorExtensions
{
	// The colour's place among the real colours: Red 0, Blue 1, Green 2.
	public static int index(this MyEnums.BlockColor color)
	{
		return (int)color - 1;
	}
}
