// The start: the host loads the scenes and steps frames, playing one short session as a player
// would: Start on the title, level 1 on the Levels scene, its board cleared, back to Levels.
// --facebook NAME signs in a Facebook test account already signed in on this device.
using System;
using System.IO;
using Facebook;
using HutongGames.PlayMaker;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// These flags are set before any scene loads, so game code sees a release player build
		// rather than the editor or a web player.
		Application.isEditor = false;
		Application.isWebPlayer = false;
		Debug.isDebugBuild = false;
		// Prefs live in PlayerPrefs.txt beside the executable, so saved progress carries over from
		// one run to the next.
		EngineHost.UsePrefsFile(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
		// Registration must come before the first LoadScene, which looks up each scene's build
		// method by its index.
		Scenes.Register();
		// Only the exact pair "--facebook NAME" signs in. The third argument is NAME's first
		// space-separated word, so "Pat Lee" gives "Pat".
		if (args.Length == 2 && args[0] == "--facebook")
		{
			FacebookStandIn.SetAccount("1000001", args[1], args[1].Split(' ')[0], true);
			FacebookStandIn.AddFriend("1000002", "Pat Friend");
		}

		EngineHost.LoadScene((int)MyEnums.Scene.Title);
		// Steps two frames so the new scene's objects have run before their state is read.
		EngineHost.Step(2);
		Print("Title scene; saved progress: unlocked level " + PlayerGameData.instance.GetLevelDataList().GetUnlockedLevel() + ", " + Stars(1));

		Print("Start clicked");
		UnityEngine.Object.FindObjectOfType<StartSceneDirector>().StartClicked();
		// Waits up to 10 seconds of game time. On failure it prints the start button's label to
		// show where the title stopped, and exits with code 1.
		if (!Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 10f))
		{
			Print("Levels scene not reached; start label: " + UnityEngine.Object.FindObjectOfType<StartSceneDirector>().startButton.GetComponent<UILabel>().text);
			return 1;
		}
		EngineHost.Step(2);
		Print("Levels scene; online: " + OnlineServicesManager.IsLoggedIn() + (OnlineServicesManager.IsLoggedIn() ? " as " + OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username) : ""));

		Print("Level 1 clicked");
		UnityEngine.Object.FindObjectOfType<LevelSelectDirector>().LevelButtonClicked(1);
		// Unlike the Levels wait above, the waits that follow have no failure branch, and the run
		// goes on either way.
		Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Game, 2f);
		EngineHost.Step(2);
		GameSceneDirector director = GameSceneDirector.instance;
		Fsm flow = director.GetComponent<PlayMakerFSM>().Fsm;
		Print("Game scene: " + director.levelUI.text + ", " + VirusManager.instance.GetVirusCount() + " viruses, game flow in state " + flow.ActiveStateName);

		Print("The board clears its viruses");
		foreach (Virus virus in UnityEngine.Object.FindObjectsOfType<Virus>())
		{
			virus.SetScoreFlag();
		}
		// After every virus is flagged, reporting a board change lets the level check for
		// completion. The run then waits up to 30 seconds for the flow graph to reach Level End.
		director.AfterGameboardChanged();
		Scenes.RunUntil(() => flow.ActiveStateName == "Level End", 30f);
		LevelDataObscured run = PlayerGameData.instance.GetCurrentLevelData();
		Print("Level completed: score " + (int)run.score + ", kills " + (int)run.killCount + ", " + run.newStarCount + " stars; trophies: " + string.Join(", ", PlayerGameData.instance.GetTrophyCollection().TrophyList));

		Print("Continue");
		// Continue is the only event out of Level End, and its target state, Leave, loads the
		// Levels scene.
		director.GetComponent<PlayMakerFSM>().SendEvent("Continue");
		Scenes.RunUntil(() => Application.loadedLevel == (int)MyEnums.Scene.Levels, 2f);
		EngineHost.Step(2);
		PlayerGameData.instance.ClearAll(false);
		Print("Levels scene; saved progress: unlocked level " + PlayerGameData.instance.GetLevelDataList().GetUnlockedLevel() + ", " + Stars(1) + ", play counts to upload " + LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload));
		Print("Analytics events kept by the backend: " + string.Join(", ", Parse.ParseBackend.Events.ConvertAll(e => e.Name)));
		// The engine writes the prefs when the player quits.
		PlayerPrefs.Save();
		return 0;
	}

	private static string Stars(int level)
	{
		LevelData levelData = PlayerGameData.instance.GetLevelDataList().GetLevelData(level, false);
		// A level with no saved data reports 0 stars.
		return "level " + level + ": " + (levelData == null ? 0 : levelData.stars) + " stars";
	}

	private static void Print(string line)
	{
		// The "== " prefix sets the session's own lines apart from other console output.
		Console.WriteLine("== " + line);
	}
}
