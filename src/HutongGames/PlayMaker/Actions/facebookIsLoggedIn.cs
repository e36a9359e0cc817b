/*
 * Stores the login state in a bool variable and branches to isLogged or isNotLogged. The action
 * finishes itself only when neither event is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookIsLoggedIn : FsmStateAction{
	
	[ActionSection("INFORMATION")]
	[UIHint(UIHint.Description)]
	public string infoPreview;
	[UIHint(UIHint.Variable)]
	public FsmBool storeBool;

	[UIHint(UIHint.Description)]
	public string des1 = "Check user is logged in or not";

	[ActionSection("EVENTS")]
	public FsmEvent isLogged;
	public FsmEvent isNotLogged;

	
	public override void OnEnter(){
		// Stored before the event, so the next state reads the new value.
		storeBool.Value = FB.IsLoggedIn;
		if(FB.IsLoggedIn){
			
			if(isLogged !=  null){
				Fsm.Event(isLogged);
			}

			// Set after the event is sent.
			infoPreview = "YES";
			
		}else{

			if(isNotLogged !=  null){
				Fsm.Event(isNotLogged);
				// The preview text changes only when an isNotLogged event exists.
				infoPreview = "User is NOT logged yet";
			}
		}



		//No event specified = end
		if(isLogged == null && isNotLogged == null) {
			
			Finish();
		}
	}	
}
}
