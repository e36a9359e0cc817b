/*
 * Reads, creates, clears and merges a logged-in player's cloud records on Parse, and fetches
 * friend leaderboards through cloud functions. The current ParseUser holds pointers under
 * leaderboardEntry, levelData and trophyCollection. The three Get helpers return the pointed-to
 * object, or attach a new unsaved one and leave the save to a later batch such as the one at the
 * end of MergeCloudData. Methods returning IEnumerator wait on Parse tasks by yielding one frame
 * at a time, so they are meant to be driven as Unity coroutines, and they report results through
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using System.Diagnostics;

public class ParseHelper
{
    /// <summary>
    /// Needs a logged-in user, since CurrentUser is used with no null check. A key that exists but
    /// holds null, as ClearLocalAndRemoteData leaves it, falls through to the create branch just
    /// like a missing key.
    /// </summary>
    public static ParseObject GetLeaderboardEntry(){
        ParseUser user = ParseUser.CurrentUser;
        ParseObject leaderboardEntry = null;
        if(user.ContainsKey("leaderboardEntry")){
            // The pointer may come back without its fields loaded; MergeCloudData fetches it
            // before merging.
            leaderboardEntry = user.Get<ParseObject>("leaderboardEntry");
        }
        if(leaderboardEntry == null){
            DebugUtils.Log("ParseHelper.GetPlayerDataObject(): ParseUser's LeaderboardEntry is null, creating new...");
            leaderboardEntry = new ParseObject("LeaderboardEntry");
            leaderboardEntry["userid"] = user.ObjectId;
            leaderboardEntry["FB_userid"] = FB.UserId;
            leaderboardEntry["FB_name"] = OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username);
            // An ACL built from the user limits read and write access to that user.
            leaderboardEntry.ACL = new ParseACL(user);
            user["leaderboardEntry"] = leaderboardEntry;
            //not saving the user, changes will be saved later in a broadcast save
        }
        else{
            // An existing entry is patched in place: a missing FB_userid is filled in once, while
            // FB_name is overwritten on every call so a changed profile name reaches the next
            // save.
            if(!leaderboardEntry.ContainsKey("FB_userid")){
                leaderboardEntry["FB_userid"] = FB.UserId;
            }
            leaderboardEntry["FB_name"] = OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username);    
        }
        
        return leaderboardEntry;
    }
    
    /// <summary>
    /// Same get-or-create flow as GetLeaderboardEntry, for the LevelData record under the levelData
    /// key.
    /// </summary>
    public static ParseObject GetLevelData(){
        ParseUser user = ParseUser.CurrentUser;
        ParseObject levelData = null;
        if(user.ContainsKey("levelData")){
            levelData = user.Get<ParseObject>("levelData");
        }
        if(levelData == null){
            DebugUtils.Log("ParseHelper.GetPlayerDataObject(): ParseUser's LevelData is null, creating new...");
            levelData = new ParseObject("LevelData");
            levelData["userid"] = user.ObjectId;
            levelData["FB_userid"] = FB.UserId;
            levelData["FB_name"] = OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username);
            levelData.ACL = new ParseACL(user);
            user["levelData"]=levelData;
            //not saving the user, changes will be saved later in a broadcast save
        }
        else{
            if(!levelData.ContainsKey("FB_userid")){
                levelData["FB_userid"] = FB.UserId;
            }
            levelData["FB_name"] = OnlineServicesManager.instance.GetProfileInfo(MyEnums.ProfileInfo.username);
        }
        return levelData;
    }
    
    /// <summary>
    /// Unlike the other two helpers, a new TrophyCollection gets only userid and the ACL, and an
    /// existing one is returned unchanged, with no Facebook fields written.
    /// </summary>
    public static ParseObject GetTrophyCollection(){
        ParseUser user = ParseUser.CurrentUser;
        ParseObject trophyCollection = null;
        if(user.ContainsKey("trophyCollection")){
            trophyCollection = user.Get<ParseObject>("trophyCollection");
        }
        if(trophyCollection == null){
            DebugUtils.Log("ParseHelper.GetPlayerDataObject(): ParseUser's TrophyCollection is null, creating new...");
            trophyCollection = new ParseObject("TrophyCollection");
            trophyCollection["userid"] = user.ObjectId;
            trophyCollection.ACL = new ParseACL(user);
            user["trophyCollection"]=trophyCollection;
        }
        return trophyCollection;
    }
    
    
    /// <summary>
    /// Deletes the three child records one after another, then zeroes the user's counters, nulls
    /// its pointers, saves the user and finally wipes PlayerPrefs. Each step waits for its task to
    /// complete but does not inspect whether it faulted, so later steps run either way.
    /// </summary>
    public static IEnumerator ClearLocalAndRemoteData () {
        ParseUser user = ParseUser.CurrentUser;
        
        if(user != null){DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Starting");}
        else{DebugUtils.Log("ParseHelper: Cannot run ClearLocalAndRemoteData until logged in.");yield break;}
        
        ParseObject leaderboardEntry = null;
        ParseObject levelData = null;
        ParseObject trophyCollection = null;
        if(user.ContainsKey("leaderboardEntry")){
            leaderboardEntry = user.Get<ParseObject>("leaderboardEntry");
            DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Deleting remote leaderboard entry");
            Task deleteTask = leaderboardEntry.DeleteAsync();
            // Polls once per frame until the delete finishes, so the game loop keeps running
            // meanwhile.
            while(!deleteTask.IsCompleted){yield return null;}
        }
        if(user.ContainsKey("levelData")){
            levelData = user.Get<ParseObject>("levelData");
            DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Deleting remote level data");
            Task deleteTask = levelData.DeleteAsync();
            while(!deleteTask.IsCompleted){yield return null;}
        }
        if(user.ContainsKey("trophyCollection")){
            trophyCollection = user.Get<ParseObject>("trophyCollection");
            DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Deleting remote trophy collection");
            Task deleteTask = trophyCollection.DeleteAsync();
            while(!deleteTask.IsCompleted){yield return null;}
        }
        
        //Clear out remote ParseUser object
        user["playCount"] = 0;
        // Nulling the pointers rather than removing the keys makes the Get helpers later read null
        // and build fresh records.
        user["comboMaxCount"] = 0;
        user["leaderboardEntry"] = null;
        user["levelData"] = null;
        user["trophyCollection"] = null;
        DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Clearing remote game data");
        Task userSaveTask = user.SaveAsync();
        while(!userSaveTask.IsCompleted){yield return null;}
        
        //clear local objects
        DebugUtils.Log("ParseHelper.ClearLocalAndRemoteData(): Clearing local data");
        // Runs only after the user save has completed, successfully or not, so the local wipe
        // follows the remote reset.
        PlayerPrefs.DeleteAll(); 
    }
    
    /// <summary>
    /// Queries the levelLeaderboard cloud function for the given friends and builds entries only
    /// for records with a positive score on that level. Names from the passed friend list take
    /// precedence over the FB_name stored in each record.
    /// </summary>
    public static IEnumerator GetLevelLeaderboard(int levelNum, List<FacebookFriend> friendlist, OnlineServicesManager.RemoteDataHandler<LeaderboardDataList> callback) {
        // A null or empty list answers at once with an empty result and no cloud call. The
        // callback's second argument is false here and on success and true only when the call
        // faults; a cancelled call only logs.
        if(friendlist == null || friendlist.Count == 0){ //exit if empty
           callback.Invoke(new LeaderboardDataList(),false);
           yield break; 
        }
        
        // FacebookId values must be unique, because Dictionary.Add throws on a duplicate key; the
        // dictionary maps each result back to its friend.
        Dictionary<string, FacebookFriend> friendDict = new Dictionary<string, FacebookFriend>();
        string[] friendArray = new string[friendlist.Count];
        int index = 0;
        foreach(FacebookFriend friend in friendlist){
            friendArray[index++] = friend.FacebookId;
            friendDict.Add(friend.FacebookId, friend);
        }
        
        Dictionary<string, object> parseParams = new Dictionary<string, object>{
            {"friendList", friendArray},
            {"levelNum", levelNum}
        };
        
        DebugUtils.Log("ParseHelper.GetLevelLeaderboard: Cloud Code STARTED");
        var cloudCall = ParseCloud.CallFunctionAsync<IDictionary<string, object>>("levelLeaderboard", parseParams);
        // Waits frame by frame for the cloud result without blocking the game loop.
        while (!cloudCall.IsCompleted) { yield return null; }
        
        if(cloudCall.IsFaulted){
            DebugUtils.Log("ParseHelper.GetLevelLeaderboard: Cloud Code FAULTED");
            callback.Invoke(null, true);    
        }
        else if(cloudCall.IsCanceled){
            DebugUtils.Log("ParseHelper.GetLevelLeaderboard: Cloud Code CANCELLED");    
        }
        else if(cloudCall.IsCompleted)
        {
            DebugUtils.Log("ParseHelper.GetLevelLeaderboard: Cloud Code COMPLETED");
            IDictionary<string, object> remoteData = cloudCall.Result;
            // The result must map leaderboard to a list of ParseObjects; any other shape throws on
            // the casts.
            List<object> resultList = (List<object>)remoteData["leaderboard"];
                        
            LeaderboardDataList levelLeaderboard = new LeaderboardDataList();
            // For levelNum 3 this reads the field Level3_score.
            string levelScoreFieldName = "Level" + levelNum + "_score";
            foreach(object result in resultList){
                ParseObject parseObject = (ParseObject)result;
                string gamerid = parseObject.Get<string>("userid");
                string facebookid = parseObject.Get<string>("FB_userid");
                string onlineName = parseObject.Get<string>("FB_name");
                int score = 0;
                if(parseObject.ContainsKey(levelScoreFieldName)){
                    score = parseObject.Get<int>(levelScoreFieldName);
                }
                // Records without the score field keep 0 and, like any score of zero or below, are
                // left out; a friend with no Level3_score never appears on level 3's board.
                if(score > 0){
                    // The indexer throws if a returned FB_userid was not among the requested
                    // friends, so every result must belong to an id sent in friendList.
                    FacebookFriend friend = friendDict[facebookid];
                    if(friend != null && friend.Name != null && friend.Name.Length > 0){
                        onlineName = friend.Name;  
                    }
                    // The entry keeps the ParseObject itself along with the display name and user
                    // id.
                    LeaderboardEntry entry = new LeaderboardEntry(onlineName, gamerid,parseObject);
                    entry.Score = score;
                    levelLeaderboard.Add(entry);
                }
            }
            callback.Invoke(levelLeaderboard, false);
        }
    }
    
    /// <summary>
    /// Same cloud round trip as GetLevelLeaderboard but against friendsLeaderboard, with no level
    /// number and no score filter: every returned record becomes an entry, and an empty list still
    /// goes to the cloud.
    /// </summary>
    public static IEnumerator GetFriendLeaderboardData(List<FacebookFriend> friendlist, OnlineServicesManager.RemoteDataHandler<LeaderboardDataList> callback) {
        Dictionary<string, FacebookFriend> friendDict = new Dictionary<string, FacebookFriend>();
        string[] friendArray = new string[friendlist.Count];
        int index = 0;
        foreach(FacebookFriend friend in friendlist){
            friendArray[index++] = friend.FacebookId;
            friendDict.Add(friend.FacebookId, friend);
        }
        
        Dictionary<string, object> parseParams = new Dictionary<string, object>{
            {"friendList", friendArray}
        };
        
        DebugUtils.Log("ParseHelper.GetFriendGameData: Cloud Code STARTED");
        var cloudCall = ParseCloud.CallFunctionAsync<IDictionary<string, object>>("friendsLeaderboard", parseParams);
        while (!cloudCall.IsCompleted) { yield return null; }
        
        if(cloudCall.IsFaulted){
            DebugUtils.Log("ParseHelper.GetFriendGameData: Cloud Code FAULTED");
            callback.Invoke(null, true);    
        }
        else if(cloudCall.IsCanceled){
            DebugUtils.Log("ParseHelper.GetFriendGameData: Cloud Code CANCELLED");    
        }
        else if(cloudCall.IsCompleted)
        {
            DebugUtils.Log("ParseHelper.GetFriendGameData: Cloud Code COMPLETED");
            IDictionary<string, object> remoteData = cloudCall.Result;
            List<object> resultList = (List<object>)remoteData["leaderboard"];
            
            LeaderboardDataList leaderboardDataList = new LeaderboardDataList();
            foreach(object result in resultList){
                ParseObject parseObject = (ParseObject)result;
                //use facebook id since we don't always know leaderboardEntry userid right away, but we always know friends facebook id
                string facebookid = parseObject.Get<string>("FB_userid");
                string onlineName = parseObject.Get<string>("FB_name");
                string gamerid = parseObject.Get<string>("userid");
                // Same precondition as in GetLevelLeaderboard: every returned FB_userid must be a
                // key of friendDict.
                FacebookFriend friend = friendDict[facebookid];
                if(friend != null && friend.Name != null && friend.Name.Length > 0){
                    onlineName = friend.Name;  
                }
                
                LeaderboardEntry entry = new LeaderboardEntry(onlineName, gamerid, parseObject);
                leaderboardDataList.Add(entry);
            }
            callback.Invoke(leaderboardDataList, false);
        }
    }
    
    
    /// <summary>
    /// Returns true when the task faulted or was cancelled, after logging logMessage with the
    /// status word; callers pass a message containing {0} for it. A task that finished normally
    /// returns false without logging.
    /// </summary>
    public static bool LogTaskError(Task task, string logMessage){
        if(task.IsFaulted){
            DebugUtils.Log(logMessage, "FAULTED"); 
            return true; 
        }
        if(task.IsCanceled){
            DebugUtils.Log(logMessage, "CANCELLED"); 
            return true; 
        }
        return false;
    }
    
    
    /// <summary>
    /// Pulls the user's latest cloud state, merges it with the data on disk, and writes the merged
    /// result to disk and then to Parse in one batch. errorCallback runs when no user is logged in,
    /// when refreshing the user faults, or when any record fetch fails; a failed final save ends
    /// the coroutine without calling it.
    /// </summary>
    public static IEnumerator MergeCloudData (Action errorCallback) {
        ParseUser user = ParseUser.CurrentUser;
        
        //refresh ParseUser, to make sure we have latest data, which could have been changed in other devices while this device was not connected
        if(user != null){DebugUtils.Log("MergeCloudData: Refreshing User #"+user.ObjectId);}
        else{DebugUtils.Log("MergeCloudData: Error, not logged in."); errorCallback(); yield break;}
        
        Task userRefreshTask = user.FetchAsync();
        while (!userRefreshTask.IsCompleted){yield return null;}
        if(userRefreshTask.IsFaulted){errorCallback(); yield break;} //usually indicates Session error
        
        //get local data
        Stopwatch startTime = Stopwatch.StartNew();
        // In-memory data is cleared before the disk reads, and each read is followed by a
        // one-frame yield to spread the work over frames.
        PlayerGameData.instance.ClearAll(false);
        LevelDataList    localLevelData   = LevelDataList.GetFromDisk();    yield return 0;
        TrophyCollection localTrophyCollection = TrophyCollection.GetFromDisk();   yield return 0;
        LeaderboardEntry localLeaderboardEntry = LeaderboardEntry.GetFromDisk();   yield return 0;
        DebugUtils.Log("MergeCloudData: Disk Read Time="+startTime.ElapsedMilliseconds);
        startTime.Reset();
        startTime.Start(); 
        
        //get remote data
        ParseObject remoteTrophyCollection = ParseHelper.GetTrophyCollection();
        // These helpers attach new unsaved objects to the user when a pointer is missing; such
        // objects have a null ObjectId and are skipped by the fetches below.
        ParseObject remoteLeaderboardEntry = ParseHelper.GetLeaderboardEntry();
        ParseObject remoteLevelData = ParseHelper.GetLevelData();
        
        // Only records that already exist on the server are fetched; a fetch that faults or is
        // cancelled aborts the merge through errorCallback before anything is written.
        if(remoteTrophyCollection.ObjectId != null){
            DebugUtils.Log("MergeCloudData: Fetching Trophy Collection from Parse.com");
            Task<ParseObject> fetchTask = remoteTrophyCollection.FetchAsync();
            while (!fetchTask.IsCompleted){yield return null;}
            if(LogTaskError(fetchTask, "MergeCloudData: Fetching Trophy Collection entry is {0}")){errorCallback(); yield break;}
        }
        
        if(remoteLeaderboardEntry.ObjectId != null){
            DebugUtils.Log("MergeCloudData: Fetching leaderboard entry from Parse.com");
            Task<ParseObject> fetchTask = remoteLeaderboardEntry.FetchAsync();
            while (!fetchTask.IsCompleted){yield return null;}
            if(LogTaskError(fetchTask, "MergeCloudData: Fetching leaderboard entry is {0}")){errorCallback(); yield break;}
        }
        
        if(remoteLevelData.ObjectId != null){
            DebugUtils.Log("MergeCloudData: Fetching level data from Parse.com");
            Task<ParseObject> fetchTask = remoteLevelData.FetchAsync();
            while (!fetchTask.IsCompleted){yield return null;}
            if(LogTaskError(fetchTask, "MergeCloudData: Fetching level data is {0}")){errorCallback(); yield break;}
        }
        
        DebugUtils.Log("MergeCloudData: Fetch Time="+startTime.ElapsedMilliseconds);
        startTime.Reset();
        startTime.Start(); 
        
        //update playcount, combo max count
        //get delta playcount local and from our records
        int newLocalPlayCounts = LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload);
        // Both values are pending amounts not yet on the server; they are added to the cloud
        // totals below.
        int newComboMaxCounts = LocalStorage.GetInt(MyEnums.LocalStorageKey.NewComboMeterMaxCount);
        
        //if local update was not completed, need to send that info ASAP, then continue normal server merging
        int prevCloudPlayCount = 0;
        // A missing key counts as 0.
        if(user.ContainsKey("playCount")){
            prevCloudPlayCount = user.Get<int>("playCount");
        }
        int prevCloudComboCount = 0;
        if(user.ContainsKey("comboMaxCount")){
            prevCloudComboCount = user.Get<int>("comboMaxCount");
        }
        // For example, a cloud playCount of 10 and 3 pending local plays give 13, set on the user
        // here and saved with the batch below.
        user["playCount"] = prevCloudPlayCount + newLocalPlayCounts;
        user["comboMaxCount"] = prevCloudComboCount + newComboMaxCounts;
        
        //determine merge for trophies
        localTrophyCollection.MergeWithCloud(remoteTrophyCollection); yield return 0;
        
        //determine merge for leaderboard
        localLeaderboardEntry.MergeWithCloud(remoteLeaderboardEntry); yield return 0;
        
        //determine merged level data
        localLevelData.MergeWithCloud(remoteLevelData);               yield return 0;
        
        DebugUtils.Log("MergeCloudData: Merge Time="+startTime.ElapsedMilliseconds);
        startTime.Reset();
        startTime.Start();
        
        //save locally one file at a time
        DebugUtils.Log("MergeCloudData: Saving all merged data locally.");
        // Disk writes come before the remote save, so the merged state is kept on the device even
        // if the upload then fails.
        localTrophyCollection.SaveToDisk(false);
        localLeaderboardEntry.SaveToDisk(false);
        localLevelData.SaveToDisk(false);
        DebugUtils.Log("MergeCloudData: Local Save Time="+startTime.ElapsedMilliseconds);
        startTime.Reset();
        startTime.Start(); 
        
        //save remotely - can't be interrupted. also save user's play & combo counts
        DebugUtils.Log("MergeCloudData: Saving all merged data to Parse.com");
        // The ParseObject instances handed to MergeWithCloud are the ones saved here together with
        // the user, which also stores the user's pointers to any records the Get helpers created
        // in this run.
        Task saveTask = ParseObject.SaveAllAsync(new ParseObject[] { user, remoteTrophyCollection, remoteLeaderboardEntry, remoteLevelData }); //user exists and is not null at this point
        while (!saveTask.IsCompleted){yield return null;}
        // A failed save keeps the pending counts, so the next merge sends them again.
        if(LogTaskError(saveTask, "MergeCloudData: Saving all merged data is {0}")){yield break;}
                
        //Clear up playcount sent to server
        LocalStorage.SaveInt(MyEnums.LocalStorageKey.PlayCountsToUpload, 0); 
        LocalStorage.SaveInt(MyEnums.LocalStorageKey.NewComboMeterMaxCount, 0); 
        
        DebugUtils.Log("MergeCloudData: Remote Save Time="+startTime.ElapsedMilliseconds);
        startTime.Reset();
        DebugUtils.Log("MergeCloudData: FINISHED");
    }
}
