using UnityEngine;
using System.Collections;

/// <summary>
/// Title screen: start, about and social buttons, editor debug options, and the web-build host
/// check.
/// </summary>
public class StartSceneDirector : MonoBehaviour {
    public GameObject titleScreen;
    public GameObject connectingScreen;
    public GameObject aboutScreen;
    public GameObject titleButtonsContainer;
    public GameObject playBug;
    public GameObject aboutBug;
    
    public GameObject startButton;
    
    public GameObject piracyDialog;
    
    public bool deletePrefsOnStart;
    
    [Range(0,40)]
    public int skipToLevel;
    
    private bool isStartClicked = false;
    private bool autoLoginAttempted;
    
    void Awake(){
        // vSync is turned off so that targetFrameRate takes effect.
        Application.targetFrameRate = 45; //android iframe banner in webplayer works with this framerate, but if lower, will flicker. ads will also start playing quicker.
        QualitySettings.vSyncCount = 0; //refers to Sync to VBL (Vertical Blank) - relates to waiting for Monitor Refresh
        ShowPanel(titleScreen);
    }
    
    void Start(){
        if(Application.isEditor && deletePrefsOnStart){
          PlayerPrefs.DeleteAll(); 
        }
        
        //Add levels to local unlocked status for debugging game
        if(Application.isEditor && skipToLevel > 0){
            LevelDataList levelDataList = PlayerGameData.instance.GetLevelDataList();
            // Editor only: completes each level from the current unlocked one up to skipToLevel,
            // with a one-star score.
            for(int lvlNum=levelDataList.GetUnlockedLevel(); lvlNum<skipToLevel; lvlNum++){
                int score = LevelDefinitions.GetScoreForStars(1, lvlNum);
                levelDataList.SetLevelCompleted(lvlNum,(int)MyEnums.CompletionStatus.Complete, score);
            }
            levelDataList.SaveToDisk();
        }
        
        //initialize parse. parse initialization should have nothing to do with logging in/online
        OnlineServicesManager.instance.InitializeParse();
        
        // If the web build runs off the official host, title input is disabled and the piracy
        // dialog is shown.
        if(DetectPiracy()){
            SetUIActive(false);
            piracyDialog.SetActive(true);
        }
    }
    
    public void StartClicked(){
        // The flag stops repeat clicks from starting StartCo twice. OnlineStatusChangeListener
        // resets it on error.
        if(isStartClicked == false){
            isStartClicked = true;
            SetUIActive(false);
            StartCoroutine(StartCo());
        }
    }
    
    IEnumerator StartCo(){
        DebugUtils.Log("StartSceneDirector.StartCo");
        
        BugAnimations bug = playBug.GetComponentInChildren<BugAnimations>();
        bug.KillAnimation();
        PlaylistController.InstanceByName("PlaylistController").FadeToVolume(0.2f, 0.5f);
        ShowPanel(connectingScreen);
        yield return 0;
        
        //if players have not logged on yet, register an event listener
        //for facebook, the login sequence is blocking wait and then confirmation, either successful or not. And it may happen after several frames.
        //so always register a listener, and if already logged in during loading scene, that's fine, no real logout event should happen.
        if(OnlineServicesManager.IsLoaded()){
            AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.Start);
            yield return 0;                            
            Application.LoadLevel((int)MyEnums.Scene.Levels);
        }
        else{
            // The listener is registered before loading, so a login that finishes during the load
            // still reaches it.
            OnlineServicesManager.instance.RegisterEventListener(OnlineStatusChangeListener);
            yield return StartCoroutine(OnlineServicesManager.instance.LoadOnlineServicesCo());
            AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.Start);
        }
    }
    
    public void AboutButtonClicked(){
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.About);
        BugAnimations bug = aboutBug.GetComponentInChildren<BugAnimations>();
        bug.KillAnimation();
        StartCoroutine(LoadAboutCo());
    }
    
    IEnumerator LoadAboutCo(){
        yield return new WaitForSeconds(0.6f);
        
        ShowPanel(aboutScreen);
    }
    
    public void CloseAboutButtonClicked(){
        ShowPanel(titleScreen);
        BugAnimations bug = aboutBug.GetComponentInChildren<BugAnimations>();
        if(bug != null){ bug.Resurrect(); }
    }
    
    void OnlineStatusChangeListener(MyEnums.OnlineStatusEvent ev){
        DebugUtils.Log("StartSceneDirector.OnlineStatusChangeListener, ev="+ev + ", isStartClicked="+isStartClicked);
        // On web, a first logout triggers one automatic Facebook login. A second logout falls
        // through to the error branch.
        if(ev == MyEnums.OnlineStatusEvent.LoggedOut && Application.isWebPlayer && !autoLoginAttempted){
            autoLoginAttempted = true;
            OnlineServicesManager.instance.LoginFacebook();
        }
        else if(ev == MyEnums.OnlineStatusEvent.LoggedOut && !Application.isWebPlayer){
            Application.LoadLevel((int)MyEnums.Scene.Levels);              //auto-start. if offline play started it's fine and we want to go to first level
        }
        else if(ev == MyEnums.OnlineStatusEvent.LoggedIn){
            //if user logged in on this scene, then go to main game screen
            Application.LoadLevel((int)MyEnums.Scene.Levels);                //auto-start. if offline play started it's fine and we want to go to first level
        }
        else if(ev == MyEnums.OnlineStatusEvent.Faulted || ev == MyEnums.OnlineStatusEvent.LoggedOut){
            isStartClicked = false; 
            ShowPanel(titleScreen);
            SetUIActive(true);
            UILabel startButtonLabel = startButton.GetComponentInChildren<UILabel>();
            startButtonLabel.text = "Error";
            PlaylistController.InstanceByName("PlaylistController").FadeToVolume(1f, 0.5f);
            BugAnimations bug = playBug.GetComponentInChildren<BugAnimations>();
            if(bug != null){ bug.Resurrect(); }
        }
    }
    
    public void EnableLogoAnimations(){
        foreach(UIPlayAnimation uiPlayAnim in titleScreen.GetComponentsInChildren<UIPlayAnimation>()){
            uiPlayAnim.enabled = true;
        }
    }
    
    void ShowPanel(GameObject panel){
        titleScreen.SetActive(panel == titleScreen);
        aboutScreen.SetActive(panel == aboutScreen);
        connectingScreen.SetActive(panel == connectingScreen);
    }
    
    /// <summary>
    /// Enables or disables input by toggling every 2D collider under the title screen.
    /// </summary>
    public void SetUIActive(bool isActive){
        foreach(Collider2D collider in titleScreen.GetComponentsInChildren<Collider2D>()){
            collider.enabled = isActive;
        }
    }
    
    public bool DetectPiracy(){
        // Debug and non-web builds always pass the check.
        if(Debug.isDebugBuild) {return false;}
        if(!Application.isWebPlayer) {return false;}
        
        DebugUtils.Log("Checking Piracy, url="+Application.absoluteURL);
        DebugUtils.Log("Checking Piracy, srcValue="+Application.srcValue); //Debug
        string url = Application.absoluteURL.ToLower();
        if(url.StartsWith("http://gamestudio.example") || 
           url.StartsWith("http://www.gamestudio.example") ||
           url.StartsWith("https://www.gamestudio.example") ||
           url.StartsWith("https://gamestudio.example")){
            return false;
        }
        return true;
    }
    
    public void FollowTwitterClick(){
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.TwitterFollow);
        OnlineServicesManager.instance.OpenTwitter(); //always open twitter, same as facebook
    }
    
    public void FollowFacebookClick(){
        AnalyticsManager.instance.Clicked(MyEnums.Scene.Title, MyEnums.TrackedButton.FacebookFollow);
        OnlineServicesManager.instance.OpenFacebook(); //always open facebook since the FacebookLikePile can be turned on-off
    }
}
