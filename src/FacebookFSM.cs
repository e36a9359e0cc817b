/*
 * Bridges a PlayMaker state machine on the same object to the Facebook SDK and to
 * OnlineServicesManager. Callers drive the FSM by sending it events ("Log In", "Log Out",
 * "IsInitialized"). The FSM reports login status back through the Notify methods, and profile data
 * is read from its variables. Awake must have run before any method that uses fsm.
 */
using UnityEngine;

public class FacebookFSM : MonoBehaviour {

	private static FacebookFSM _instance;
	public static FacebookFSM instance {
		get {
			if(_instance == null) {
				// Found by a scene search and cached; if none exists, this returns null and
				// searches again on the next call.
				_instance = FindObjectOfType<FacebookFSM>();
			}
			return _instance;
		}
	}

	private PlayMakerFSM fsm;

	void Awake() {
		fsm = GetComponent<PlayMakerFSM>();
	}

	public void InitializeFB () {
		if (FB.IsInitialized) {
			DebugUtils.Log ("FacebookFSM.InitializeFB(): Already Initialized");
			fsm.SendEvent("IsInitialized");
		} else {
			// Initialize the Facebook SDK
			DebugUtils.Log ("FacebookFSM.InitializeFB(): Calling FB.Init()");
			// The FSM gets IsInitialized in both branches, so its flow is the same either way;
			// here it comes only once FB.Init calls back.
			FB.Init(() => {
				fsm.SendEvent("IsInitialized");
			});
		}
	}

	public void NotifyLoginEvent() {
		NotifyStatusEvent(MyEnums.OnlineStatusEvent.LoggedIn);
	}

	public void NotifyLogoutEvent() {
		NotifyStatusEvent(MyEnums.OnlineStatusEvent.LoggedOut);
	}

	public void NotifyProcessingEvent() {
		NotifyStatusEvent(MyEnums.OnlineStatusEvent.Authenticating);
	}

	public void NotifyError() {
		NotifyStatusEvent(MyEnums.OnlineStatusEvent.Faulted);
	}

	private void NotifyStatusEvent(MyEnums.OnlineStatusEvent ev) {
		// Searched for on every call rather than cached.
		OnlineServicesManager onlineMgr = FindObjectOfType<OnlineServicesManager>();
		onlineMgr.HandleFacebookEvent(ev);
	}

	public string GetProfileInfo(MyEnums.ProfileInfo field) {
		// The enum member's name must match the name of an FSM string variable.
		return fsm.FsmVariables.GetFsmString(field.ToString()).Value;
	}

	public Texture getProfilePic() {
		return fsm.FsmVariables.GetFsmTexture("profilePic").Value;
	}

	public void Login() {
		fsm.SendEvent("Log In");
	}
	
	public void Logout() {
		fsm.SendEvent("Log Out");
	}

	private void OnHideUnity(bool isGameShown) {
		Util.Log ("OnHideUnity");
	}
}
