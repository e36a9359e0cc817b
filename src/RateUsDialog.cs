using UnityEngine;
using System;

/// <summary>
/// Rate-us prompt. Android is the only store button shown.
/// </summary>
public class RateUsDialog : MonoBehaviour {
    
    public GameObject iosRateButton;
    public GameObject androidRateButton;
	
	public LevelSelectDirector director;
    
    void Start(){
        androidRateButton.SetActive(true);
        iosRateButton.SetActive(false);
    }		
	
    /// <summary>
    /// Show the prompt only after at least 4 games, and at most once per app load. It repeats on a
    /// growing gap of days while rateUsCount stays between 0 and 3.
    /// </summary>
    public bool ShouldShow(){
        //don't show this nag if the player hasn't played a full game
        if(PlayerGameData.instance.GameCount < 4 || PlayerGameData.instance.IsNagPromptShown) 
            return false;
        
        long followUsCount = LocalStorage.GetLong(MyEnums.LocalStorageKey.FollowUsCount); //-1: not following, 0: following but not completed, 1: completed			
        long rateUsCount = LocalStorage.GetLong(MyEnums.LocalStorageKey.RateUsCount); //-1: rated, 0-3: not rated, 4+: stop prompt for rating
        DebugUtils.Log("rateUsCount={0}, followUsCount={1}",rateUsCount,followUsCount);
        
        // Debug builds skip the day-gap timing.
        if(Debug.isDebugBuild && rateUsCount<=followUsCount) {return true;}
        if(rateUsCount > followUsCount && followUsCount>=0){return false;}
        if(rateUsCount < 0 || rateUsCount >= 4){return false;}
        
        long lastNagTime = LocalStorage.GetLong(MyEnums.LocalStorageKey.LastNagTime);	
        // LastNagTime is stored in ticks, so the difference becomes a TimeSpan directly. A value
        // of 0 means the user has never been nagged.
        TimeSpan daysSinceLastNag = new TimeSpan(DateTime.UtcNow.Ticks - lastNagTime);
        DebugUtils.Log("daysSinceLastNag={0}",daysSinceLastNag.TotalDays);
        
        //daily nags for: 1 day, 2 days, 4 days, 6 days
        //after lastNag, rateUsCount should be incremented
        if(rateUsCount == 0 && (lastNagTime == 0 || daysSinceLastNag.TotalDays >= 1)){return true;} //first nag 1 day after follow
        if(rateUsCount == 1 && (lastNagTime == 0 || daysSinceLastNag.TotalDays >= 2)){return true;} //second nag 
        if(rateUsCount == 2 && (lastNagTime == 0 || daysSinceLastNag.TotalDays >= 4)){return true;} //third nag 
        // Reached with rateUsCount of 3, since other values returned earlier. It uses a 6-day gap.
        if(lastNagTime == 0 || daysSinceLastNag.TotalDays >= 6){return true;} //fourth nag 
        
        return false;
    }
    
    public void Show(){
        long rawRateUsCount = LocalStorage.GetLong(MyEnums.LocalStorageKey.RateUsCount);
        LocalStorage.SaveLong(MyEnums.LocalStorageKey.LastNagTime, DateTime.UtcNow.Ticks); //last nag time
        // Raising the count moves the user to the next, longer gap. From 4 onward the prompt
        // stops.
        LocalStorage.SaveLong(MyEnums.LocalStorageKey.RateUsCount, rawRateUsCount + 1); //increment the count current show
        PlayerGameData.instance.IsNagPromptShown = true; //only show once per game load
		
        this.gameObject.SetActive(true);
    }
	
	public void RateAppStoreClick(){
	  // Never rate, go rate.
      LocalStorage.SaveLong(MyEnums.LocalStorageKey.RateUsCount, -1); 
      AnalyticsManager.instance.Clicked(MyEnums.Scene.Levels, MyEnums.TrackedButton.RateOnAppStore);
      OnlineServicesManager.OpenAppStore();	
	  director.ShowLevelSelectPanel();
	}
    
	public void RateGoogleStoreClick(){
	  // Never rate, go rate.
      LocalStorage.SaveLong(MyEnums.LocalStorageKey.RateUsCount, -1);
      AnalyticsManager.instance.Clicked(MyEnums.Scene.Levels, MyEnums.TrackedButton.RateOnGooglePlay);
      OnlineServicesManager.OpenGoogleStore();	
	  director.ShowLevelSelectPanel();
    }
}
