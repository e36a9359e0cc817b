/*
 * Tests the title screen's StartSceneDirector. The Start button goes through the connecting screen
 * to the Levels scene, or back to the title on a failed login, and repeat starts are checked too.
 * Follow buttons open the app link first and the web address 1.3 seconds later, unless an
 * application pause in between shows the app took over. Also covered are the About panel, the
 * web-player host check and editor debug start. Button presses are counted through
 * ParseBackend.Events.
 */
using System.Linq;
using Facebook;
using HutongGames.PlayMaker;
using Parse;
using UnityEngine;
using Xunit;

public class TitleTests : GameTest
{
	/// <summary>
	/// Counts Clicks events whose Button dimension matches.
	/// </summary>
	private static int Clicks(string button)
	{
		return ParseBackend.Events.Count(e => e.Name == "Clicks" && e.Dimensions["Button"] == button);
	}

	private static bool TitleInputEnabled(StartSceneDirector director)
	{
		// Is true when every 2D collider under the title screen is enabled, and also when there
		// are none.
		return director.titleScreen.GetComponentsInChildren<Collider2D>().All(c => c.enabled);
	}

	[Fact]
	public void StartOfflineShowsConnectingLoadsGlobalSceneLogsOutAndOpensLevels()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		// The connecting screen must replace the title at once, before any loading.
		director.StartClicked();
		Assert.True(director.connectingScreen.activeSelf);
		Assert.False(director.titleScreen.activeSelf);
		// Without a login the flow still reaches Levels, with the Facebook machine in Logged Out.
		// It logs one AppOpened event and one Start click.
		Assert.True(Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 10f));
		Assert.Equal("Logged Out", FacebookFSM.instance.GetComponent<PlayMakerFSM>().Fsm.ActiveStateName);
		Assert.False(OnlineServicesManager.IsLoggedIn());
		Assert.Equal(1, ParseBackend.Events.Count(e => e.Name == "AppOpened"));
		Assert.Equal(1, Clicks("Start"));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StartWithFailedLoginReturnsToTitleWithErrorLabel(bool webPlayer)
	{
		// Failure comes from two routes: the web player on the official host, or an account whose
		// token is refused.
		if (webPlayer)
		{
			Application.isWebPlayer = true;
			Application.absoluteURL = "https://gamestudio.example/play";
		}
		else
		{
			FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam", true);
			FacebookStandIn.RefuseToken = true;
		}
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		UILabel label = director.startButton.GetComponent<UILabel>();
		director.StartClicked();
		Assert.True(Scenes.RunUntil(() => label.text == "Error", 10f));
		Assert.True(director.titleScreen.activeSelf);
		Assert.False(director.connectingScreen.activeSelf);
		// After the failure the title input is enabled again and the bug's last trigger is
		// Resurrect.
		Assert.True(TitleInputEnabled(director));
		Assert.Equal("Resurrect", director.playBug.GetComponentInChildren<Animator>().triggers.Last());
		EngineHost.Run(1f);
		Assert.Equal((int)MyEnums.Scene.Title, Application.loadedLevel);
		// The title stays loaded after 1 second, and a second start is accepted.
		director.StartClicked();
		Assert.True(director.connectingScreen.activeSelf);
	}

	[Fact]
	public void StartClickedTwiceStartsOnce()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		director.StartClicked();
		// The repeat click must not create a second Facebook machine.
		director.StartClicked();
		Assert.True(Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 10f));
		Assert.Single(Object.FindObjectsOfType<FacebookFSM>());
	}

	[Fact]
	public void StartWithServicesLoadedOpensLevelsWithoutReloadingThem()
	{
		Load(MyEnums.Scene.Title);
		Find<StartSceneDirector>().StartClicked();
		Assert.True(Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 10f));
		Load(MyEnums.Scene.Title);
		Find<StartSceneDirector>().StartClicked();
		// With services already loaded, three frames are enough to reach Levels without a new
		// Facebook machine.
		EngineHost.Step(3);
		Assert.Equal((int)MyEnums.Scene.Levels, Application.loadedLevel);
		Assert.Single(Object.FindObjectsOfType<FacebookFSM>());
		Assert.Equal("Start", ParseBackend.Events.Last(e => e.Name == "Clicks").Dimensions["Button"]);
	}

	[Fact]
	public void AboutShowsPanelAfterDelayAndCloseReturnsToTitle()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		Animator bug = director.aboutBug.GetComponentInChildren<Animator>();
		director.AboutButtonClicked();
		Assert.Equal("Kill", bug.triggers.Last());
		// The panel is still hidden at 0.5 seconds and shows by 0.65 seconds.
		EngineHost.Run(0.5f);
		Assert.False(director.aboutScreen.activeSelf);
		EngineHost.Run(0.15f);
		Assert.True(director.aboutScreen.activeSelf);
		Assert.False(director.titleScreen.activeSelf);
		Assert.Equal(1, Clicks("About"));

		director.CloseAboutButtonClicked();
		Assert.True(director.titleScreen.activeSelf);
		Assert.False(director.aboutScreen.activeSelf);
		Assert.Equal("Resurrect", bug.triggers.Last());
	}

	[Fact]
	public void FollowButtonsOpenAppThenWebAddressOnlyWhenAppDidNotTakeOver()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		// A pause while no link is opening is not an app taking over.
		EngineHost.PauseApplication(true);
		EngineHost.PauseApplication(false);
		director.FollowTwitterClick();
		Assert.Equal(new[] { "twitter:///user?screen_name=ExampleStudio" }, Application.openedURLs);
		EngineHost.Run(1.3f);
		Assert.Equal("https://twitter.com/ExampleStudio", Application.openedURLs.Last());

		Application.openedURLs.Clear();
		director.FollowFacebookClick();
		// A pause after the Facebook click counts as the app taking over, so the web address is
		// not opened.
		EngineHost.PauseApplication(true);
		EngineHost.PauseApplication(false);
		EngineHost.Run(1.3f);
		Assert.Equal(new[] { "fb://profile/1000000000000001" }, Application.openedURLs);
		Assert.Equal(1, Clicks("TwitterFollow"));
		Assert.Equal(1, Clicks("FacebookFollow"));
	}

	[Fact]
	public void FollowLinkIgnoresRepeatTapAndForgetsTakeoverAfterIt()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		director.FollowTwitterClick();
		// The Facebook tap comes while the Twitter link is pending and opens nothing. The pause
		// during the wait suppresses the Twitter web fallback.
		director.FollowFacebookClick();
		EngineHost.PauseApplication(true);
		EngineHost.Run(1.3f);
		Assert.Equal(new[] { "twitter:///user?screen_name=ExampleStudio" }, Application.openedURLs);

		Application.openedURLs.Clear();
		// With no pause this time, the Facebook web address follows its app link, so the earlier
		// takeover was not kept.
		director.FollowFacebookClick();
		EngineHost.Run(1.3f);
		Assert.Equal(new[] { "fb://profile/1000000000000001", "http://www.facebook.com/ExampleStudio" }, Application.openedURLs);
	}

	[Fact]
	public void FollowUsDialogOpensBothPagesThenShowsLevelPanel()
	{
		PlayerGameData.instance.GameCount = 4;
		// One earlier rate prompt means the follow dialog's turn comes next.
		LocalStorage.SaveLong(MyEnums.LocalStorageKey.RateUsCount, 1);
		Load(MyEnums.Scene.Title);
		Find<StartSceneDirector>().StartClicked();
		Assert.True(Scenes.RunUntil(() => Find<LevelSelectDirector>() != null, 10f));
		EngineHost.Step();
		LevelSelectDirector levels = Find<LevelSelectDirector>();
		FollowUsDialog dialog = levels.followUsDialog;
		Assert.True(dialog.gameObject.activeSelf);
		dialog.FollowTwitterClick();
		// The level panel stays hidden from the first follow click until both pages are opened.
		Assert.False(levels.levelSelectPanel.activeSelf);
		EngineHost.Run(1.3f);
		dialog.FollowFacebookClick();
		EngineHost.Run(1.3f);
		Assert.Equal(new[] { "twitter:///user?screen_name=ExampleStudio", "https://twitter.com/ExampleStudio",
			"fb://profile/1000000000000001", "http://www.facebook.com/ExampleStudio" }, Application.openedURLs);
		Assert.True(levels.levelSelectPanel.activeSelf);
		Assert.False(dialog.gameObject.activeSelf);
	}

	[Fact]
	public void OffHostWebPlayerDisablesTitleInputAndShowsPiracyDialog()
	{
		Application.isWebPlayer = true;
		Application.absoluteURL = "http://games.pirate.example/virus";
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		Assert.True(director.piracyDialog.activeSelf);
		// No collider under the title screen may be enabled.
		Assert.DoesNotContain(director.titleScreen.GetComponentsInChildren<Collider2D>(), c => c.enabled);
	}

	/// <summary>
	/// The check passes on the official host whatever the scheme or letter case of the address, on
	/// a debug build at any host, and outside the web player with an empty URL.
	/// </summary>
	[Theory]
	[InlineData(true, false, "https://www.gamestudio.example/virus")]
	[InlineData(true, false, "HTTP://GameStudio.example/virus")]
	[InlineData(true, true, "http://games.pirate.example/virus")]
	[InlineData(false, false, "")]
	public void PiracyCheckPassesOfficialHostDebugBuildAndNonWeb(bool webPlayer, bool debugBuild, string url)
	{
		Application.isWebPlayer = webPlayer;
		Debug.isDebugBuild = debugBuild;
		Application.absoluteURL = url;
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		Assert.False(director.piracyDialog.activeSelf);
		Assert.True(TitleInputEnabled(director));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void EditorDebugStartClearsPrefsAndCompletesLevelsBeforeSkipLevelOnlyInEditor(bool editor)
	{
		PlayerPrefs.SetString("Earlier", "kept");
		Application.isEditor = editor;
		// The scene is loaded without a step so the two debug fields are set before the Step the
		// assertions rely on.
		EngineHost.LoadScene((int)MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		director.deletePrefsOnStart = true;
		director.skipToLevel = 5;
		EngineHost.Step();
		LevelDataList levels = LevelDataList.GetFromDisk();
		Assert.Equal(!editor, PlayerPrefs.HasKey("Earlier"));
		Assert.Equal(editor ? 5 : 1, levels.GetUnlockedLevel());
		// In the editor, levels 1 to 4 get one star, which unlocks level 5. Elsewhere level 4 has
		// 0 stars; passing true makes GetLevelData return data rather than null.
		Assert.Equal(editor ? 1 : 0, levels.GetLevelData(4, true).stars);
	}
}
