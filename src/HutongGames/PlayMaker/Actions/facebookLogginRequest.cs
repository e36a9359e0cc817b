/*
 * Initializes the SDK if needed, then asks the user to log in with the permissions listed in
 * askFor. OnEnter cleans askFor and starts the init. OnUpdate waits for isInit and then half a
 * second of frame time. After that it sends success at once for an existing login, or calls
 * FB.Login. didCallLogin limits this to once per entry, and LoginCallback maps the result to
 * failed, cancelled or success.
 */
using UnityEngine;
using Facebook.MiniJSON;
using Facebook;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
[Tooltip("Ask a user to authorize your app, or to grant additional authorization")]
[ActionCategory("Facebook Actions")]
public class facebookLogginRequest : FsmStateAction
{
	/// <summary>
	/// Not reset in OnEnter, so once init has completed later entries skip the wait for it.
	/// </summary>
	private bool isInit;
	[UIHint(UIHint.Description)]
	public string askFor;

	[ActionSection("EVENT")]
	[RequiredField]
	public FsmEvent LogginSuccess;
	[RequiredField]
	public FsmEvent LogginFailed;
	[RequiredField]
	public FsmEvent LogginCancelled;

	float myTimer;
	bool didCallLogin;
	
	
	public override void OnEnter()
	{
		// Removes the trailing comma of a list typed with one.
		if(askFor.EndsWith(",")){
			// "email,public_profile," becomes "email,public_profile"; only one trailing comma is
			// removed.
			askFor = askFor.Substring(0,askFor.Length-1);
		}
		// An empty list, including a lone ",", falls back to public_profile.
		if(askFor == string.Empty){
			askFor = "public_profile";
		}
		Debug.Log (askFor);
		myTimer = 0;
		didCallLogin = false;
		CallFBInit();
	}
	public override void OnUpdate()
	{
		if (isInit && !didCallLogin) {
			myTimer += Time.deltaTime;
			// Delay counted in seconds of frame time since init was seen.
			if (myTimer > 0.500f) 
			{
				didCallLogin = true;
				if (FB.IsLoggedIn) {
					Debug.Log("already logged");
					if (LogginSuccess != null) {
						Fsm.Event(LogginSuccess);
					}
				} else if (!FB.IsLoggedIn) {
					CallFBLogin();
				}
			}
		}
	}
	
	public void CallFBInit()
	{
		if (FB.IsInitialized)
		{
			isInit = true;
		}
		else
		{
			FB.Init(OnInitComplete, OnHideUnity);
		}
	}
	
	private void OnInitComplete()
	{
		Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		isInit = true;
	}
	
	private void OnHideUnity(bool isGameShown)
	{
		Debug.Log("Is game showing? " + isGameShown);
	}

	public void CallFBLogin()
	{
		FB.Login(askFor, LoginCallback);
	}
	private void LoginCallback(FBResult result)
	{
		// The error is checked first; no error and no login means the player cancelled.
		if(result.Error != null)
		{
			Debug.Log("Error Response:\n" + result.Error);
			if(LogginFailed !=  null){
			Fsm.Event(LogginFailed);
			}
		}
		else if(!FB.IsLoggedIn)
		{
			Debug.Log("Login cancelled by Player");
			if(LogginCancelled !=  null){
				Fsm.Event(LogginCancelled);
			}
		}
		else
		{
			Debug.Log("Login was successful!");
			if(LogginSuccess !=  null){
				Fsm.Event(LogginSuccess);
			}
		}
		
		//No event specified = end
		if(LogginSuccess == null && LogginFailed == null) {
			
			// Runs only when success and failed are both unset; LogginCancelled is not part of
			// this check.
			Finish();
		}
	}
}
}
