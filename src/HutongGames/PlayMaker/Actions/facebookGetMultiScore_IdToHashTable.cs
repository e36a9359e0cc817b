/*
 * Requests the app's scores from the Graph API and stores each one in the owner's
 * PlayMakerHashTableProxy, with the user id as key and the score text as value. OnEnter finds the
 * proxy and sends the request. ScoresCallback parses the answer, turns each score into an int and
 * then a string, writes it to the table, and sends success only if the answer listed at least one
 * score. A request error sends failed with no retry. Without a login only a warning is logged and
 * no event is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookGetMultiScore_IdToHashTable : FsmStateAction{

	[CheckForComponent(typeof(PlayMakerHashTableProxy))]
	[RequiredField]
	public FsmOwnerDefault theOwner;

	[RequiredField]
	[ActionSection("EVENTS")]
	public FsmEvent failed;
	[RequiredField]
	public FsmEvent success;

	[UIHint(UIHint.Description)]
	public string des1 = "Require: Logged-In, public_action. Auto parse Score-ID to HashTable in pair";

	[ActionSection("SETTINGS")]
	public FsmInt numberOfScores= 10;
	[UIHint(UIHint.Description)]
	public string des2 = "Get scores of all App Users. Max 100 results";

	private PlayMakerHashTableProxy theHashTable;
	/// <summary>
	/// Static, so every instance shares it, and each callback overwrites it.
	/// </summary>
	static Dictionary<string, string> profile ;

	public override void OnEnter(){
		if(FB.IsLoggedIn){
			theHashTable = Fsm.GetOwnerDefaultTarget (theOwner) .GetComponent<PlayMakerHashTableProxy>();
			// The limit goes into the query text, so with numberOfScores 10 the path ends in
			// "user.limit(10))".
			FB.API("/app/scores?fields=score,user.limit(" + numberOfScores.Value + ")", Facebook.HttpMethod.GET, ScoresCallback);

		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}

	void ScoresCallback(FBResult result) 
	{
		Util.Log("ScoresCallback");
		if (result.Error != null) 
		{
			Util.LogError(result.Error);
			Fsm.Event(failed);
			return;
		}
		
		List<object> scoresList = Util.DeserializeScores(result.Text);
		profile =  Util.DeserializeJSONProfile(result.Text);
		
		foreach(object score in scoresList) 
		{
			Dictionary<string, object> entry = (Dictionary<string, object>) score;
			Dictionary<string, object> user = (Dictionary<string, object>) entry["user"];
			
			string userId = (string) user["id"];
			
			// A JSON number such as 42 and the text "42" both become 42, and the entry's score is
			// replaced by the string "42".
			int scoreValue = getScoreFromEntry(entry);
			entry["score"] = scoreValue.ToString() ;
			// A user id already in the table, from this answer or an earlier run, gets the new score.
			theHashTable.hashTable[userId] = entry["score"];

		}
		// Success depends on this response, so entries left from a previous run make no empty
		// response succeed.
		if(scoresList.Count > 0){
			Fsm.Event(success);
		}else if(result.ToString() != null){
			Fsm.Event(failed);
			
		}else{

			Fsm.Event(failed);
			Debug.Log(result.ToString());
		}
	}
	/// <summary>
	/// Convert.ToInt32 throws for a value that is not numeric or does not fit in an int.
	/// </summary>
	private int getScoreFromEntry(object obj)
	{
		Dictionary<string, object> entry = (Dictionary<string, object>) obj;
		return Convert.ToInt32(entry["score"]);
	}

}
}
