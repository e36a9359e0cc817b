/*
 * Sends gameplay, click and error events to Parse Analytics through a singleton that is created
 * lazily. Each public method first checks ShouldRun, so nothing is sent from the Unity editor
 * unless runInEditor is set. Dimensions are string-to-string dictionaries, with numbers and bools
 * turned into text by concatenating them to an empty string. The level-start and game-finished
 * events also carry the test group read from OnlineServicesManager.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;

public class AnalyticsManager {
	private static AnalyticsManager _instance;
	/// <summary>
	/// Created on first access; as a plain class it needs no scene object.
	/// </summary>
	public static AnalyticsManager instance {
		get {
			if (_instance == null) {
				_instance = new AnalyticsManager();
			}
			return _instance;
		}
	}

	private static bool runInEditor = false;

	private bool ShouldRun() {
		if (Application.isEditor && !runInEditor) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Because this flag is static, the app-open event goes out at most once per process run,
	/// however often TrackAppOpened is called.
	/// </summary>
	private static bool isFirstOpen = true;
	public void TrackAppOpened() {
		if (!ShouldRun()) return;
		if (isFirstOpen) {
			DebugUtils.Log("ParseAnalytics.TrackAppOpenedAsync()");
			ParseAnalytics.TrackAppOpenedAsync();
			isFirstOpen = false;
		}
	}

	public void PlayLevel(string levelNum) {
		if (!ShouldRun()) return;
		Dictionary<string, string> dimensions = new Dictionary<string, string> {
			// Define dictionary of info
			{ "Level", levelNum },
			{ "Test Group", "" + OnlineServicesManager.GetTestGroup() },
		};
		ParseAnalytics.TrackEventAsync("PlayLevel", dimensions);
	}

	/// <summary>
	/// Example: GameFinished(95, 12, 3, false) sends the dimension values "95", "12", "3" and
	/// "False", since bool.ToString capitalises.
	/// </summary>
	public void GameFinished(long gameTimeInSeconds, int level, int stars, bool isGameOver) {
		if (!ShouldRun()) return;
		Dictionary<string, string> dimensions = new Dictionary<string, string> {
			// Define dictionary of info
			{ "Game Time In Seconds", "" + gameTimeInSeconds },
			{ "Level", "" + level },
			{ "Stars", "" + stars },
			{ "Is Game Over", "" + isGameOver },
			{ "Test Group", "" + OnlineServicesManager.GetTestGroup() },
		};
		ParseAnalytics.TrackEventAsync("GameFinished", dimensions);
	}

	/// <summary>
	/// When no index is passed, the "Index" entry holds null.
	/// </summary>
	public void Clicked(MyEnums.Scene scene, MyEnums.TrackedButton button, string index = null) {
		if (!ShouldRun()) return;
		Dictionary<string, string> dimensions = new Dictionary<string, string> {
			// Define dictionary of info
			{"Button", button.ToString()},
			{"Scene", scene.ToString() },
			{"Index", index},
		};
		DebugUtils.Log("ParseAnalytics.TrackEventAsync('Clicks')");
		ParseAnalytics.TrackEventAsync("Clicks", dimensions);
	}

	public void TrackEvent(MyEnums.AnalyticsEvent ev) {
		if (!ShouldRun()) return;
		// Sent with no dimensions, under the enum member's name.
		ParseAnalytics.TrackEventAsync(ev.ToString());
	}

	public void TrackError(MyEnums.ErrorCode errorCode) {
		if (!ShouldRun()) return;
		Dictionary<string, string> dimensions = new Dictionary<string, string> {
			// Define dictionary of info
			{"Error Code", errorCode.ToString() },
		};
		DebugUtils.Log("ParseAnalytics.TrackEventAsync('Error')");
		ParseAnalytics.TrackEventAsync("Error", dimensions);
	}
}
