/*
 * Tests trophies, level progress and leaderboard entries. Some tests start a level, end it with
 * EndGameAfterKills, run the scene until the Level End state and then read PlayerGameData. Others
 * call TrophyCollection, LevelDataList and LeaderboardEntry directly. Cloud merges use a
 * ParseObject built in the test, and the assertions check both what the local object keeps and
 * what is written back into that cloud object. Several tests save, call ClearAll(true) and read
 * the singleton's data again, so their assertions see only what was stored.
 */
using MyEnums;
using Parse;
using UnityEngine;
using Xunit;
using static MyEnums.LeaderboardData;
using static MyEnums.Trophy;

/// <summary>
/// Runs against the game through the shared GameTest helpers such as StartLevel, Load, SignIn and
/// Scenes.RunUntil.
/// </summary>
public class ProgressTests : GameTest
{
	[Fact]
	public void KillingThreeVirusesShowsTheKill3BannerThenHidesIt()
	{
		StartLevel(1);
		// Three red viruses are enough for Kill3 and no other trophy.
		EndGameAfterKills("RRR");
		NewAchievements banner = NewAchievements.instance;
		// The banner must show within 1 second, then be hidden again by Level End after exactly
		// one Run trigger on its animator.
		Assert.True(Scenes.RunUntil(() => banner.panel.activeSelf, 1f));
		Assert.Equal("New Trophy\nKill 3 Viruses", banner.effectManager.Text);
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Level End", 5f));
		Assert.False(banner.panel.activeSelf);
		Assert.Equal(new[] { "Run" }, banner.anim.triggers);
		Assert.Equal(new[] { Kill3 }, PlayerGameData.instance.GetTrophyCollection().TrophyList);
	}

	[Fact]
	public void TrophyWonInAnEarlierGameIsNotGivenAgain()
	{
		StartLevel(1);
		EndGameAfterKills("RRR");
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Level End", 5f));
		// The Continue event leaves Level End, and the test then waits for the Levels scene before
		// playing the same level again.
		GameSceneDirector.instance.GetComponent<PlayMakerFSM>().SendEvent("Continue");
		Assert.True(Scenes.RunUntil(() => Application.loadedLevel == (int)Scene.Levels, 5f));
		EngineHost.Step();
		StartLevel(1);
		EndGameAfterKills("RRR");
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Level End", 5f));
		// No animator trigger on the second game means Kill3, already held, was not given a second
		// time.
		Assert.Empty(NewAchievements.instance.anim.triggers);
	}

	/// <summary>
	/// The rows show which trophy each threshold gives. RRRR gives only Kill4, not Kill3 as well.
	/// BBBBB adds KillBlue but GGGGG gives no colour trophy. RBG gives Rainbow. Combo size 3 gives
	/// Combo3x and 6 gives Combo4x. Two consecutive combos give RepeatCombo2 and four give
	/// RepeatCombo3. Ten stored combo meter maxes give FillErUp.
	/// </summary>
	[Theory]
	[InlineData("RRRR", 0, 0, 0, new[] { Kill4 })]
	[InlineData("BBBBB", 0, 0, 0, new[] { Kill5, KillBlue })]
	[InlineData("GGGGG", 0, 0, 0, new[] { Kill5 })]
	[InlineData("RBG", 0, 0, 0, new[] { Kill3, Rainbow })]
	[InlineData("", 3, 0, 0, new[] { Combo3x })]
	[InlineData("", 6, 0, 0, new[] { Combo4x })]
	[InlineData("", 0, 2, 0, new[] { RepeatCombo2 })]
	[InlineData("", 0, 4, 0, new[] { RepeatCombo3 })]
	[InlineData("", 0, 0, 10, new[] { FillErUp })]
	public void TrophiesFollowTheirThresholds(string kills, int comboSize, int consecutiveCombos, int comboMaxes, Trophy[] expected)
	{
		StartLevel(1);
		// The values go into the current run after StartLevel and before game over, so the
		// end-of-game trophy check reads them.
		LevelDataObscured run = PlayerGameData.instance.GetCurrentLevelData();
		run.comboSize = comboSize;
		run.consecutiveCombos = consecutiveCombos;
		LocalStorage.SaveInt(LocalStorageKey.NewComboMeterMaxCount, comboMaxes);
		EndGameAfterKills(kills);
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Level End", 10f));
		Assert.Equal(expected, PlayerGameData.instance.GetTrophyCollection().TrophyList);
	}

	/// <summary>
	/// Levels 1 to 9 are set to three stars and level 10 to the given stars. ChapterStars is
	/// expected only when all ten have three stars, so 2 stars on level 10 withholds it.
	/// </summary>
	[Theory]
	[InlineData(3, true)]
	[InlineData(2, false)]
	public void AllThreeStarChapterEarnsChapterStarsOnTheLevelsScreen(int lastLevelStars, bool earned)
	{
		LevelDataList levels = PlayerGameData.instance.GetLevelDataList();
		for (int level = 1; level < 10; level++)
		{
			levels.SetLevelCompleted(level, 3, 900);
		}
		levels.SetLevelCompleted(10, lastLevelStars, 900);
		Load(Scene.Levels);
		// One frame on the levels screen must be enough to award the trophy and show the banner.
		EngineHost.Step();
		NewAchievements banner = NewAchievements.instance;
		Assert.Equal(earned, PlayerGameData.instance.GetTrophyCollection().HasTrophy(ChapterStars));
		Assert.Equal(earned, banner.panel.activeSelf);
		EngineHost.Run(3.5f);
		Assert.False(banner.panel.activeSelf);
		// With no trophy given, the banner text is never set and stays null.
		Assert.Equal(earned ? "New Trophy\nChapter Stars" : null, banner.effectManager.Text);
		// Reading from disk shows that the trophy was saved as well as held in memory.
		Assert.Equal(earned, TrophyCollection.GetFromDisk().HasTrophy(ChapterStars));
	}

	/// <summary>
	/// GiveTrophy returns true only the first time, and only that first award lands in
	/// NewTrophyList.
	/// </summary>
	[Fact]
	public void TrophyIsGivenOnceAndMergedWithTheCloudCopy()
	{
		TrophyCollection trophies = PlayerGameData.instance.GetTrophyCollection();
		Assert.True(trophies.GiveTrophy(Kill3));
		Assert.False(trophies.GiveTrophy(Kill3));
		Assert.Equal(new[] { Kill3 }, trophies.NewTrophyList);
		ParseObject cloud = new ParseObject("TrophyCollection");
		cloud["Rainbow"] = true;
		cloud["Combo2x"] = false;
		// The merge adds the cloud's true Rainbow locally but not as new, and ignores the false
		// Combo2x. It writes the local Kill3 back as true and adds no key for Kill4, which neither
		// side holds.
		trophies.MergeWithCloud(cloud);
		Assert.Equal(new[] { Kill3, Rainbow }, trophies.TrophyList);
		Assert.False(trophies.IsNew(Rainbow));
		Assert.True(cloud.Get<bool>("Kill3"));
		Assert.False(cloud.Get<bool>("Combo2x"));
		Assert.False(cloud.ContainsKey("Kill4"));
	}

	/// <summary>
	/// Each field keeps its own best. For level 1, stars stay 3 from the first call and score
	/// becomes 500 from the second. With levels 1 and 2 completed, level 3 is unlocked.
	/// </summary>
	[Fact]
	public void LevelProgressKeepsBestsMergesWithTheCloudAndIsReadBack()
	{
		LevelDataList levels = PlayerGameData.instance.GetLevelDataList();
		Assert.Equal(1, levels.GetUnlockedLevel());
		levels.SetLevelCompleted(1, 3, 400);
		levels.SetLevelCompleted(1, 2, 500);
		levels.SetLevelCompleted(1, 1, 300);
		levels.SetLevelCompleted(2, 1, 100);
		Assert.Equal(new[] { 3, 500 }, new[] { levels.GetLevelData(1, false).stars, levels.GetLevelData(1, false).score });
		Assert.Equal(3, levels.GetUnlockedLevel());
		ParseObject cloud = new ParseObject("LevelData");
		cloud["Level1_score"] = 800;
		cloud["Level1_stars"] = 1;
		cloud["Level3_stars"] = 2;
		cloud["Level4_score"] = 0;
		cloud["Training"] = true;
		// Cloud and local values are merged per field. Level 1 takes the cloud score of 800 and
		// sends its 3 stars to the cloud. Level 2, missing in the cloud, is written there. Level 3
		// gains 2 stars. Level 4, with only a zero score, yields no level data. Levels 1 to 3 with
		// stars then unlock 4.
		levels.MergeWithCloud(cloud);
		Assert.Equal(3, cloud.Get<int>("Level1_stars"));
		Assert.Equal(100, cloud.Get<int>("Level2_score"));
		levels.SaveToDisk(true);
		PlayerGameData.instance.ClearAll(true);
		levels = PlayerGameData.instance.GetLevelDataList();
		Assert.Equal(800, levels.GetLevelData(1, false).score);
		Assert.Equal(3, levels.GetLevelData(1, false).stars);
		Assert.Equal(2, levels.GetLevelData(3, false).stars);
		Assert.Null(levels.GetLevelData(4, false));
		Assert.True(levels.isTrainingCompleted);
		Assert.Equal(4, levels.GetUnlockedLevel());
	}

	/// <summary>
	/// For (3, 2, 2), levels 1 and 3 are completed and 2 is skipped, so 2 is unlocked. For (40, 0,
	/// 40), all forty are completed and the result is 40, not 41.
	/// </summary>
	[Theory]
	[InlineData(3, 2, 2)]
	[InlineData(40, 0, 40)]
	public void UnlockedLevelIsTheFirstWithoutStarsUpToTheLast(int lastCompleted, int skipped, int unlocked)
	{
		LevelDataList levels = PlayerGameData.instance.GetLevelDataList();
		for (int level = 1; level <= lastCompleted; level++)
		{
			if (level != skipped)
			{
				levels.SetLevelCompleted(level, 1, 100);
			}
		}
		Assert.Equal(unlocked, levels.GetUnlockedLevel());
	}

	/// <summary>
	/// Training completed only locally is copied into an empty cloud object.
	/// </summary>
	[Fact]
	public void LocalTrainingIsSentToTheCloud()
	{
		LevelDataList levels = PlayerGameData.instance.GetLevelDataList();
		levels.isTrainingCompleted = true;
		ParseObject cloud = new ParseObject("LevelData");
		levels.MergeWithCloud(cloud);
		Assert.True(cloud.Get<bool>("Training"));
	}

	[Fact]
	public void LeaderboardKeepsBestsSortsHighestFirstAndMergesWithTheCloud()
	{
		LeaderboardEntry me = PlayerGameData.instance.GetMyLeaderboardEntry();
		// SetMax keeps the higher value, so 1 after 2 leaves 2.
		me.SetMax(KillSize, 2);
		me.SetMax(KillSize, 1);
		me.SetMax(Combo, 3);
		Assert.Equal("2 viruses", me.GetString(KillSize));
		Assert.Equal("3x", me.GetString(Combo));
		LeaderboardDataList board = new LeaderboardDataList();
		LeaderboardEntry low = new LeaderboardEntry("Pat", "2");
		low.Set(KillSize, 1);
		LeaderboardEntry high = new LeaderboardEntry("Kim", "3");
		high.Set(KillSize, 5);
		board.Add(low);
		board.Add(high);
		// The sorted board includes the entry passed as the second argument. Kill sizes 5, 2 and 1
		// give the order high, me, low.
		Assert.Equal(new[] { high, me, low }, board.GetSortedLeaderboard(KillSize, me));
		// A count of one reads in the singular.
		Assert.Equal("1 virus", low.GetString(KillSize));
		ParseObject cloud = new ParseObject("LeaderboardEntry");
		cloud["Combo"] = 4;
		cloud["KillSize"] = 1;
		cloud["Score"] = 999;
		// Combo takes the cloud's 4 over the local 3. KillSize sends the local 2 to the cloud over
		// its 1. LevelCompleted, missing in the cloud, is written there as 0. The test expects
		// Score to stay 0 despite the cloud's 999.
		me.MergeWithCloud(cloud);
		Assert.Equal(4, me.Combo);
		Assert.Equal(2, cloud.Get<int>("KillSize"));
		Assert.Equal(0, cloud.Get<int>("LevelCompleted"));
		Assert.Equal(0, me.Score);
	}

	/// <summary>
	/// Each stat has its own text form. A trophy count of 1 is singular and 0 is plural.
	/// </summary>
	[Theory]
	[InlineData(LevelCompleted, 7, "Level 7")]
	[InlineData(TrophyCount, 1, "1 trophy")]
	[InlineData(TrophyCount, 0, "0 trophies")]
	[InlineData(Score, 1200, "1200")]
	public void LeaderboardValuesReadAsText(LeaderboardData stat, int value, string text)
	{
		LeaderboardEntry entry = new LeaderboardEntry("Pat", "2");
		entry.Set(stat, value);
		Assert.Equal(text, entry.GetString(stat));
	}

	[Fact]
	public void FinishedGameSavesEntryTrophiesAndLevels()
	{
		PlayerGameData data = PlayerGameData.instance;
		// Level 2 is played with score 700, combo 3 and kill size 4, and SetLevelCompleted(3)
		// records three stars for it.
		LevelDataObscured run = data.StartNewGame(2);
		run.score = 700;
		run.comboSize = 3;
		run.killSize = 4;
		data.GetTrophyCollection().GiveTrophy(Combo3x);
		data.SetLevelCompleted(3);
		data.SaveFinishedGame();
		data.ClearAll(true);
		LeaderboardEntry entry = data.GetMyLeaderboardEntry();
		// The entry reads combo 3, kill size 4, level completed 2 and trophy count 1, from the
		// single Combo3x trophy.
		Assert.Equal(new[] { 3, 4, 2, 1 }, new[] { entry.Combo, entry.KillSize, entry.LevelCompleted, entry.TrophyCount });
		Assert.Equal(new[] { Combo3x }, data.GetTrophyCollection().TrophyList);
		Assert.Equal(3, data.GetLevelDataList().GetLevelData(2, false).stars);
		Assert.Equal(700, data.GetLevelDataList().GetLevelData(2, false).score);
		// A new game of level 2 reports the stars already earned there.
		Assert.Equal(3, data.StartNewGame(2).prevStarCount);
		// After the reload no trophy is marked new.
		Assert.Empty(data.GetTrophyCollection().NewTrophyList);
	}

	/// <summary>
	/// Data saved under a different GamerId while another account is signed in is not loaded.
	/// Levels, trophies and the leaderboard entry all start empty, and the entry name comes from
	/// the signed-in account.
	/// </summary>
	[Fact]
	public void AnotherGamersSavedDataIsDiscarded()
	{
		SignIn();
		LevelDataList levels = new LevelDataList { GamerId = "other" };
		levels.SetLevelCompleted(1, 3, 900);
		levels.SaveToDisk(true);
		TrophyCollection trophies = new TrophyCollection { GamerId = "other" };
		trophies.GiveTrophy(Rainbow);
		trophies.SaveToDisk(true);
		LeaderboardEntry entry = new LeaderboardEntry("Kim", "other");
		entry.Set(Combo, 9);
		entry.SaveToDisk(true);
		PlayerGameData data = PlayerGameData.instance;
		data.ClearAll(true);
		data.StartNewGame(1);
		Assert.Null(data.GetLevelDataList().GetLevelData(1, false));
		Assert.Empty(data.GetTrophyCollection().TrophyList);
		Assert.Equal(0, data.GetMyLeaderboardEntry().Combo);
		Assert.Equal("Sam Tester", data.GetMyLeaderboardEntry().Name);
	}

	/// <summary>
	/// Adds one virus per letter, using the letter's index as the first number, and then ends the
	/// game. R is red, B is blue and any other letter is green. An empty string only ends the game.
	/// </summary>
	private static void EndGameAfterKills(string colours)
	{
		for (int i = 0; i < colours.Length; i++)
		{
			BlockColor color = colours[i] == 'R' ? BlockColor.Red : colours[i] == 'B' ? BlockColor.Blue : BlockColor.Green;
			VirusManager.instance.AddVirus(color, i, 15).SetScoreFlag();
		}
		GameSceneDirector.instance.TriggerGameOver("Out of moves");
	}
}
