/*
 * Holds one Facebook friend's id and display name, both settable after construction.
 */
using UnityEngine;

public class FacebookFriend {
	
	public FacebookFriend (string facebookid, string name) {
		FacebookId = facebookid;
		Name = name;
	}
	
	public string FacebookId {
		get;
		set;
	}
	
	public string Name {
		get;
		set;
	}
}
