// The host's part: the scenes as the editor lays them out (objects, components, wired fields,
// blank sprites) and the two PlayMaker graphs. The example program and the tests load these.
using System;
using System.Collections.Generic;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Registered at index 3, one past the last MyEnums.Scene value, Game at 2.
	/// </summary>
	public const string GLOBAL_SCENE = "GlobalAdditiveScene";

	// Prefabs of the last scene built: inactive objects that the game or the player copies.
	public static GameObject virusPrefab;
	public static GameObject pillPrefab;

	/// <summary>
	/// Roots made since the last ActivateRoots. Each build method ends by activating and clearing
	/// them, so one scene's roots never carry into the next.
	/// </summary>
	private static List<GameObject> roots = new List<GameObject>();

	public static void Register()
	{
		EngineHost.RegisterScene((int)MyEnums.Scene.Title, "Title", BuildTitle);
		EngineHost.RegisterScene((int)MyEnums.Scene.Levels, "Levels", BuildLevels);
		EngineHost.RegisterScene((int)MyEnums.Scene.Game, "Game", BuildGame);
		EngineHost.RegisterScene(3, GLOBAL_SCENE, BuildGlobal);
	}

	// Steps frames until the condition holds or the time is up; says whether it held.
	public static bool RunUntil(Func<bool> condition, float maxSeconds)
	{
		// The deadline is in game time, which moves only as Step runs frames. The final check lets
		// a condition that turns true on the last frame still count. Example: started at Time.time
		// 4 with 10 seconds, it stops stepping once Time.time reaches 14.
		float end = Time.time + maxSeconds;
		while (!condition() && Time.time < end)
		{
			EngineHost.Step();
		}
		return condition();
	}

	// ======================================================================
	// Title
	// ======================================================================

	private static void BuildTitle()
	{
		GameObject ui = Root("UI Root");
		GameObject title = Child(ui, "Title Screen");
		GameObject startButton = Child(title, "Start Button");
		startButton.AddComponent<UILabel>().text = "Start";
		startButton.AddComponent<Collider2D>();
		Child(title, "About Button").AddComponent<Collider2D>();
		GameObject buttons = Child(title, "Title Buttons");
		Child(buttons, "Twitter Button").AddComponent<Collider2D>();
		Child(buttons, "Facebook Button").AddComponent<Collider2D>();
		Child(title, "Logo").AddComponent<UIPlayAnimation>().enabled = false;
		GameObject playBug = Child(title, "Play Bug");
		// The Animator is added first because BugAnimations sets its triggers through
		// GetComponent<Animator>().
		Child(playBug, "Bug").AddComponent<Animator>().gameObject.AddComponent<BugAnimations>();
		GameObject aboutBug = Child(title, "About Bug");
		Child(aboutBug, "Bug").AddComponent<Animator>().gameObject.AddComponent<BugAnimations>();
		Intro intro = Child(title, "Intro").AddComponent<Intro>();
		intro.particlesFx1 = Particles(intro.gameObject, "Particles Fx1", 2);
		intro.particlesFx2 = Particles(intro.gameObject, "Particles Fx2", 2);

		GameObject online = Root("Online Services");
		OnlineServicesManager onlineServices = online.AddComponent<OnlineServicesManager>();
		// Parse's initializer has nothing to set here: a blank prefab.
		onlineServices.parseInitializer = new GameObject("Parse Initializer");
		onlineServices.parseInitializer.SetActive(false);
		// Kept across scene loads, so the same OnlineServicesManager answers the login query later
		// in the Levels scene.
		UnityEngine.Object.DontDestroyOnLoad(online);

		StartSceneDirector director = Root("Start Scene Director").AddComponent<StartSceneDirector>();
		director.titleScreen = title;
		director.connectingScreen = Child(ui, "Connecting Screen");
		director.connectingScreen.AddComponent<UILabel>().text = "Connecting...";
		director.aboutScreen = Child(ui, "About Screen");
		director.titleButtonsContainer = buttons;
		director.playBug = playBug;
		director.aboutBug = aboutBug;
		director.startButton = startButton;
		// The piracy dialog starts inactive, while the other screens made by Child start active.
		director.piracyDialog = Child(ui, "Piracy Dialog", false);
		// Activation comes last, so every wired field is set before any object becomes active.
		ActivateRoots();
	}

	// ======================================================================
	// Levels
	// ======================================================================

	private static void BuildLevels()
	{
		GameObject ui = Root("UI Root");
		LevelSelectDirector director = Root("Level Select Director").AddComponent<LevelSelectDirector>();
		// The panel and both dialogs start inactive. LevelSelectDirector.Start shows at most one
		// dialog, or else the panel.
		director.levelSelectPanel = Child(ui, "Level Select Panel", false);
		director.rateUsDialog = Child(ui, "Rate Us Dialog", false).AddComponent<RateUsDialog>();
		director.rateUsDialog.iosRateButton = Child(director.rateUsDialog.gameObject, "iOS Rate Button");
		director.rateUsDialog.androidRateButton = Child(director.rateUsDialog.gameObject, "Android Rate Button");
		director.rateUsDialog.director = director;
		director.followUsDialog = Child(ui, "Follow Us Dialog", false).AddComponent<FollowUsDialog>();
		director.followUsDialog.director = director;
		// LevelSelectDirector.Start calls NewAchievements.instance, so this scene needs that
		// object too.
		BuildNewAchievements();
		ActivateRoots();
	}

	// ======================================================================
	// Game
	// ======================================================================

	private static void BuildGame()
	{
		GameObject ui = Root("UI Root");
		GameObject directorObj = Root("Game Scene Director");
		GameSceneDirector director = directorObj.AddComponent<GameSceneDirector>();
		// SetField needs the exact private field name. If the name is wrong, GetField returns null
		// and SetValue then throws.
		SetField(director, "debugLevel", -1);
		GameObject pauseMenu = Child(ui, "Pause Menu");
		director.musicSlider = Child(pauseMenu, "Music Slider").AddComponent<UISlider>();
		director.soundFxSlider = Child(pauseMenu, "Sound Fx Slider").AddComponent<UISlider>();
		director.critterFxSlider = Child(pauseMenu, "Critter Fx Slider").AddComponent<UISlider>();
		director.levelUI = Child(ui, "Level Label").AddComponent<UILabel>();
		director.gameOverReasonUI = Child(ui, "Game Over Reason").AddComponent<UILabel>();
		director.constraintNormal = Child(ui, "Constraint").AddComponent<UILabel>();
		director.touchControls = Child(ui, "Touch Controls");
		director.constraintStartNotification = Child(ui, "Constraint Notification").AddComponent<EffectManager>();
		director.constraintWarning = Child(ui, "Constraint Warning").AddComponent<EffectManager>();
		director.constraintWarningShadow = Child(ui, "Constraint Warning Shadow").AddComponent<EffectManager>();
		// The flow graph is built after the director's fields, and its Call actions capture this
		// director's methods.
		BuildGameFlow(directorObj.AddComponent<PlayMakerFSM>(), director);

		// The Gameboard, ScoreManager and Player are reached later through their instance
		// properties, which find them with FindObjectOfType.
		Root("Gameboard").AddComponent<Gameboard>();
		Root("Score Manager").AddComponent<ScoreManager>();
		Root("Player").AddComponent<Player>();

		// The prefab stays inactive so it never runs by itself. VirusManager.AddVirus instantiates
		// copies of it and activates them.
		virusPrefab = new GameObject("Virus");
		virusPrefab.SetActive(false);
		virusPrefab.AddComponent<SpriteRenderer>().sprite = new Sprite();
		virusPrefab.AddComponent<Animator>();
		Virus virus = virusPrefab.AddComponent<Virus>();
		virus.altHealthSprites = new Sprite[] { new Sprite(), new Sprite() };
		virus.sporeSprite = new Sprite();
		Root("Virus Manager").AddComponent<VirusManager>().virusPrefab = virusPrefab;

		pillPrefab = new GameObject("Pill");
		pillPrefab.SetActive(false);
		Child(pillPrefab, "Animation").AddComponent<Animator>();
		GameObject blocks = Child(pillPrefab, "Blocks");
		// Builds Block1 at local x 0 and Block2 at local x 1, two halves side by side, each with
		// three block sprites.
		for (int i = 1; i <= 2; i++)
		{
			GameObject block = Child(blocks, "Block" + i);
			block.transform.localPosition = new Vector3(i - 1, 0, 0);
			block.AddComponent<SpriteRenderer>();
			block.AddComponent<PillHalf>().blockSprites = new Sprite[] { new Sprite(), new Sprite(), new Sprite() };
		}
		pillPrefab.AddComponent<Pill>();

		ComboMeter comboMeter = Root("Combo Meter").AddComponent<ComboMeter>();
		SetField(comboMeter, "debugValue", -1);
		SetField(comboMeter, "maxValue", 5);
		comboMeter.label = Child(comboMeter.gameObject, "Label").AddComponent<UILabel>();
		comboMeter.meterBar = Child(comboMeter.gameObject, "Meter Bar").AddComponent<UISlider>();
		// Ten particle systems, fetched including inactive ones because of the true argument.
		comboMeter.particleList = Particles(comboMeter.gameObject, "Particles", 10).GetComponentsInChildren<ParticleSystem>(true);

		GameObject comboFx = Root("Combo FX");
		Child(comboFx, "Animation").AddComponent<Animator>();
		Child(comboFx, "Text").AddComponent<TextMesh>();
		Particles(comboFx, "Particles", 2);
		comboFx.AddComponent<ComboFX>();

		BackgroundPanel background = Root("Background Panel").AddComponent<BackgroundPanel>();
		background.defaultBackground = Child(background.gameObject, "Default Background").AddComponent<UISprite>();
		background.altBackground1 = Child(background.gameObject, "Alt Background").AddComponent<UISprite>();
		background.fadeOverlay = Child(background.gameObject, "Fade Overlay").AddComponent<UISprite>();

		Root("Full Screen").AddComponent<FullScreen>().sprite = Child(ui, "Full Screen Icon").AddComponent<UISprite>();
		BuildNewAchievements();
		ActivateRoots();
	}

	// The game flow graph: the level's steps, the end of a level or game, quitting and pausing.
	private static void BuildGameFlow(PlayMakerFSM playMaker, GameSceneDirector director)
	{
		Fsm fsm = playMaker.Fsm;
		// Main path: Fade In, then Go on the Go event, Playing on Spawn, Gameboard Completed, and
		// Level Completed. From there FINISHED leads to Score and then to Level End.
		fsm.AddState("Fade In", Call(director.BeforeFadeIn), Call(director.AfterFadeIn));
		fsm.AddState("Go", Call(director.AfterGoSequence));
		fsm.AddState("Playing");
		fsm.AddState("Paused");
		fsm.AddState("Quit Dialog");
		fsm.AddState("Gameboard Completed", Call(director.AfterGameboardCompletionSequence));
		// waitForFinish keeps the state until the director's coroutine ends, and only then does
		// FINISHED move on to Score.
		fsm.AddState("Level Completed", Coroutine("AfterLevelCompletionSequence"));
		fsm.AddState("Game Over", Call(director.GameOver));
		fsm.AddState("Score", Coroutine("AfterScoreSequence"));
		fsm.AddState("Level End");
		// Leave is reached from Level End by Continue, or from Quit Dialog by Confirm Quit.
		fsm.AddState("Leave", Call(() => Application.LoadLevel((int)MyEnums.Scene.Levels)));
		fsm.AddTransition("Fade In", "Go", "Go");
		fsm.AddTransition("Go", "Spawn", "Playing");
		fsm.AddTransition("Playing", "Gameboard Completed", "Gameboard Completed");
		fsm.AddTransition("Gameboard Completed", "Level Completed", "Level Completed");
		// Both endings, level completed and game over, meet at Score.
		fsm.AddTransition("Level Completed", Fsm.FINISHED, "Score");
		fsm.AddTransition("Playing", "Game Over", "Game Over");
		fsm.AddTransition("Game Over", Fsm.FINISHED, "Score");
		fsm.AddTransition("Score", Fsm.FINISHED, "Level End");
		fsm.AddTransition("Level End", "Continue", "Leave");
		fsm.AddTransition("Playing", "Quit", "Quit Dialog");
		fsm.AddTransition("Quit Dialog", "Confirm Quit", "Leave");
		fsm.AddTransition("Quit Dialog", "Cancel Quit", "Playing");
		// Toggle Pause flips between Playing and Paused, and Paused has no other way out.
		fsm.AddTransition("Playing", "Toggle Pause", "Paused");
		fsm.AddTransition("Paused", "Toggle Pause", "Playing");
	}

	// ======================================================================
	// Global additive scene: the Facebook FSM, kept across scene loads
	// ======================================================================

	private static void BuildGlobal()
	{
		GameObject facebook = Root("Facebook");
		PlayMakerFSM playMaker = facebook.AddComponent<PlayMakerFSM>();
		FacebookFSM facebookFSM = facebook.AddComponent<FacebookFSM>();
		// Kept across scene loads, so the Facebook login state outlives each scene.
		UnityEngine.Object.DontDestroyOnLoad(facebook);

		Fsm fsm = playMaker.Fsm;
		var variables = playMaker.FsmVariables;
		// One variable is shared by two states: Get User stores the id, and Get Picture reads it.
		FsmString userId = variables.GetFsmString("userId");
		fsm.AddState("Init", Call(facebookFSM.InitializeFB));
		// Init waits for IsInitialized. Then Check Login goes either through Get User and Get
		// Picture to Logged In, or straight to Logged Out.
		fsm.AddState("Check Login", new facebookIsLoggedIn { isLogged = Event("Logged In"), isNotLogged = Event("Not Logged In") });
		fsm.AddState("Log In", Call(facebookFSM.NotifyProcessingEvent), new facebookLogginRequest
		{
			askFor = "public_profile,user_friends,",
			LogginSuccess = Event("Success"),
			LogginFailed = Event("Failed"),
			LogginCancelled = Event("Cancelled")
		});
		fsm.AddState("Get User", new facebookGetUsernameID
		{
			storeUserName = variables.GetFsmString(MyEnums.ProfileInfo.username.ToString()),
			storeUserID = userId,
			storeTokenKey = variables.GetFsmString("token"),
			success = Event("Success"),
			failed = Event("Failed")
		});
		fsm.AddState("Get Picture", new facebookGetProfileImage
		{
			userID = userId,
			storeTexture = variables.GetFsmTexture("profilePic"),
			isDone = Event("Done"),
			isError = Event("Failed")
		});
		fsm.AddState("Logged In", Call(facebookFSM.NotifyLoginEvent));
		fsm.AddState("Log Out", new facebookLogOut());
		fsm.AddState("Logged Out", Call(facebookFSM.NotifyLogoutEvent));
		fsm.AddState("Error", Call(facebookFSM.NotifyError));
		fsm.AddTransition("Init", "IsInitialized", "Check Login");
		fsm.AddTransition("Check Login", "Logged In", "Get User");
		fsm.AddTransition("Check Login", "Not Logged In", "Logged Out");
		fsm.AddTransition("Log In", "Success", "Get User");
		fsm.AddTransition("Log In", "Failed", "Error");
		fsm.AddTransition("Log In", "Cancelled", "Logged Out");
		fsm.AddTransition("Get User", "Success", "Get Picture");
		fsm.AddTransition("Get User", "Failed", "Error");
		fsm.AddTransition("Get Picture", "Done", "Logged In");
		fsm.AddTransition("Get Picture", "Failed", "Error");
		fsm.AddTransition("Logged In", "Log Out", "Log Out");
		fsm.AddTransition("Log Out", Fsm.FINISHED, "Logged Out");
		fsm.AddTransition("Logged Out", "Log In", "Log In");
		// Log In is accepted only from Logged Out and Error. Logged In leaves only through Log
		// Out.
		fsm.AddTransition("Error", "Log In", "Log In");
		ActivateRoots();
	}

	// ======================================================================
	// Helpers
	// ======================================================================

	private static void BuildNewAchievements()
	{
		// Built in both the Levels and Game scenes. In each it is a root, so ActivateRoots turns
		// it on with the rest.
		NewAchievements achievements = Root("New Achievements").AddComponent<NewAchievements>();
		achievements.anim = achievements.gameObject.AddComponent<Animator>();
		achievements.panel = Child(achievements.gameObject, "Panel");
		achievements.effectManager = Child(achievements.panel, "Banner").AddComponent<EffectManager>();
	}

	// A root object stays inactive until its scene is wired, as the editor's objects are before Awake.
	private static GameObject Root(string name)
	{
		// Every root is recorded in roots, and only ActivateRoots turns it on.
		GameObject root = new GameObject(name);
		root.SetActive(false);
		roots.Add(root);
		return root;
	}

	/// <summary>
	/// A child made active still stays inactive in the hierarchy until its root is activated.
	/// </summary>
	private static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.SetActive(active);
		return child;
	}

	/// <summary>
	/// For example, name "Particles" with count 2 makes children "Particles 0" and "Particles 1",
	/// each with a ParticleSystem.
	/// </summary>
	private static GameObject Particles(GameObject parent, string name, int count)
	{
		GameObject group = Child(parent, name);
		for (int i = 0; i < count; i++)
		{
			Child(group, name + " " + i).AddComponent<ParticleSystem>();
		}
		return group;
	}

	private static void ActivateRoots()
	{
		foreach (GameObject root in roots)
		{
			root.SetActive(true);
		}
		roots.Clear();
	}

	// A private serialised field, set as the editor's inspector would.
	private static void SetField(object target, string name, object value)
	{
		// Only instance fields that are not public are searched, so a public or static field by
		// that name is not found.
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	private static CallbackAction Call(Action callback)
	{
		return new CallbackAction { callback = callback };
	}

	private static StartCoroutineWait Coroutine(string method)
	{
		// The coroutine is found by the behaviour's type name and method name. waitForFinish holds
		// the state until the coroutine ends.
		return new StartCoroutineWait
		{
			behaviour = "GameSceneDirector",
			functionCall = new FunctionCall { FunctionName = method },
			waitForFinish = true
		};
	}

	private static FsmEvent Event(string name)
	{
		// Looks an event up by name, so the same name in two states refers to one event.
		return FsmEvent.GetFsmEvent(name);
	}
}
