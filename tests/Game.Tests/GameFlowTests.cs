/*
 * Drives the game scene's PlayMaker flow through level start, board clearing, game over, pause and
 * quit, the constraint banner, audio and the after-score bookkeeping. Each test sets the
 * GameSceneDirector statics, starts a level through the base class's StartLevel and then calls the
 * director directly. The test then asserts on the flow's active state name, the UI, saved level
 * data, local play counts and recorded analytics events. Kill and RunToLevelEnd replace real play:
 * they flag viruses and step the engine until the flow reaches Level End. LastEvent and PlayCount
 * read back what the game recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class GameFlowTests : GameTest
{
	/// <summary>
	/// Scene component that reports a fixed level 7 through ILevelDefinition and forwards every
	/// callback to a wrapped LevelDefinition. The test tags its GameObject so the game scene uses
	/// it instead of LevelNum.
	/// </summary>
	private class TaggedLevel : MonoBehaviour, ILevelDefinition
	{
		private LevelDefinition level = new LevelDefinition(7, null);

		public int LevelNum
		{
			get { return level.LevelNum; }
		}

		public void BeforeFadeIn()
		{
			level.BeforeFadeIn();
		}

		public void AfterFadeIn()
		{
			level.AfterFadeIn();
		}

		public void AfterGo()
		{
			level.AfterGo();
		}

		public void AfterPillAdded(Pill pill)
		{
			level.AfterPillAdded(pill);
		}

		public void AfterGameboardChanged()
		{
			level.AfterGameboardChanged();
		}

		public void AfterGameboardCompletionSequence()
		{
			level.AfterGameboardCompletionSequence();
		}

		public IEnumerator AfterLevelCompletionSequence()
		{
			return level.AfterLevelCompletionSequence();
		}
	}

	/// <summary>
	/// Returns the Dimensions of the most recent event with this name. Last throws
	/// InvalidOperationException when no such event was recorded, which fails the test.
	/// </summary>
	private static IDictionary<string, string> LastEvent(string name)
	{
		return ParseBackend.Events.Last(e => e.Name == name).Dimensions;
	}

	/// <summary>
	/// Flags up to count viruses in FindObjectsOfType order, and all of them if fewer exist. It
	/// then calls the director's board-changed hook once so the flow checks the board, in place of
	/// real pill play.
	/// </summary>
	private static void Kill(int count)
	{
		foreach (Virus virus in UnityEngine.Object.FindObjectsOfType<Virus>().Take(count))
		{
			virus.SetScoreFlag();
		}
		GameSceneDirector.instance.AfterGameboardChanged();
	}

	/// <summary>
	/// Steps the engine until the active state is Level End, and returns false if 30 seconds pass
	/// first.
	/// </summary>
	private static bool RunToLevelEnd()
	{
		return Scenes.RunUntil(() => GameFlow.ActiveStateName == "Level End", 30f);
	}

	/// <summary>
	/// Reads the play counts waiting for upload in local storage, which the after-score sequence
	/// raises.
	/// </summary>
	private static int PlayCount()
	{
		return LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload);
	}

	[Fact]
	public void LevelButtonStartsLevelWithItsVirusesRunDataAndPlayLevelTracked()
	{
		Load(MyEnums.Scene.Levels);
		Find<LevelSelectDirector>().LevelButtonClicked(3);
		// The wait checks that the director exists before reading the flow, because GameFlow
		// dereferences GameSceneDirector.instance.
		Assert.True(Scenes.RunUntil(() => GameSceneDirector.instance != null && GameFlow.ActiveStateName == "Playing", 2f));
		Assert.Equal("Level: 3", GameSceneDirector.instance.levelUI.text);
		Assert.Equal(3, GameSceneDirector.CurrentLevel.LevelNum);
		// Level 3 places six viruses, all within rows 0 to 7.
		Assert.Equal(6, VirusManager.instance.GetVirusCount());
		Assert.All(UnityEngine.Object.FindObjectsOfType<Virus>(), v => Assert.InRange(v.getRow(), 0, 7));
		LevelDataObscured run = PlayerGameData.instance.GetCurrentLevelData();
		Assert.Equal(3, (int)run.level);
		Assert.Equal(0, (int)run.score);
		// A non-zero level counts as a played game, so GameCount goes from 0 to 1.
		Assert.Equal(1, PlayerGameData.instance.GameCount);
		Assert.Equal("3", LastEvent("PlayLevel")["Level"]);
	}

	[Fact]
	public void TaggedLevelDefinitionInSceneTakesPrecedenceOverLevelNum()
	{
		// LevelNum is set to 2 and the scene is loaded before the tagged object exists. The flow
		// still reports level 7 with 10 viruses, which shows the tagged definition replaces
		// LevelNum.
		GameSceneDirector.LevelNum = 2;
		EngineHost.LoadScene((int)MyEnums.Scene.Game);
		GameObject levelObject = new GameObject("Level Definition");
		levelObject.tag = "LevelDefinition";
		levelObject.AddComponent<TaggedLevel>();
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Playing", 2f));
		Assert.Equal(7, GameSceneDirector.LevelNum);
		Assert.Equal("Level: 7", GameSceneDirector.instance.levelUI.text);
		Assert.Equal(10, VirusManager.instance.GetVirusCount());
	}

	[Theory]
	[InlineData("Training 1", "Training 1")]
	[InlineData(null, "Level: 0")]
	public void LevelZeroShowsTrainingNameAndIsNotCountedAsGame(string training, string label)
	{
		GameSceneDirector.TrainingLevel = training;
		GameSceneDirector director = StartLevel(0);
		Assert.Equal(label, director.levelUI.text);
		Assert.Equal(0, PlayerGameData.instance.GameCount);
		// With a training name, the label shows that name and one PlayLevel event carries it. With
		// null, the label falls back to "Level: 0" and no PlayLevel event is sent. GameCount stays
		// 0 in both cases.
		Assert.Equal(training == null ? new string[0] : new[] { training }, ParseBackend.Events.Where(e => e.Name == "PlayLevel").Select(e => e.Dimensions["Level"]));
	}

	[Fact]
	public void BoardClearedCompletesLevelSavesStarsAndLogsGame()
	{
		StartLevel(1);
		// Level 1 holds four viruses, so flagging four clears the board. The level then saves 3
		// stars and unlocks level 2.
		Kill(4);
		Assert.True(RunToLevelEnd());
		Assert.Equal(3, LevelDataList.GetFromDisk().GetLevelData(1, false).stars);
		Assert.Equal(2, LevelDataList.GetFromDisk().GetUnlockedLevel());
		IDictionary<string, string> finished = LastEvent("GameFinished");
		Assert.Equal("1", finished["Level"]);
		Assert.Equal("3", finished["Stars"]);
		Assert.Equal("False", finished["Is Game Over"]);
	}

	[Fact]
	public void LevelClearedAfterDataWasDroppedMidGameIsStillSaved()
	{
		StartLevel(1);
		// Wiping player data after the level has started must not stop the clear from being
		// written to disk.
		PlayerGameData.instance.ClearAll(false);
		Kill(4);
		Assert.True(RunToLevelEnd());
		Assert.Equal(3, LevelDataList.GetFromDisk().GetLevelData(1, false).stars);
	}

	[Fact]
	public void GameboardChangedWithVirusesLeftKeepsPlaying()
	{
		StartLevel(1);
		// Flagging three of level 1's four viruses leaves one, so after five frames the flow is
		// still Playing.
		Kill(3);
		EngineHost.Step(5);
		Assert.Equal("Playing", GameFlow.ActiveStateName);
	}

	[Fact]
	public void GameOverShowsReasonStopsPlayerAndLogsGameInSeconds()
	{
		GameSceneDirector director = StartLevel(1);
		// Sleeps just over a second so the logged game time is at least 1. The upper bound of 30
		// matches the RunToLevelEnd wait.
		System.Threading.Thread.Sleep(1100);
		director.TriggerGameOver("Out of moves");
		Assert.True(director.gameOverReasonUI.gameObject.activeSelf);
		Assert.Equal("Out of moves", director.gameOverReasonUI.text);
		Assert.False(Player.instance.enabled);
		Assert.True(RunToLevelEnd());
		IDictionary<string, string> finished = LastEvent("GameFinished");
		Assert.Equal("True", finished["Is Game Over"]);
		Assert.InRange(int.Parse(finished["Game Time In Seconds"]), 1, 30);
		// A game over saves no level data for level 1.
		Assert.Null(LevelDataList.GetFromDisk().GetLevelData(1, false));
	}

	[Fact]
	public void GameOverWithoutReasonKeepsReasonHidden()
	{
		GameSceneDirector director = StartLevel(1);
		// An empty reason still ends the game but leaves the reason label hidden.
		director.TriggerGameOver("");
		Assert.True(RunToLevelEnd());
		Assert.False(director.gameOverReasonUI.gameObject.activeSelf);
	}

	[Fact]
	public void LevelConstraintShowsNormalTextCriticalPairOrNothing()
	{
		GameSceneDirector director = StartLevel(1);
		// Normal text shows the plain label and the start notification. Critical text switches to
		// the warning and its shadow, and both play. Null hides all four.
		director.SetLevelConstraint("Clear 4 viruses");
		Assert.True(director.constraintNormal.gameObject.activeSelf);
		Assert.Equal("Clear 4 viruses", director.constraintNormal.text);
		Assert.Equal("Clear 4 viruses", director.constraintStartNotification.Text);
		Assert.False(director.constraintWarning.gameObject.activeSelf);

		director.SetLevelConstraint("2 pills left", true);
		Assert.False(director.constraintNormal.gameObject.activeSelf);
		foreach (EffectManager warning in new[] { director.constraintWarning, director.constraintWarningShadow })
		{
			Assert.True(warning.gameObject.activeSelf);
			Assert.Equal("2 pills left", warning.Text);
			Assert.True(warning.Playing);
		}

		director.SetLevelConstraint(null);
		Assert.False(director.constraintNormal.gameObject.activeSelf);
		Assert.False(director.constraintWarning.gameObject.activeSelf);
		Assert.False(director.constraintWarningShadow.gameObject.activeSelf);
		Assert.False(director.constraintStartNotification.gameObject.activeSelf);
	}

	[Fact]
	public void LevelConstraintNormalTextStopsPlayingWarning()
	{
		GameSceneDirector director = StartLevel(1);
		director.SetLevelConstraint("2 pills left", true);
		// Going from critical text back to normal text must also stop both warning effects from
		// playing.
		director.SetLevelConstraint("Clear 4 viruses");
		Assert.False(director.constraintWarning.Playing);
		Assert.False(director.constraintWarningShadow.Playing);
	}

	[Fact]
	public void PauseAndQuitButtonsSendFlowEventsAndTrackClicks()
	{
		GameSceneDirector director = StartLevel(1);
		// Pause sends a Clicks event with Button "Pause", and a second toggle returns to Playing.
		// Quit sends "Exit", Cancel returns to Playing, and Confirm loads the Levels scene after
		// one frame.
		director.TogglePause();
		Assert.Equal("Paused", GameFlow.ActiveStateName);
		Assert.Equal("Pause", LastEvent("Clicks")["Button"]);
		director.TogglePause();
		Assert.Equal("Playing", GameFlow.ActiveStateName);

		director.QuitButtonPressed();
		Assert.Equal("Quit Dialog", GameFlow.ActiveStateName);
		Assert.Equal("Exit", LastEvent("Clicks")["Button"]);
		director.CancelQuitPressed();
		Assert.Equal("Playing", GameFlow.ActiveStateName);
		director.QuitButtonPressed();
		director.ConfirmQuitPressed();
		EngineHost.Step();
		Assert.Equal((int)MyEnums.Scene.Levels, Application.loadedLevel);
	}

	[Fact]
	public void VolumeSlidersSetMusicFxAndSquaredCritterVolumes()
	{
		GameSceneDirector director = StartLevel(1);
		director.musicSlider.value = 0.3f;
		director.soundFxSlider.value = 0.6f;
		// Music and effects sliders map straight to the master volumes. The critter slider is
		// squared for its bus, so 0.5 gives 0.25.
		director.critterFxSlider.value = 0.5f;
		Assert.Equal(0.3f, MasterAudio.PlaylistMasterVolume);
		Assert.Equal(0.6f, MasterAudio.MasterVolumeLevel);
		Assert.Equal(0.25f, MasterAudio.GrabBusByName("Critters").volume, 4);
	}

	[Fact]
	public void TogglePauseShowsCurrentVolumesWithCritterAsSquareRoot()
	{
		GameSceneDirector director = StartLevel(1);
		MasterAudio.PlaylistMasterVolume = 0.4f;
		// Opening pause maps the other way: a critter bus at 0.09 shows as slider 0.3, its square
		// root. Reading it back does not rewrite the bus volume.
		MasterAudio.SetBusVolumeByName("Critters", 0.09f);
		director.TogglePause();
		Assert.Equal(0.4f, director.musicSlider.value);
		Assert.Equal(0.3f, director.critterFxSlider.value, 4);
		Assert.Equal(0.09f, MasterAudio.GrabBusByName("Critters").volume, 4);
	}

	[Fact]
	public void StartPlaylistChangesPlaylistSetsShuffleAndFadesInFromSilence()
	{
		GameSceneDirector director = StartLevel(1);
		PlaylistController playlist = PlaylistController.InstanceByName("PlaylistController");
		// The new playlist starts at volume 0 and fades to 1 over the given 2 seconds: about
		// halfway after 1 second and full after 2.1.
		director.StartPlaylist("Boss Playlist", true, 2f);
		Assert.Equal("Boss Playlist", playlist.PlaylistName);
		Assert.True(playlist.isShuffle);
		Assert.Equal(0f, playlist.volume);
		EngineHost.Run(1f);
		Assert.InRange(playlist.volume, 0.4f, 0.6f);
		EngineHost.Run(1.1f);
		Assert.Equal(1f, playlist.volume);
	}

	[Fact]
	public void AfterScoreGivesTrophyAndRaisesPlayCountOnce()
	{
		GameSceneDirector director = StartLevel(1);
		// Clearing level 1 earns the Kill4 trophy and raises the play count to 1. Running the
		// after-score sequence again by hand over 4 seconds leaves the count at 1.
		Kill(4);
		Assert.True(RunToLevelEnd());
		Assert.True(PlayerGameData.instance.GetTrophyCollection().IsNew(MyEnums.Trophy.Kill4));
		Assert.Equal(1, PlayCount());
		director.StartCoroutine(director.AfterScoreSequence());
		EngineHost.Run(4f);
		Assert.Equal(1, PlayCount());
	}

	[Theory]
	[InlineData(3, true, 0)]
	[InlineData(3, false, 1)]
	[InlineData(4, true, 1)]
	public void AfterScoreRaisesPlayCountOnlyPastThreeKillsOrNewTrophy(int kills, bool trophiesOwned, int playCount)
	{
		// Rows: 3 kills with every trophy already owned gives no play count. 3 kills with none
		// owned gives 1. 4 kills with all owned still gives 1.
		if (trophiesOwned)
		{
			TrophyCollection trophies = PlayerGameData.instance.GetTrophyCollection();
			foreach (MyEnums.Trophy trophy in Enum.GetValues(typeof(MyEnums.Trophy)))
			{
				trophies.GiveTrophy(trophy);
			}
			trophies.SaveToDisk();
		}
		GameSceneDirector director = StartLevel(2);
		Kill(kills);
		// The game is ended by TriggerGameOver, so these kills need not clear the board.
		director.TriggerGameOver("Out of moves");
		Assert.True(RunToLevelEnd());
		Assert.Equal(playCount, PlayCount());
	}

	[Fact]
	public void AfterScoreInTrainingGivesNoTrophyNorPlayCount()
	{
		// Training at level 0 with three kills reaches Level End with no trophies and no play
		// count, but marks training as completed.
		GameSceneDirector.IsTraining = true;
		GameSceneDirector.TrainingLevel = "Training 1";
		StartLevel(0);
		Kill(3);
		Assert.True(RunToLevelEnd());
		Assert.Empty(PlayerGameData.instance.GetTrophyCollection().TrophyList);
		Assert.Equal(0, PlayCount());
		Assert.True(LevelDataList.GetFromDisk().isTrainingCompleted);
	}
}
