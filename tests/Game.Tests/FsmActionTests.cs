using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

public class FsmActionTests : GameTest
{
	[Fact]
	public void GenericActionsHideRenderersRunACoroutineAndPlayAText()
	{
		Load(MyEnums.Scene.Title);
		StartSceneDirector director = Find<StartSceneDirector>();
		GameObject panel = new GameObject("Panel");
		Renderer panelRenderer = panel.AddComponent<SpriteRenderer>();
		GameObject child = new GameObject("Child");
		child.transform.parent = panel.transform;
		Renderer childRenderer = child.AddComponent<SpriteRenderer>();
		GameObject banner = new GameObject("Banner");
		EffectManager effect = banner.AddComponent<EffectManager>();

		// Hidden is the starting state, so after one step both the panel's renderer and its
		// child's are off.
		Fsm fsm = NewFsm(panel);
		fsm.AddState("Hidden", new SetChildVisibility { visible = false });
		fsm.AddState("About", new StartCoroutineWait
		{
			gameObject = Target(director.gameObject),
			behaviour = "StartSceneDirector",
			functionCall = new FunctionCall { FunctionName = "LoadAboutCo" }
		});
		fsm.AddState("Banner", new TextFX { gameObject = Target(banner), startDelay = 0.5f });
		fsm.AddState("Done");
		fsm.AddTransition("Hidden", "Next", "About");
		Chain(fsm, Fsm.FINISHED, "About", "Banner", "Done");
		EngineHost.Step();
		Assert.False(panelRenderer.enabled);
		Assert.False(childRenderer.enabled);

		// Leaving Hidden turns the panel's own renderer back on, while the child's stays off.
		fsm.Event("Next");
		Assert.True(panelRenderer.enabled);
		Assert.False(childRenderer.enabled);
		// LoadAboutCo is still running at 0.5 s; by 0.7 s the about screen is shown and FINISHED
		// has moved on to Banner, whose effect already plays.
		EngineHost.Run(0.5f);
		Assert.Equal("About", fsm.ActiveStateName);
		EngineHost.Run(0.2f);
		Assert.True(director.aboutScreen.activeSelf);
		Assert.Equal("Banner", fsm.ActiveStateName);
		Assert.True(effect.Playing);
		// TextFX keeps the banner shown past 1.2 s and hides it within the next 0.5 s, then
		// finishes into Done.
		EngineHost.Run(1.2f);
		Assert.True(banner.activeSelf);
		EngineHost.Run(0.5f);
		Assert.False(banner.activeSelf);
		Assert.Equal("Done", fsm.ActiveStateName);

		// A toggle flips the object itself: the shown panel hides, then the hidden child shows.
		NewFsm(panel).AddState("Toggle", new SetChildVisibility { toggle = true });
		// Each new FSM enters its state on the next step.
		EngineHost.Step();
		NewFsm(child).AddState("Toggle", new SetChildVisibility { toggle = true });
		EngineHost.Step();
		Assert.False(panelRenderer.enabled);
		Assert.True(childRenderer.enabled);

		// An enabled renderer that no camera draws is restored enabled on exit, and a toggle hides it.
		GameObject offScreen = new GameObject("Off Screen");
		Renderer offScreenRenderer = offScreen.AddComponent<SpriteRenderer>();
		offScreen.SetActive(false);
		Fsm visibility = NewFsm();
		visibility.AddState("Show", new SetChildVisibility { gameObject = Target(offScreen), visible = true });
		visibility.AddState("Toggle", new SetChildVisibility { gameObject = Target(offScreen), toggle = true, resetOnExit = false });
		visibility.AddTransition("Show", "Next", "Toggle");
		EngineHost.Step();
		visibility.Event("Next");
		Assert.False(offScreenRenderer.enabled);
	}

	[Fact]
	public void AccountActionsLogInReadTheUserAndLogOut()
	{
		FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam");
		// Starts true so the check must write false; with no session yet it sends No, which leads
		// to Log In.
		var loggedIn = new FsmBool { Value = true };
		FsmString id = new FsmString(), name = new FsmString(), bothName = new FsmString(), bothId = new FsmString(), token = new FsmString();
		var picture = new FsmTexture();
		facebookLogginRequest login = LoginRequest();
		Fsm fsm = NewFsm();
		fsm.AddState("Check", new facebookIsLoggedIn { storeBool = loggedIn, isLogged = Ev("Yes"), isNotLogged = Ev("No") });
		fsm.AddState("Log In", login);
		fsm.AddState("Id", new facebookGetUserID { storeUserID = id, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Name", new facebookGetUserName { storeUserName = name, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Both", new facebookGetUsernameID
		{
			storeUserName = bothName,
			storeUserID = bothId,
			storeTokenKey = token,
			success = Ev("Ok"),
			failed = Ev("Failed")
		});
		fsm.AddState("Picture", new facebookGetProfileImage { userID = id, storeTexture = picture, isDone = Ev("Ok"), isError = Ev("Failed") });
		fsm.AddState("Log Out", new facebookLogOut());
		fsm.AddState("Logged Out");
		fsm.AddTransition("Check", "No", "Log In");
		Chain(fsm, "Ok", "Log In", "Id", "Name", "Both", "Picture", "Log Out");
		fsm.AddTransition("Log Out", Fsm.FINISHED, "Logged Out");
		fsm.AddTransition("Logged Out", "Again", "Log In");
		EngineHost.Step();
		Assert.Equal("Log In", fsm.ActiveStateName);
		Assert.False(loggedIn.Value);

		// 1.5 s carries the whole Ok chain through login, user reads, picture and logout; the
		// single reads and the combined one all give the account's ID and full name.
		EngineHost.Run(1.5f);
		Assert.Equal("Logged Out", fsm.ActiveStateName);
		Assert.Equal(new[] { "1001", "Sam Tester", "Sam Tester", "1001" }, new[] { id.Value, name.Value, bothName.Value, bothId.Value });
		Assert.NotEmpty(token.Value);
		Assert.NotNull(picture.Value);
		Assert.False(FB.IsLoggedIn);

		// Every login asks for the same permissions, without the trailing comma.
		fsm.Event("Again");
		EngineHost.Run(1.5f);
		Assert.Equal("Logged Out", fsm.ActiveStateName);
		Assert.Equal("public_profile", login.askFor);

		// Answered a frame later, the ID and the name are stored before the next state reads them.
		FacebookStandIn.AnswerGraphLater = true;
		FsmString laterId = new FsmString(), laterName = new FsmString();
		string nameRead = null;
		Fsm later = NewFsm();
		later.AddState("Log In", LoginRequest());
		later.AddState("Name", new facebookGetUserName { storeUserName = laterName, success = Ev("Ok") });
		// The callback captures the name at that moment, and FINISHED then leads on to Id.
		later.AddState("Read", new CallbackAction { callback = () => nameRead = laterName.Value });
		later.AddState("Id", new facebookGetUserID { storeUserID = laterId, success = Ev("Ok") });
		later.AddState("Picture", new facebookGetProfileImage { userID = laterId, isDone = Ev("Ok") });
		later.AddState("Done");
		Chain(later, "Ok", "Log In", "Name", "Read");
		later.AddTransition("Read", Fsm.FINISHED, "Id");
		Chain(later, "Ok", "Id", "Picture", "Done");
		EngineHost.Run(1.5f);
		Assert.Equal("Done", later.ActiveStateName);
		Assert.Equal("Sam Tester", nameRead);
	}

	[Theory]
	[InlineData(false, "In")]
	[InlineData(true, "Failed")]
	public void CancelledLoginIsReportedAndReloginTriesAgain(bool cancelRelogin, string reached)
	{
		FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam");
		// Only the next login is cancelled: the first sends Cancelled, and the relogin's outcome
		// follows cancelRelogin.
		FacebookStandIn.CancelNextLogin = true;
		Fsm fsm = NewFsm();
		fsm.AddState("Log In", LoginRequest());
		fsm.AddState("Cancelled");
		fsm.AddState("Relogin", new facebookRelogin { LogginSuccess = Ev("Ok"), LogginFailed = Ev("Failed") });
		fsm.AddState("In");
		fsm.AddState("Failed");
		fsm.AddTransition("Log In", "Cancelled", "Cancelled");
		fsm.AddTransition("Cancelled", "Retry", "Relogin");
		fsm.AddTransition("Relogin", "Ok", "In");
		fsm.AddTransition("Relogin", "Failed", "Failed");
		EngineHost.Run(1.5f);
		Assert.Equal("Cancelled", fsm.ActiveStateName);

		FacebookStandIn.CancelNextLogin = cancelRelogin;
		fsm.Event("Retry");
		// Relogin resolves inside the Event call, so the end state is checked with no frame step.
		Assert.Equal(reached, fsm.ActiveStateName);
		Assert.Equal(!cancelRelogin, FB.IsLoggedIn);
	}

	[Fact]
	public void WithoutASessionUserActionsWaitAndAnUnknownPictureFails()
	{
		var name = new FsmString();
		var error = new FsmString();
		Fsm fsm = NewFsm();
		fsm.AddState("Name", new facebookGetUserName { storeUserName = name, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Picture", new facebookGetProfileImage { userID = "999", errorString = error, isDone = Ev("Ok"), isError = Ev("Failed") });
		fsm.AddState("Ok");
		fsm.AddState("Failed");
		fsm.AddTransition("Name", "Skip", "Picture");
		// A null source state makes these transitions apply from any state, which lets Picture,
		// with no transitions of its own, reach Failed.
		fsm.AddTransition(null, "Ok", "Ok");
		fsm.AddTransition(null, "Failed", "Failed");
		// With no account or init, the name request neither succeeds nor fails over three steps;
		// it just waits.
		EngineHost.Step(3);
		Assert.Equal("Name", fsm.ActiveStateName);
		Assert.Null(name.Value);

		fsm.Event("Skip");
		EngineHost.Step();
		Assert.Equal("Failed", fsm.ActiveStateName);
		Assert.Equal("404 Not Found", error.Value);
	}

	[Fact]
	public void ScoreActionsPostAndReadScoresAndFillTheTable()
	{
		SignedInOnDevice();
		FacebookStandIn.AddFriend("2002", "Pat Friend");
		FacebookStandIn.SetAppScore("2002", "Pat Friend", 900);
		var score = new FsmInt();
		GameObject owner = new GameObject("Scores");
		// The table actions name no table here, so this proxy on the FSM's owner is the one they
		// fill.
		Hashtable table = owner.AddComponent<PlayMakerHashTableProxy>().hashTable;
		Fsm fsm = NewFsm(owner);
		fsm.AddState("Set", new facebookSetScore { setScore = 1250, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Get", new facebookGetScore { storeScore = score, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Scores", new facebookGetMultiScore_IdToHashTable { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Friends", new facebookGetMultiFriendsToHashTable { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Done");
		Chain(fsm, "Ok", "Set", "Get", "Scores", "Friends", "Done");
		EngineHost.Step();
		// The whole chain runs in one step: the set score is stored for 1001 and read back, the
		// score table maps IDs to scores as strings, and the friends table maps the friend's first
		// name to the ID.
		Assert.Equal("Done", fsm.ActiveStateName);
		Assert.Equal(1250, FacebookStandIn.Scores["1001"]);
		Assert.Equal(1250, score.Value);
		Assert.Equal(new object[] { "1250", "900", "2002" }, new[] { table["1001"], table["2002"], table["Pat"] });

		// Running again on the same table replaces its entries.
		FacebookStandIn.SetAppScore("2002", "Pat Friend", 950);
		fsm.AddTransition("Done", "Again", "Scores");
		// The re-entered Scores state overwrites 2002's entry with the new score within the Event
		// call.
		fsm.Event("Again");
		Assert.Equal("Done", fsm.ActiveStateName);
		Assert.Equal("950", table["2002"]);
	}

	[Fact]
	public void GraphActionsSendFailedWhenTheSessionExpired()
	{
		SignedInOnDevice();
		// With the token refused, every graph action sends Failed, so a chain on Failed reaches
		// Done in one step.
		FacebookStandIn.RefuseToken = true;
		GameObject owner = new GameObject("Scores");
		owner.AddComponent<PlayMakerHashTableProxy>();
		Fsm fsm = NewFsm(owner);
		fsm.AddState("Id", new facebookGetUserID { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Name", new facebookGetUserName { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Both", new facebookGetUsernameID { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Scores", new facebookGetMultiScore_IdToHashTable { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Friends", new facebookGetMultiFriendsToHashTable { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Done");
		Chain(fsm, "Failed", "Id", "Name", "Both", "Scores", "Friends", "Done");
		EngineHost.Step();
		Assert.Equal("Done", fsm.ActiveStateName);
	}

	[Fact]
	public void SharingActionsPostPhotosAFeedAndAnInvite()
	{
		SignedInOnDevice();
		FacebookStandIn.AddFriend("2002", "Pat Friend");
		FacebookStandIn.AddFriend("2003", "Kim Friend");
		var shot = new FsmTexture();
		var invited = new FsmInt();
		Fsm fsm = NewFsm();
		fsm.AddState("Shot", new facebookPostScreenshot { storeScreenshot = shot, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Wall", new facebookPostTextureToWall { inputTexture = shot, success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Feed", new facebookPostToTimeLine { message = "Level 3 cleared", success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Invite", new facebookInviteFriend
		{
			sendTo = showUp.theOptions.AppNonUser,
			maxSelection = 2,
			invitationsHaveSent = invited,
			success = Ev("Ok"),
			failed = Ev("Failed"),
			cancelled = Ev("Cancelled")
		});
		fsm.AddState("Sent");
		fsm.AddState("Invite Cancelled");
		Chain(fsm, "Ok", "Shot", "Wall", "Feed", "Invite", "Sent");
		fsm.AddTransition("Invite", "Cancelled", "Invite Cancelled");
		EngineHost.Step(3);
		Assert.Equal("Sent", fsm.ActiveStateName);
		// The screenshot and the wall post each add a photo; the feed caption is the message, its
		// link carries the user's ID, and the invite uses the app_non_users filter and reports
		// both friends as invited.
		Assert.Equal(2, FacebookStandIn.Photos.Count);
		Assert.NotNull(shot.Value);
		FacebookStandIn.Dialog feed = FacebookStandIn.Feeds.Single();
		Assert.Equal("Level 3 cleared", feed.Request["caption"]);
		Assert.EndsWith("challenge_brag=1001", (string)feed.Request["link"]);
		Assert.Equal(new List<object> { "app_non_users" }, FacebookStandIn.AppRequests.Single().Request["filters"]);
		Assert.Equal(2, invited.Value);

		// Without events the wall post finishes; logged out, a new screenshot waits.
		Fsm wall = NewFsm();
		// With no events set, the wall post ends with FINISHED instead.
		wall.AddState("Wall", new facebookPostTextureToWall { inputTexture = shot });
		wall.AddState("Posted");
		wall.AddTransition("Wall", Fsm.FINISHED, "Posted");
		EngineHost.Step();
		Assert.Equal("Posted", wall.ActiveStateName);
		FB.Logout();
		fsm.AddTransition("Sent", "Again", "Shot");
		fsm.Event("Again");
		// After FB.Logout the screenshot state is re-entered but stays put over three steps.
		EngineHost.Step(3);
		Assert.Equal("Shot", fsm.ActiveStateName);
	}

	[Fact]
	public void NoScoresFailAndCancelledDialogsAreReported()
	{
		SignedInOnDevice();
		FacebookStandIn.CancelNextDialog = true;
		GameObject owner = new GameObject("Scores");
		owner.AddComponent<PlayMakerHashTableProxy>();
		Fsm fsm = NewFsm(owner);
		// With no scores set in this test, both score reads send Failed, and the cancelled feed
		// dialog is still recorded once.
		fsm.AddState("Own", new facebookGetScore { storeScore = new FsmInt(), success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Scores", new facebookGetMultiScore_IdToHashTable { success = Ev("Ok"), failed = Ev("Failed") });
		fsm.AddState("Feed", new facebookPostToTimeLine { success = Ev("Ok"), failed = Ev("Failed"), cancelled = Ev("Cancelled") });
		fsm.AddState("Cancelled");
		fsm.AddState("Invite", new facebookInviteFriend
		{
			invitationsHaveSent = new FsmInt(),
			success = Ev("Ok"),
			failed = Ev("Failed"),
			cancelled = Ev("Cancelled")
		});
		fsm.AddState("Invite Cancelled");
		Chain(fsm, "Failed", "Own", "Scores", "Feed");
		fsm.AddTransition("Feed", "Cancelled", "Cancelled");
		fsm.AddTransition("Cancelled", "Invite", "Invite");
		fsm.AddTransition("Invite", "Cancelled", "Invite Cancelled");
		EngineHost.Step();
		Assert.Equal("Cancelled", fsm.ActiveStateName);
		Assert.Single(FacebookStandIn.Feeds);

		// CancelNextDialog covers one dialog only, so it is set again for the invite, which is
		// cancelled at once.
		FacebookStandIn.CancelNextDialog = true;
		fsm.Event("Invite");
		Assert.Equal("Invite Cancelled", fsm.ActiveStateName);
	}

	private static void SignedInOnDevice()
	{
		// FB.Init is called after the account is set, and half a second of frames runs before the
		// test builds its FSMs.
		FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam", true);
		FB.Init(null);
		EngineHost.Run(0.5f);
	}

	private static Fsm NewFsm(GameObject owner = null)
	{
		return (owner ?? new GameObject("FSM")).AddComponent<PlayMakerFSM>().Fsm;
	}

	private static facebookLogginRequest LoginRequest()
	{
		// The trailing comma in askFor is what the login test expects to be stripped.
		return new facebookLogginRequest
		{
			askFor = "public_profile,",
			LogginSuccess = Ev("Ok"),
			LogginFailed = Ev("Failed"),
			LogginCancelled = Ev("Cancelled")
		};
	}

	private static void Chain(Fsm fsm, string eventName, params string[] states)
	{
		// Links each state to the next by eventName: Chain(fsm, Ok, A, B, C) adds A to B and B to
		// C; fewer than two states add nothing.
		for (int i = 1; i < states.Length; i++)
		{
			fsm.AddTransition(states[i - 1], eventName, states[i]);
		}
	}

	private static FsmOwnerDefault Target(GameObject target)
	{
		// Points an action at the given object instead of the FSM's owner.
		return new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = target };
	}

	private static FsmEvent Ev(string name)
	{
		// The same name gives the same event, so actions and AddTransition calls using it match
		// up.
		return FsmEvent.GetFsmEvent(name);
	}
}
