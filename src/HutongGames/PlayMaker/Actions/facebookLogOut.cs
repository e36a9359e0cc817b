/*
 * Logs the user out through FB.Logout and finishes at once, sending no event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Facebook.MiniJSON;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
public class facebookLogOut : FsmStateAction{
	
	[UIHint(UIHint.Description)]
	public string des1 = "Log user out";

	public override void OnEnter(){
		FB.Logout();
		Finish();
	}
}
}
