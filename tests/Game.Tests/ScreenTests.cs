/*
 * Tests the rate-us and follow-us prompts on the levels screen, plus the web-only full-screen
 * toggle and the intro and background visuals. The prompts depend on PlayerGameData.GameCount, the
 * RateUsCount and FollowUsCount counters and the shared LastNagTime in LocalStorage. NewSession
 * imitates a fresh launch by replacing the PlayerGameData singleton and backdating the last
 * prompt.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests : GameTest
{
	/// <summary>
	/// The single URL opened by the rate button must equal this store page.
	/// </summary>
	private const string GOOGLE_STORE = "https://play.google.com/store/apps/details?id=com.examplestudio.virushunter.paid";

	[Fact]
	public void RateUsPromptAfterFourGamesOpensTheStoreAndStops()
	{
		// Four games is the threshold at which the prompt first shows, and showing it counts once
		// in RateUsCount.
		PlayerGameData.instance.GameCount = 4;
		Load(MyEnums.Scene.Levels);
		LevelSelectDirector director = Find<LevelSelectDirector>();
		Assert.True(director.rateUsDialog.gameObject.activeSelf);
		Assert.False(director.levelSelectPanel.activeSelf);
		Assert.Equal(1, LocalStorage.GetLong(MyEnums.LocalStorageKey.RateUsCount));

		director.rateUsDialog.RateGoogleStoreClick();
		Assert.Equal(GOOGLE_STORE, Application.openedURLs.Single());
		Assert.True(director.levelSelectPanel.activeSelf);
		Assert.False(director.rateUsDialog.gameObject.activeSelf);
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.FollowUsCount, 1);
		NewSession(7);
		// After a rate click, with both counters at 1, the rate prompt stays off even 7 days
		// later.
		Assert.False(director.rateUsDialog.ShouldShow());
	}

	[Fact]
	public void NoPromptBeforeFourGamesNorTwiceInASession()
	{
		// Three games is below the threshold, so the level panel shows.
		PlayerGameData.instance.GameCount = 3;
		Load(MyEnums.Scene.Levels);
		Assert.True(Find<LevelSelectDirector>().levelSelectPanel.activeSelf);

		PlayerGameData.instance.GameCount = 4;
		Load(MyEnums.Scene.Levels);
		Assert.True(Find<LevelSelectDirector>().rateUsDialog.gameObject.activeSelf);
		// Even with the last prompt backdated by 7 days, a third load in the same session shows no
		// prompt, because the singleton was not replaced.
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.LastNagTime, DateTime.UtcNow.AddDays(-7).Ticks);
		Load(MyEnums.Scene.Levels);
		Assert.True(Find<LevelSelectDirector>().levelSelectPanel.activeSelf);
	}

	[Fact]
	public void FollowUsPromptTakesTurnsWithRateUsAndAFollowClickStopsIt()
	{
		Load(MyEnums.Scene.Title);
		PlayerGameData.instance.GameCount = 4;
		Load(MyEnums.Scene.Levels);
		// One day after the first rate prompt, a new session gets the follow-us dialog in its
		// place.
		NewSession(1);
		Load(MyEnums.Scene.Levels);
		LevelSelectDirector director = Find<LevelSelectDirector>();
		Assert.True(director.followUsDialog.gameObject.activeSelf);
		Assert.False(director.rateUsDialog.gameObject.activeSelf);

		director.followUsDialog.FollowTwitterClick();
		Assert.Equal("twitter:///user?screen_name=ExampleStudio", Application.openedURLs.Single());
		NewSession(7);
		// After a follow click the follow prompt is off even 7 days later.
		Assert.False(director.followUsDialog.ShouldShow());
	}

	/// <summary>
	/// Counters of 0, 1, 2 and 3 need waits of 1, 2, 4 and 6 days. Both dialogs use the same wait.
	/// One hour short of it, neither shows; at exactly the wait, both do.
	/// </summary>
	[Theory]
	[InlineData(0, 1)]
	[InlineData(1, 2)]
	[InlineData(2, 4)]
	[InlineData(3, 6)]
	public void PromptsWaitTheirDaysAfterTheLastOne(int timesShown, int days)
	{
		Load(MyEnums.Scene.Levels);
		LevelSelectDirector director = Find<LevelSelectDirector>();
		PlayerGameData.instance.GameCount = 4;
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.RateUsCount, timesShown);
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.FollowUsCount, timesShown);
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.LastNagTime, DateTime.UtcNow.AddDays(-days).AddHours(1).Ticks);
		Assert.False(director.rateUsDialog.ShouldShow());
		Assert.False(director.followUsDialog.ShouldShow());
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.LastNagTime, DateTime.UtcNow.AddDays(-days).Ticks);
		Assert.True(director.rateUsDialog.ShouldShow());
		Assert.True(director.followUsDialog.ShouldShow());
	}

	[Fact]
	public void FullScreenIconOnlyOnTheWebTogglesAndShowsTheNextAction()
	{
		StartLevel(1);
		// Outside the web player no FullScreen component exists.
		Assert.Null(Find<FullScreen>());

		Application.isWebPlayer = true;
		StartLevel(1);
		FullScreen fullScreen = Find<FullScreen>();
		// The sprite shows the action the next tap will take, not the current mode.
		Assert.Equal("Fullscreen Icon", fullScreen.sprite.spriteName);
		fullScreen.ToggleFullScreen();
		Assert.True(Screen.fullScreen);
		Assert.Equal("Fullscreen Off Icon", fullScreen.sprite.spriteName);
		fullScreen.ToggleFullScreen();
		Assert.False(Screen.fullScreen);
		Assert.Equal("Fullscreen Icon", fullScreen.sprite.spriteName);
	}

	[Fact]
	public void BackgroundsSwapWithTheirOverlayAndTheIntroPlaysItsSecondParticles()
	{
		Load(MyEnums.Scene.Title);
		Intro intro = Find<Intro>();
		intro.StartParticlesFx1();
		// Starting the second effect leaves only its particles playing and those of the first
		// stopped.
		intro.StartParticlesFx2();
		Assert.All(intro.particlesFx2.GetComponentsInChildren<ParticleSystem>(), particles => Assert.True(particles.isPlaying));
		Assert.All(intro.particlesFx1.GetComponentsInChildren<ParticleSystem>(), particles => Assert.False(particles.isPlaying));

		StartLevel(1);
		BackgroundPanel panel = BackgroundPanel.instance;
		// A zero argument hides the fade overlay along with the alternate background.
		panel.SetDefaultBackground(0);
		Assert.True(panel.defaultBackground.gameObject.activeSelf);
		Assert.False(panel.altBackground1.gameObject.activeSelf);
		Assert.False(panel.fadeOverlay.gameObject.activeSelf);
		panel.SetAltBackground();
		Assert.False(panel.defaultBackground.gameObject.activeSelf);
		Assert.True(panel.altBackground1.gameObject.activeSelf);
		Assert.True(panel.fadeOverlay.gameObject.activeSelf);
		// The argument becomes the overlay alpha when going back to the default background.
		panel.SetDefaultBackground(0.4f);
		Assert.True(panel.defaultBackground.gameObject.activeSelf);
		Assert.Equal(0.4f, panel.fadeOverlay.alpha);
	}

	// A new start of the game, the last prompt the given days ago.
	private static void NewSession(int daysSinceLastPrompt)
	{
		// Setting the static field to null makes the next PlayerGameData.instance access build a
		// new object, as at launch.
		SetStatic(typeof(PlayerGameData), "_instance", null);
		// The count is set on that new object so the four-game condition still holds.
		PlayerGameData.instance.GameCount = 4;
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.LastNagTime, DateTime.UtcNow.AddDays(-daysSinceLastPrompt).Ticks);
	}
}
