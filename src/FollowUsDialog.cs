/*
 * Decides whether to show a follow-us nag on level select and records each showing in local
 * storage. ShouldShow reads FollowUsCount, RateUsCount and LastNagTime; Show increments the count
 * and stamps the time. Clicking either follow button sets the count to -1, after which ShouldShow
 * returns false outside debug builds. Once both buttons have been clicked, the director returns to
 * the level select panel.
 */
using UnityEngine;
using MyEnums;

public class FollowUsDialog : MonoBehaviour {
	public LevelSelectDirector director;

	public bool ShouldShow() {
		if (PlayerGameData.instance.GameCount < 4 || PlayerGameData.instance.IsNagPromptShown) {
			return false;
		}

		long followUsCount = LocalStorage.GetLong(LocalStorageKey.FollowUsCount);
		long rateUsCount = LocalStorage.GetLong(LocalStorageKey.RateUsCount);

		DebugUtils.Log("followUsCount={0}, rateUsCount={1}", followUsCount, rateUsCount);
		
		// In debug builds the dialog shows whenever its count does not exceed the rate-us count,
		// skipping the count cap and the time gaps.
		if (Debug.isDebugBuild && followUsCount <= rateUsCount) {
			return true;
		}

		// Makes this prompt alternate with the rate-us prompt: it waits while it has been shown
		// more times than that one. A negative rate count turns this check off.
		if (followUsCount > rateUsCount && rateUsCount >= 0) {
			return false;
		}

		if (followUsCount < 0 || followUsCount >= 4) {
			return false;	
		}

		long lastNagTime = LocalStorage.GetLong(LocalStorageKey.LastNagTime);
		// Example: with count 1 and a last nag 36 hours ago, TotalDays is 1.5. That is under the
		// 2-day gap and under the 6-day fallback, so the result is false. With count 0 the same
		// gap would return true.
		System.TimeSpan sinceLastNag = new System.TimeSpan(System.DateTime.UtcNow.Ticks - lastNagTime);

		DebugUtils.Log("daysSinceLastNag={0}", sinceLastNag.TotalDays);

		// Gaps grow with each showing: 1, 2 and 4 days for counts 0 to 2, then 6 days for count 3.
		// A count of 4 or more was already rejected above. A LastNagTime of 0 always passes.
		if (followUsCount == 0) {
			if (lastNagTime == 0 || sinceLastNag.TotalDays >= 1) {
				return true;
			}
		}
		if (followUsCount == 1) {
			if (lastNagTime == 0 || sinceLastNag.TotalDays >= 2) {
				return true;
			}
		}
		if (followUsCount == 2) {
			if (lastNagTime == 0 || sinceLastNag.TotalDays >= 4) {
				return true;
			}
		}
		if (lastNagTime == 0 || sinceLastNag.TotalDays >= 6) {
			return true;
		} 

		return false;
	}

	public void Show() {
		long followUsCount = LocalStorage.GetLong(LocalStorageKey.FollowUsCount);
		// Stored as UtcNow ticks, to match the subtraction in ShouldShow.
		LocalStorage.SaveLong(LocalStorageKey.LastNagTime, System.DateTime.UtcNow.Ticks);
		LocalStorage.SaveLong(LocalStorageKey.FollowUsCount, followUsCount + 1);
		PlayerGameData.instance.IsNagPromptShown = true;

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Per instance and not persisted, so the both-clicked check only counts clicks made while this
	/// object lives.
	/// </summary>
	private bool facebookIsClicked = false;
	private bool twitterIsClicked = false;

	public void FollowTwitterClick() {
		// Storing -1 stops further showings outside debug builds.
		LocalStorage.SaveLong(LocalStorageKey.FollowUsCount, -1);
		AnalyticsManager.instance.Clicked(Scene.Levels, TrackedButton.TwitterFollow);
		OnlineServicesManager.instance.OpenTwitter();
		twitterIsClicked = true;
		if (facebookIsClicked && twitterIsClicked) {
			director.ShowLevelSelectPanel();
		}
	}

	public void FollowFacebookClick() {
		LocalStorage.SaveLong(LocalStorageKey.FollowUsCount, -1);
		AnalyticsManager.instance.Clicked(Scene.Levels, TrackedButton.FacebookFollow);
		OnlineServicesManager.instance.OpenFacebook();
		facebookIsClicked = true;
		if (facebookIsClicked && twitterIsClicked) {
			director.ShowLevelSelectPanel();
		}
	}
}
