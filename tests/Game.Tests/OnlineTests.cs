/*
 * Exercises the online services manager, the Parse helper coroutines and the analytics manager
 * against the test Facebook and Parse backends. Covered areas are login and logout, friend lists,
 * trophy posts, test group choice, ad frequency, store links, cloud merge and clearing of level
 * data, friend leaderboards and event tracking. Tests reach a signed-in state through the base
 * class's SignIn, or load the title scene and run the service-loading coroutine by hand.
 * Coroutines are started on the manager and driven for a fixed number of frames. The tests then
 * read the backend's stored objects, local storage and recorded events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook;
using Parse;
using UnityEngine;
using Xunit;

public class OnlineTests : GameTest
{
	[Fact]
	public void FacebookLoginReadsProfileMakesParseUserAndLogoutEndsIt()
	{
		List<MyEnums.OnlineStatusEvent> events = LoadServicesSignedOut();
		OnlineServicesManager.instance.LoginFacebook();
		Assert.True(Scenes.RunUntil(() => events.Contains(MyEnums.OnlineStatusEvent.LoggedIn), 3f));
		// The listener is added after loading, so only this login's events are recorded:
		// Authenticating, then LoggedIn, and nothing else.
		Assert.Equal(new[] { MyEnums.OnlineStatusEvent.Authenticating, MyEnums.OnlineStatusEvent.LoggedIn }, events);
		Assert.True(OnlineServicesManager.IsLoggedIn());
		Assert.Equal("Sam Tester", OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username));
		Assert.NotNull(OnlineServicesManager.instance.getProfilePic());
		// Login creates a Parse user whose FB_username field holds the Facebook profile name.
		Assert.Equal("Sam Tester", ParseBackend.Objects["_User"][ParseUser.CurrentUser.ObjectId]["FB_username"]);

		OnlineServicesManager.instance.Logout();
		// Logout signs out of both Facebook and Parse and reports LoggedOut last.
		Assert.Equal(MyEnums.OnlineStatusEvent.LoggedOut, events.Last());
		Assert.False(FB.IsLoggedIn);
		Assert.Null(ParseUser.CurrentUser);
	}

	[Fact]
	public void RefusedTokenFaultsAndLeavesThePlayerOffline()
	{
		List<MyEnums.OnlineStatusEvent> events = LoadServicesSignedOut();
		// With the token refused, the flow reports Faulted and never reports LoggedIn.
		FacebookStandIn.RefuseToken = true;
		OnlineServicesManager.instance.LoginFacebook();
		Assert.True(Scenes.RunUntil(() => events.Contains(MyEnums.OnlineStatusEvent.Faulted), 3f));
		Assert.DoesNotContain(MyEnums.OnlineStatusEvent.LoggedIn, events);
		Assert.False(OnlineServicesManager.IsLoggedIn());
	}

	[Fact]
	public void FriendListComesFromTheGraphAndIsCachedUntilLogout()
	{
		FacebookStandIn.AddFriend("2002", "Pat Friend");
		SignIn();
		List<FacebookFriend> friends = null;
		bool error = true;
		OnlineServicesManager.instance.GetFriendList((list, isError) => { friends = list; error = isError; });
		Assert.False(error);
		Assert.Equal("2002", Assert.Single(friends).FacebookId);

		// The list is cached: a friend added after the first call is not seen, so the second call
		// still returns one entry.
		FacebookStandIn.AddFriend("2003", "Lee Friend");
		OnlineServicesManager.instance.GetFriendList((list, isError) => friends = list);
		Assert.Single(friends);

		// Logout drops the cache, so the next call reports an error with a null list.
		OnlineServicesManager.instance.Logout();
		OnlineServicesManager.instance.GetFriendList((list, isError) => { friends = list; error = isError; });
		Assert.Null(friends);
		Assert.True(error);
	}

	[Fact]
	public void NewTrophyIsPostedToFacebookOnce()
	{
		SignIn();
		TrophyCollection trophies = PlayerGameData.instance.GetTrophyCollection();
		trophies.GiveTrophy(MyEnums.Trophy.Kill3);
		// Giving the same trophy twice posts only one achievement.
		trophies.GiveTrophy(MyEnums.Trophy.Kill3);
		Assert.Equal(new[] { "https://www.studio.example/virushunter/achievements/Kill3.html" }, FacebookStandIn.Achievements);
	}

	[Fact]
	public void ServerTestGroupWinsAndIsStored()
	{
		SignIn();
		// The stored group 1 and the server group 2 disagree. The server value is returned and
		// written back to local storage.
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.TestGroup, 1);
		ParseUser.CurrentUser["TestGroup"] = 2;
		Assert.Equal(2, OnlineServicesManager.GetTestGroup());
		Assert.Equal(2, LocalStorage.GetInt(MyEnums.LocalStorageKey.TestGroup));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StoredTestGroupIsKeptWithoutAValidServerGroup(bool signedIn)
	{
		if (signedIn)
		{
			SignIn();
			// The server group 9 is not accepted, so the stored 2 is returned. The loop checks
			// that it is not redrawn on later calls.
			ParseUser.CurrentUser["TestGroup"] = 9;
		}
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.TestGroup, 2);
		for (int i = 0; i < 10; i++)
		{
			Assert.Equal(2, OnlineServicesManager.GetTestGroup());
		}
	}

	[Fact]
	public void MissingTestGroupIsDrawnFromBothGroupsAndStored()
	{
		var drawn = new HashSet<int>();
		for (int i = 0; i < 40; i++)
		{
			// Clearing prefs each round forces a fresh draw, and each draw must be stored. Across
			// the 40 rounds the draws must include both 1 and 2 and nothing else.
			PlayerPrefs.DeleteAll();
			int group = OnlineServicesManager.GetTestGroup();
			Assert.Equal(group, LocalStorage.GetInt(MyEnums.LocalStorageKey.TestGroup));
			drawn.Add(group);
		}
		Assert.Equal(new HashSet<int> { 1, 2 }, drawn);
	}

	[Theory]
	[InlineData(true, "Ad Freq=6")]
	[InlineData(false, "Ad Freq=4")]
	public void AdFrequencyIsReadFromTheConfigOrKeepsItsDefault(bool inConfig, string logged)
	{
		if (inConfig)
		{
			// With the config key set, ShowAd logs a frequency of 6. Without it, the default of 4
			// is kept.
			ParseBackend.Config["TestGroupAFrequency"] = 6;
		}
		LoadOnlineServices();
		TextWriter console = Console.Out;
		var log = new StringWriter();
		// ShowAd's log line is captured by redirecting Console.Out. The finally block restores the
		// writer even if ShowAd throws, so later output does not go into the StringWriter.
		Console.SetOut(log);
		try
		{
			OnlineServicesManager.ShowAd(3);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains(logged, log.ToString());
	}

	[Fact]
	public void ContactAndStoreLinksOpenTheirAddresses()
	{
		Load(MyEnums.Scene.Title);
		OnlineServicesManager.instance.Email();
		OnlineServicesManager.instance.Website();
		OnlineServicesManager.OpenAppStore();
		OnlineServicesManager.OpenGoogleStore();
		// URLs are recorded in call order, so the expected array lists them in the same order as
		// the four calls.
		Assert.Equal(new[]
		{
			"mailto:contact@studio.example?subject=Virus%20Hunter",
			"http://www.studio.example",
			"https://itunes.apple.com/us/app/virus-hunter-mutant-outbreak/id988669309?mt=8",
			"https://play.google.com/store/apps/details?id=com.examplestudio.virushunter.paid"
		}, Application.openedURLs);
	}

	[Fact]
	public void CloudSyncMergesLevelsBothWaysAndSendsPlayCounts()
	{
		SignIn();
		// The remote side holds level 2 at 2 stars, the local side holds level 1 at 3 stars, and 2
		// play counts wait for upload. After the merge, each side has the other's level, the
		// user's playCount is 2 and the local count is reset to 0.
		ParseObject remote = ParseHelper.GetLevelData();
		remote["Level2_score"] = 500;
		remote["Level2_stars"] = 2;
		ParseUser.CurrentUser.SaveAsync();
		SaveLocalLevel(1, 3);
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.PlayCountsToUpload, 2);

		bool failed = false;
		Run(ParseHelper.MergeCloudData(() => failed = true));
		Assert.False(failed);
		Assert.Equal(2, LevelDataList.GetFromDisk().GetLevelData(2, false).stars);
		Assert.Equal(3, ParseBackend.Objects["LevelData"][remote.ObjectId]["Level1_stars"]);
		Assert.Equal(2, ParseBackend.Objects["_User"][ParseUser.CurrentUser.ObjectId]["playCount"]);
		Assert.Equal(0, LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload));
	}

	[Fact]
	public void ClearingDeletesCloudAndLocalData()
	{
		SignIn();
		SaveLocalLevel(1, 3);
		// A first merge creates the single remote LevelData row, which clearing must then delete.
		Run(ParseHelper.MergeCloudData(() => { }));
		Assert.Single(ParseBackend.Objects["LevelData"]);

		// Clearing removes the LevelData, LeaderboardEntry and TrophyCollection rows as well as
		// the local level 1 entry.
		Run(ParseHelper.ClearLocalAndRemoteData());
		Assert.Empty(ParseBackend.Objects["LevelData"]);
		Assert.Empty(ParseBackend.Objects["LeaderboardEntry"]);
		Assert.Empty(ParseBackend.Objects["TrophyCollection"]);
		Assert.Null(LevelDataList.GetFromDisk().GetLevelData(1, false));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CloudSyncWithoutAValidUserCallsErrorCallbackAndKeepsLocalData(bool signedIn)
	{
		// The player is either signed out, or signed in with the user row deleted from the
		// backend. In both cases the merge calls the error callback, keeps the 2 play counts and
		// never creates a LevelData class.
		if (signedIn)
		{
			SignIn();
			ParseBackend.Objects["_User"].Clear();
		}
		else
		{
			Load(MyEnums.Scene.Title);
		}
		SaveLocalLevel(1, 3);
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.PlayCountsToUpload, 2);
		bool failed = false;
		Run(ParseHelper.MergeCloudData(() => failed = true));
		Assert.True(failed);
		Assert.Equal(2, LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload));
		Assert.False(ParseBackend.Objects.ContainsKey("LevelData"));
	}

	[Fact]
	public void CloudSyncWhoseSaveFailsKeepsThePlayCountsToUpload()
	{
		SignIn();
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.PlayCountsToUpload, 2);
		IEnumerator merge = ParseHelper.MergeCloudData(() => { });
		// MoveNext runs the merge up to its first yield. The user row is then deleted so the rest
		// of the merge fails to save, and the pending count of 2 must survive.
		merge.MoveNext();
		ParseBackend.Objects["_User"].Clear();
		Run(merge);
		Assert.Equal(2, LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload));
	}

	[Fact]
	public void FriendsLeaderboardsUseLocalNamesAndKeepScoredLevels()
	{
		FacebookStandIn.AddFriend("2002", "Pat Friend");
		FacebookStandIn.AddFriend("2003", "Lee Friend");
		// Friend rows are saved before sign-in. The friend whose level 3 score is 0 is left off
		// the level board. Names come from the Facebook friend list rather than the stored
		// FB_name.
		SaveFriendData("LeaderboardEntry", "2002", "Combo", 4);
		SaveFriendData("LevelData", "2002", "Level3_score", 120);
		SaveFriendData("LevelData", "2003", "Level3_score", 0);
		SignIn();
		List<FacebookFriend> friends = null;
		OnlineServicesManager.instance.GetFriendList((list, isError) => friends = list);
		LeaderboardDataList board = null;
		LeaderboardDataList level = null;
		Run(ParseHelper.GetFriendLeaderboardData(friends, (data, isError) => board = data));
		Run(ParseHelper.GetLevelLeaderboard(3, friends, (data, isError) => level = data));

		LeaderboardEntry entry = Assert.Single(board.leaderboardData);
		Assert.Equal("Pat Friend", entry.Name);
		Assert.Equal(4, entry.Combo);
		entry = Assert.Single(level.leaderboardData);
		Assert.Equal("Pat Friend", entry.Name);
		Assert.Equal(120, entry.Score);
	}

	[Fact]
	public void EmptyOrMissingFriendListGivesEmptyBoards()
	{
		SignIn();
		var results = new List<LeaderboardDataList>();
		// An empty list and a null list both give boards with no entries and no error.
		Run(ParseHelper.GetFriendLeaderboardData(new List<FacebookFriend>(), (data, isError) => { Assert.False(isError); results.Add(data); }));
		Run(ParseHelper.GetLevelLeaderboard(1, null, (data, isError) => { Assert.False(isError); results.Add(data); }));
		Assert.Equal(2, results.Count);
		Assert.All(results, board => Assert.Equal(0, board.Count()));
	}

	[Fact]
	public void AnalyticsKeepsAppOpenedOnceAndTheGamesEvents()
	{
		LoadOnlineServices();
		AnalyticsManager analytics = AnalyticsManager.instance;
		analytics.TrackAppOpened();
		analytics.PlayLevel("3");
		analytics.GameFinished(42, 3, 2, false);
		analytics.Clicked(MyEnums.Scene.Game, MyEnums.TrackedButton.Pause);
		analytics.TrackError(default(MyEnums.ErrorCode));
		// TrackAppOpened is called after service loading, yet a single AppOpened is expected,
		// ahead of the four events called here in order.
		Assert.Equal(new[] { "AppOpened", "PlayLevel", "GameFinished", "Clicks", "Error" }, ParseBackend.Events.Select(e => e.Name));
		Assert.Equal("3", ParseBackend.Events[1].Dimensions["Level"]);
		Assert.Equal("42", ParseBackend.Events[2].Dimensions["Game Time In Seconds"]);
		Assert.Equal("Pause", ParseBackend.Events[3].Dimensions["Button"]);
	}

	[Fact]
	public void AnalyticsSendsNothingInTheEditor()
	{
		// In the editor, none of the tracking calls record an event.
		Application.isEditor = true;
		LoadOnlineServices();
		AnalyticsManager.instance.PlayLevel("1");
		AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.Start);
		AnalyticsManager.instance.TrackError(default(MyEnums.ErrorCode));
		Assert.Empty(ParseBackend.Events);
	}

	private static List<MyEnums.OnlineStatusEvent> LoadServicesSignedOut()
	{
		// Unlike SignIn, the account is set without the fourth argument and no login is run, so
		// the player stays signed out until LoginFacebook.
		FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam");
		LoadOnlineServices();
		var events = new List<MyEnums.OnlineStatusEvent>();
		OnlineServicesManager.instance.RegisterEventListener(events.Add);
		return events;
	}

	// The title's director is gone before its own run of this coroutine ends, so it is run here on the kept manager.
	private static void LoadOnlineServices()
	{
		Load(MyEnums.Scene.Title);
		OnlineServicesManager.instance.StartCoroutine(OnlineServicesManager.instance.LoadOnlineServicesCo());
		EngineHost.Run(1f);
	}

	private static void Run(IEnumerator routine)
	{
		// Each coroutine gets 30 frames. Callbacks not reached by then leave the test's variables
		// at their initial values.
		OnlineServicesManager.instance.StartCoroutine(routine);
		EngineHost.Step(30);
	}

	private static void SaveLocalLevel(int level, int stars)
	{
		LevelDataList local = LevelDataList.GetFromDisk();
		// The saved score is 300 per star, so 3 stars saves 900.
		local.SetLevelCompleted(level, stars, stars * 300);
		local.SaveToDisk();
	}

	private static void SaveFriendData(string className, string facebookId, string field, int value)
	{
		var data = new ParseObject(className);
		// Each row carries a Parse user id built as U plus the Facebook id (for example U2002),
		// the Facebook id itself and an outdated FB_name.
		data["userid"] = "U" + facebookId;
		data["FB_userid"] = facebookId;
		data["FB_name"] = "Old Name";
		data[field] = value;
		data.SaveAsync();
	}
}
