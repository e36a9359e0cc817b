/*
 * Reads the logged-in player's own score from "me/scores" into storeScore. The callback sends
 * failed on an error or an empty list. Otherwise it takes the score of the first entry and sends
 * success. Without a login only a warning is logged.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;
using HutongGames.PlayMaker;
using Facebook;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookGetScore : FsmStateAction{
	
	[ActionSection("INFORMATION")]
	public FsmInt storeScore;

	[ActionSection("EVENTS")]

	[RequiredField]
	public FsmEvent success;
	[RequiredField]
	public FsmEvent failed;

	[UIHint(UIHint.Description)]
	public string des1 = "Require: Logged-In, public_action, logged user only";

	public override void OnEnter(){
		if(FB.IsLoggedIn){
			FB.API("me/scores", Facebook.HttpMethod.GET, CallbackMyScore);
		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}

	public void CallbackMyScore(FBResult result){

		if(result.Error != null) {
			Fsm.Event(failed);
			return;
		}

		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		List <object> _myScoreList = (List<object>)dict["data"];
		// A player who has set no score yet gets an empty data list.
		if(_myScoreList.Count == 0) {
			Fsm.Event(failed);
			return;
		}
		Dictionary<string, object> entry = (Dictionary<string, object>) _myScoreList[0];
		// The value is converted through its text, so a JSON number 250 becomes "250" and then
		// 250.
		storeScore.Value = int.Parse(entry["score"].ToString());

		Fsm.Event(success);
	}

}
}
