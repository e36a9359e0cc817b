using System;
using System.Reflection;
using Facebook;
using HutongGames.PlayMaker;
using Parse;
using UnityEngine;
using Xunit;

// The engine, prefs, services and the game's singletons are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine, services and game state, with the example's scenes.
/// </summary>
public abstract class GameTest
{
	protected GameTest()
	{
		EngineHost.Reset();
		FacebookStandIn.Reset();
		ParseBackend.Reset();
		MasterAudio.Reset();
		SetStatic(typeof(PlayerGameData), "_instance", null);
		SetStatic(typeof(AnalyticsManager), "isFirstOpen", true);
		SetStatic(typeof(OnlineServicesManager), "cachedFriendList", null);
		SetStatic(typeof(OnlineServicesManager), "isParseInitialized", false);
		SetStatic(typeof(OnlineServicesManager), "isAdsInitialized", false);
		SetStatic(typeof(OnlineServicesManager), "isFirstOpen", true);
		GameSceneDirector.IsTraining = false;
		GameSceneDirector.TrainingLevel = null;
		GameSceneDirector.LevelNum = 0;
		GameSceneDirector.CurrentLevel = null;
		Scenes.Register();
	}

	protected static void SetStatic(Type type, string name, object value)
	{
		type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
	}

	protected static T GetField<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	protected static T Find<T>() where T : class
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected static void Load(MyEnums.Scene scene)
	{
		EngineHost.LoadScene((int)scene);
		EngineHost.Step();
	}

	/// <summary>
	/// Loads the Game scene on the level and steps until the flow waits for the player.
	/// </summary>
	protected static GameSceneDirector StartLevel(int level)
	{
		GameSceneDirector.LevelNum = level;
		Load(MyEnums.Scene.Game);
		Assert.True(Scenes.RunUntil(() => GameFlow.ActiveStateName == "Playing", 2f));
		return GameSceneDirector.instance;
	}

	protected static Fsm GameFlow
	{
		get { return GameSceneDirector.instance.GetComponent<PlayMakerFSM>().Fsm; }
	}

	/// <summary>
	/// A Facebook account signed in on this device, started from the title as the player would.
	/// </summary>
	protected static void SignIn()
	{
		FacebookStandIn.SetAccount("1001", "Sam Tester", "Sam", true);
		Load(MyEnums.Scene.Title);
		Find<StartSceneDirector>().StartClicked();
		Assert.True(Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 10f));
		Assert.True(OnlineServicesManager.IsLoggedIn());
	}
}
