using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;
using Facebook;
using System;
using System.Collections.Generic;
using Parse;

public class OnlineServicesManager : MonoBehaviour
{
	private static OnlineServicesManager _instance;
	public static OnlineServicesManager instance
	{
		get
		{
			if (_instance == null)
			{
				// The instance is found lazily and cached. It stays null, and is searched again on
				// each access, while no instance exists in the scene.
				_instance = GameObject.FindObjectOfType<OnlineServicesManager>();
			}

			return _instance;
		}
	}
	public delegate void OnlineStatusEventHandler(MyEnums.OnlineStatusEvent ev);
	public delegate void RemoteDataHandler<T>(T data, bool isError);
	private event OnlineStatusEventHandler OnlineStatusChangeEvent;

	public GameObject parseInitializer;

	private static List<FacebookFriend> cachedFriendList;
	private static bool isParseInitialized;
	private static bool isAdsInitialized;
	private static bool isFirstOpen = true;
	private bool leftApp;
	private bool isOpeningLink;
	//****************************************************//
	//                  HELPER METHODS                    //
	//****************************************************//
	public static bool IsLoggedIn()
	{
		// All three must hold, so a Facebook login alone does not count until Parse is initialised
		// and a Parse user exists.
		return FB.IsLoggedIn && isParseInitialized && (ParseUser.CurrentUser != null);
	}
	public static string GetGamerid()
	{
		if (IsLoggedIn())
		{
			// Doesn't work in Editor, which doesn't break but you never know
			return ParseUser.CurrentUser.ObjectId;
		}

		return null;
	}
	/// <summary>
	/// Determines if this instance is loaded.
	/// </summary>
	/// <returns><c>true</c> if <see cref="IsLoaded()"/> the GlobalManager is loaded;
	/// otherwise <c>false</c>.</returns>
	public static bool IsLoaded()
	{
		DebugUtils.Log("OnlineServicesManager.IsLoaded=" + (FacebookFSM.instance != null));
		return FacebookFSM.instance != null;
	}

	public void InitializeParse()
	{
		if (!isParseInitialized && parseInitializer != null)
		{
			GameObject obj = Instantiate(parseInitializer) as GameObject;
			obj.name = "Parse Initialization";
			obj.SetActive(true);
			// The flag is static and set after one instantiation, so at most one initializer
			// object is created per process.
			isParseInitialized = true;
		}
	}

	//****************************************************//
	//                  CORE METHODS                      //
	//****************************************************//
	//		Done for scene load, wait for FSM to start.  
	//		This way in all situations we will have the global
	//		managers Instance
	//____________________________________________________
	public IEnumerator LoadOnlineServicesCo()
	{
		DebugUtils.Log("OnlineServicesManager.LoadOnlineServicesCo() STARTED");
		if (IsLoaded())
		{
			DebugUtils.Log("OnlineServicesManager.LoadOnlineServices(): Already Loaded");
			yield break;
		}

		// HACK: Looks like Load Level Additive is called before destroy in Scene WIll close or SwitchTo
		if (isFirstOpen)
		{
			DebugUtils.Log("OnlineServicesManager.LoadOnlineServices(): First Open");
			// Both branches load the additive scene; only the log level differs.
			Application.LoadLevelAdditive("GlobalAdditiveScene");
		}
		else
		{
			DebugUtils.LogError("OnlineServicesManager.LoadOnlineServices(): REPEAT CALL SHOULD NOT HAPPEN!");
			Application.LoadLevelAdditive("GlobalAdditiveScene");
		}

		int counter = 0;
		// This polls for at most 30 × 0.15 s = 4.5 s, then carries on even if FacebookFSM never
		// appeared.
		while (FacebookFSM.instance == null && (counter < 30))
		{
			yield return new WaitForSeconds(.15f);
			counter++;
		}

		if (isFirstOpen)
		{
			DebugUtils.Log("OnlineServicesManager.LoadOnlineServicesCo(): Starting analytics and ad services");

			AnalyticsManager.instance.TrackAppOpened();
			// This is fire-and-forget and does not delay the coroutine. On failure, CurrentConfig
			// keeps the cached values.
			ParseConfig.GetAsync().ContinueWith(t => {
				if (t.IsFaulted)
				{
					// Something went wrong.
					Console.WriteLine("Failed to fetch. Using Cached Config.");
					// ParseConfig.CurrentConfig is still the cached Config.
				}
			});

			// The flag is static, so analytics and the config fetch run once per process, not once
			// per scene load.
			isFirstOpen = false;
		}

		DebugUtils.Log("OnlineServicesManager.LoadOnlineServicesCo() FINISHED");
	}

	/// <summary>
	/// Registers the event listener.
	/// </summary>
	/// <param name="listener">Delegate MUST be implemented with a function that accepts an Enum parameter.</param>
	public void RegisterEventListener(OnlineStatusEventHandler listener)
	{
		OnlineStatusChangeEvent += listener;
	}

	/// <summary>
	/// Unregisters the event listener.
	/// </summary>
	/// <param name="listener">Delegate MUST be implemented with a function that accepts an Enum parameter.</param>
	public void UnregisterEventListener(OnlineStatusEventHandler listener)
	{
		OnlineStatusChangeEvent -= listener;
	}
	//******************************************************//
	//                      FB.API METHODS                  //
	//******************************************************//
	public string GetProfileInfo(MyEnums.ProfileInfo field)
	{
		if (FacebookFSM.instance != null)
		{
			return FacebookFSM.instance.GetProfileInfo(field);
		}

		return null;
	}

	public Texture getProfilePic()
	{
		if (FacebookFSM.instance != null)
		{
			return FacebookFSM.instance.getProfilePic();
		}

		return null;
	}

	public void LoginFacebook()
	{
		if (FacebookFSM.instance != null)
		{
			FacebookFSM.instance.Login();
		}
	}

	public void Logout()
	{
		// Cancel Friends Request
		cachedFriendList = null;
		ParseUser.LogOut();

		if (FacebookFSM.instance != null)
		{
			FacebookFSM.instance.Logout();
		}
	}

	public void GetFriendList(RemoteDataHandler<List<FacebookFriend>> callback)
	{
		// A cached list is returned synchronously, before this method returns. The cache lives
		// until Logout clears it.
		if (cachedFriendList != null)
		{
			callback(cachedFriendList, false);
		}
		else
		{
			FB.API("me/friends", HttpMethod.GET, delegate(FBResult result)
			{
				if (result.Error != null)
				{
					Util.LogError(result.Error);
					callback(null, true);
					return;
				}

				var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
				object data;

				var friendEntries = new List<object>();
				// A response without "data" yields an empty list, which is still cached.
				if(dict.TryGetValue("data", out data))
				{
					friendEntries = (List<object>) data;
				}

				List<FacebookFriend> friendList = new List<FacebookFriend>();
				// Each entry must be a dictionary with string "id" and "name"; any other shape
				// throws inside the callback.
				foreach (Dictionary<string, object> friendEntry in friendEntries)
				{
					string userId = (string) friendEntry["id"];
					string userName = (string) friendEntry["name"];
					friendList.Add(new FacebookFriend(userId, userName));
				}

				cachedFriendList = friendList;
				callback(friendList, false);
			}
			);
		}
	}

	// MUST be called from Unity Main Thread
	/// <summary>
	/// Add an achievements update.  Can only update or give one at a time I changed the input to just trophy name
	/// because all the trophies are stored on the website's achievements pages
	/// </summary>
	/// <param name="trophy">Trophy.</param>
	/// <param name="callback">Callback.</param>
	public static void GiveAchievement(MyEnums.Trophy trophy, FacebookDelegate callback)
	{
		// Prevent data updates if you're just testing in the unity editor
		if (!IsLoggedIn())
		{
			return;
		}

		// The enum member name becomes the page name, so renaming a Trophy member changes the
		// achievement URL.
		string achievementURL = trophy.ToString() + ".html";
		achievementURL = "https://www.studio.example/virushunter/achievements/" + achievementURL;
		Debug.Log("FacebookManager.GiveAchievement=" + achievementURL);

		Dictionary<string, string> query;
		query = new Dictionary<string, string>(); 
		query.Add("achievement", achievementURL);
		FB.API("me/achievements", HttpMethod.POST, callback, query);
	}

	/// <summary>
	/// Gets the test group, generating and storing a new one if none is valid
	/// </summary>
	/// <returns>The test group</returns>
	public static int GetTestGroup()
	{
		// first check parse in case user is on a different phone set at creation
		if (isParseInitialized && ParseUser.CurrentUser != null && ParseUser.CurrentUser.ContainsKey("TestGroup"))
		{
			// The group on the server wins over the local one, so a player keeps the group
			// assigned at account creation across devices. Local storage is rewritten only when
			// the two differ.
			int prevGroup = LocalStorage.GetInt(MyEnums.LocalStorageKey.TestGroup);
			int currGroup = ParseUser.CurrentUser.Get<int>("TestGroup");

			if (IsValidTestGroup(currGroup))
			{
				if (prevGroup != currGroup)
				{
					LocalStorage.SaveInt(MyEnums.LocalStorageKey.TestGroup, currGroup);
				}

				return currGroup;
			}
		}

		// Now check local storage for previous set, otherwise generate new group
		int localGroup = LocalStorage.GetInt(MyEnums.LocalStorageKey.TestGroup);
		// An unset or out-of-range local value, including whatever GetInt returns for a missing
		// key, leads to a fresh draw that is then persisted.
		if (!IsValidTestGroup(localGroup))
		{
			localGroup = GenerateRandomTestGroup();
			LocalStorage.SaveInt(MyEnums.LocalStorageKey.TestGroup, localGroup);
		}
		return localGroup;
	}

	public static void ShowAd(int levelNum)
	{
		int testGroup = GetTestGroup();
		// Parse config doesn't work
		testGroup = (int)MyEnums.eTestGroup.A;
		int adFrequency = 4;
		if (isParseInitialized)
		{
			ParseConfig config = ParseConfig.CurrentConfig;
			// The default stays when the config lacks the group's key.
			int configFrequency;
			if (testGroup == (int)MyEnums.eTestGroup.A)
			{
				if (config.TryGetValue("TestGroupAFrequency", out configFrequency)) adFrequency = configFrequency;
			}
			else
			{
				if (config.TryGetValue("TestGroupBFrequency", out configFrequency)) adFrequency = configFrequency;
			}

			DebugUtils.Log("TestGroup={0}, Ad Freq={1}", testGroup, adFrequency);
		}
		if (!isAdsInitialized)
		{
			isAdsInitialized = true;
		}
	}
	public void Email()
	{
		Application.OpenURL("mailto:contact@studio.example?subject=Virus%20Hunter");
	}

	public void Website()
	{
		Application.OpenURL("http://www.studio.example");
	}

	public void OpenFacebook()
	{
		// This guard stops a second tap from starting an overlapping open while the previous one
		// is still waiting.
		if (!isOpeningLink)
		{
			StartCoroutine(OpenFacebookPageCo ());
		}
	}

	public void OpenTwitter()
	{
		if (!isOpeningLink)
		{
			StartCoroutine(OpenTwitterPageCo ());
		}
	}
	/// <summary>
	/// Survey Method, change iOS App Store ID based on App Version (PAID / FREE)
	/// </summary>
	public static void OpenAppStore()
	{
		Application.OpenURL("https://itunes.apple.com/us/app/virus-hunter-mutant-outbreak/id988669309?mt=8");
	}

	public static void OpenGoogleStore()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.examplestudio.virushunter.paid");
	}

	//****************************************************//
	//                  PRIVATE METHODS                   //
	//****************************************************//
	private IEnumerator OpenFacebookPageCo()
	{
		isOpeningLink = true;
		Application.OpenURL ("fb://profile/1000000000000001");
		// If the app was paused during this 1.2 s wait, the native app is assumed to have opened,
		// and the web fallback is skipped.
		yield return new WaitForSeconds (1.2f);
		if (leftApp)
		{
			// This is reset here so that a later attempt starts clean. OnApplicationPause never
			// clears it on resume.
			leftApp = false;
		}
		else
		{
			Application.OpenURL ("http://www.facebook.com/ExampleStudio");
		}
		isOpeningLink = false;
	}

	private IEnumerator OpenTwitterPageCo()
	{
		isOpeningLink = true;
		Application.OpenURL ("twitter:///user?screen_name=ExampleStudio");
		yield return new WaitForSeconds (1.2f);
		if (leftApp)
		{
			leftApp = false;
		}
		else
		{
			Application.OpenURL ("https://twitter.com/ExampleStudio");
		}
		isOpeningLink = false;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus && isOpeningLink)
		{
			// Only a pause while a link is opening is recorded; resuming leaves the flag for the
			// link coroutines to consume.
			leftApp = true;
		}
	}

	public void HandleFacebookEvent(MyEnums.OnlineStatusEvent ev)
	{
		if (ev == MyEnums.OnlineStatusEvent.LoggedOut)
		{
			// Also logout parse
			ParseUser.LogOut();
		}
		else if (ev == MyEnums.OnlineStatusEvent.Faulted)
		{
			DebugUtils.LogError("***************  Facebook Login Error ******************");
		}


		// Login is forwarded only after the Parse login below completes
		if (OnlineStatusChangeEvent != null && ev != MyEnums.OnlineStatusEvent.LoggedIn)
		{
			// Pass event to listeners
			OnlineStatusChangeEvent(ev);
		}

		// This is Async, so this will run concurrently with the events above
		// !!! Care for threading issues
		if (ev == MyEnums.OnlineStatusEvent.LoggedIn)
		{
			// This runs as a coroutine on the main thread, spread over later frames, so listeners
			// may already have handled other events before it finishes.
			StartCoroutine(ParseLogin());
		}
	}

	IEnumerator ParseLogin()
	{
		// Parse Login
		if (ParseUser.CurrentUser == null)
		{
			DebugUtils.Log("Logging into Parse.com");
			var loginTask = ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken,
							DateTime.Now);
			// Wait for the task to complete
			while (!loginTask.IsCompleted)
			{
				yield return null;
			}

			// A failed or cancelled Parse login ends here, so the profile update and the LoggedIn
			// notification are skipped.
			if (loginTask.IsFaulted || loginTask.IsCanceled)
			{
				DebugUtils.LogError("Error logging into Parse.com.");
				if (OnlineStatusChangeEvent != null)
				{
					OnlineStatusChangeEvent(MyEnums.OnlineStatusEvent.Faulted);
				}

				yield break;
			}
		}
		else
		{
			DebugUtils.Log("Already logged into Parse.com");
		}

		// Update Parse.User
		yield return StartCoroutine(UpdateParseProfile());

		// Notify listeners of parse login success
		if (OnlineStatusChangeEvent != null)
		{
			OnlineStatusChangeEvent(MyEnums.OnlineStatusEvent.LoggedIn);
		}

		yield break;
	}
	// NOTE: WebGL does not support threading, so coroutine is used instead
	IEnumerator UpdateParseProfile()
	{
		// Ensure that your user has a valid ACL (Will be null on new users)
		var user = ParseUser.CurrentUser;
		// New users have no ACL, so this gives read and write access only to the user itself.
		if (user.ACL == null)
		{
			user.ACL = new ParseACL(user);
		}

		//Always do these
		user["OS"] = UnityEngine.SystemInfo.operatingSystem;
		user["Device"] = UnityEngine.SystemInfo.deviceModel;
		foreach(MyEnums.ProfileInfo profileInfo in Enum.GetValues(typeof(MyEnums.ProfileInfo)))
		{
			// There is one column per ProfileInfo member, named "FB_" plus the member name.
			// Renaming a member writes to a new column. Values are null while FacebookFSM is
			// absent.
			user["FB_" + profileInfo.ToString()] = GetProfileInfo(profileInfo);
		}

		// Only do this for new users or existing users that don't have a group assigned
		int parseTestGroup = 0;
		if (user.ContainsKey("TestGroup"))
		{
			parseTestGroup = user.Get<int>("TestGroup");
		}
		// A stored value outside A and B is replaced, not kept.
		if (!user.ContainsKey("TestGroup") || !IsValidTestGroup(parseTestGroup))
		{
			// Upon Simulation startup, assign each user to a test group - DO NOT CHANGE
			user["TestGroup"] = GenerateRandomTestGroup();
		}

		// Nothing is sent when no field changed. The wait below ends on completion whether the
		// save succeeded or not, and ParseLogin then still raises LoggedIn.
		if (user.IsDirty)
		{
			DebugUtils.Log("Updating Parse.com user");

			// Saves any changes to the User (Will only save if IsDirty is true) - also fires onlinestatuschanged
			var saveTask = user.SaveAsync();

			// Wait for the task to complete before proceeding (whether or not it succeeds)
			while (!saveTask.IsCompleted)
			{
				yield return null;
			}
		}

		yield break;
	}


	/// <summary>
	/// Determines whether this this test group is valid.
	/// </summary>
	/// <returns><c>true</c> if the group is A or B.</returns>
	private static bool IsValidTestGroup(int testGroup)
	{
		return testGroup == (int)MyEnums.eTestGroup.A ||
				testGroup == (int)MyEnums.eTestGroup.B;
	}

	// Split into A and B 
	private static int GenerateRandomTestGroup()
	{
		int group = 0;

		// Random.Range with int arguments excludes the upper bound, so this draws 1 to 199. That
		// gives 99 even values for A and 100 odd values for B, a split of 99/199 against 100/199.
		int randomTest = UnityEngine.Random.Range(1, 200);
		if (randomTest % 2 == 0)
		{
			group = (int)MyEnums.eTestGroup.A;
		}
		else
		{
			group = (int)MyEnums.eTestGroup.B;
		}
		// This method always writes the new group to local storage itself, so callers that save
		// again write the same value twice.
		LocalStorage.SaveInt(MyEnums.LocalStorageKey.TestGroup, group);
		return group;
	}
}
