using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
[ActionCategory("Facebook Actions")]
[Tooltip ("Require User Loggin with permissions")]
public class facebookGetMultiFriendsToHashTable : FsmStateAction{

	[RequiredField]
	[CheckForComponent(typeof(PlayMakerHashTableProxy))]
	public FsmOwnerDefault theOwner;
	[UIHint(UIHint.Description)]
	public string des1 = "Require: Logged-In, public_action, user_friends. Auto parse Name - ID to HashTable in pair";

	[ActionSection("EVENTS")]

	[RequiredField]
	public FsmEvent failed;
	[RequiredField]
	public FsmEvent success;

	[ActionSection("SETTINGS")]
	public FsmInt numberOfFriends = 10;
	[UIHint(UIHint.Description)]
	public string des2 = "Get friends of all App Users in Friend List. Max 100 results";

	static List<object> friends= null;
	private PlayMakerHashTableProxy theHashTable;
	private bool retried;

	/// <summary>
	/// Sends one Graph request and waits for APICallback; no event fires until the response
	/// arrives, and when not logged in it only warns and never finishes.
	/// </summary>
	public override void OnEnter(){
		retried = false;
		if(FB.IsLoggedIn){
			theHashTable = Fsm.GetOwnerDefaultTarget (theOwner).GetComponent<PlayMakerHashTableProxy> ();
			RequestFriends();

		}
		else{
			Debug.LogWarning("This action only can be called after Loggin successfully");
		}
	}
	
	
	private void RequestFriends(){
		FB.API("/me?fields=id,first_name,friends.limit("+numberOfFriends.Value+").fields(first_name,id)", Facebook.HttpMethod.GET, APICallback);
	}

	private void APICallback(FBResult result) {
		Util.Log("APICallback");
		if (result.Error != null) {
			Util.LogError(result.Error);
			// On a first error the same request is sent once more; a second error sends failed.
			if(retried){
				Fsm.Event(failed);
				return;
			}
			retried = true;
			RequestFriends();
			return;
		}
		
		// The list is static, so every instance of this action shares and overwrites it.
		friends = Util.DeserializeJSONFriends(result.Text);
		for (int i = 0; i < friends.Count(); i++) 
		{
			Dictionary<string, object> entry = (Dictionary<string, object>)friends[i];
			Dictionary<string, string> friend = new Dictionary<string, string>();
			friend["id"] = (string)entry["id"];
			friend["first_name"] = (string)entry["first_name"];
			// Keys are first names, so of two friends sharing a first name the later one is kept,
			// and a later run replaces the entries of an earlier one.
			theHashTable.hashTable[friend["first_name"]] = friend["id"];
		}
		// result.Error was already checked above, so reaching here always sends success.
		if(result.Error != null){
			Fsm.Event(failed);
		}else{
			Fsm.Event(success);
		}

	}
}
}
