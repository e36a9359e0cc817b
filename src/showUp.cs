/// <summary>
/// Holds the enum that facebookInviteFriend reads to choose which group of friends its invite
/// dialog lists.
/// </summary>
public class showUp {

	public enum theOptions {
		All,
		AppUsers,
		AppNonUser
	}
}
