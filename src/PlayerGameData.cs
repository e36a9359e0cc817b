/*
 * Keeps the player's progress data for the current session in one lazily created shared instance,
 * loading level, trophy and leaderboard records from disk on first use and caching them until
 * ClearAll drops them. StartNewGame builds the level record for a game, SetLevelCompleted records
 * its result, and SaveFinishedGame merges the game's stats into the leaderboard entry and writes
 * all of it to disk. StartNewGame must run before the completion and save methods, which read
 * currentLevelData without a null check.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerGameData
{
    /// <summary>
    /// Created on the first read of instance. Nothing here ever resets it.
    /// </summary>
    private static PlayerGameData _instance;

    private LevelDataObscured currentLevelData;
    private LevelDataList levelDataList;
    private LeaderboardDataList leaderboardDataList;
    private TrophyCollection trophyCollection;
    private LeaderboardEntry myLeaderboardEntry;

    public PlayerGameData(){
        
    }

    public static PlayerGameData instance {
        get {
            if(_instance == null) {
                _instance = new PlayerGameData();
            }
            return _instance;
        }
    }

    public int GameCount { get; set; }
    public Boolean IsNagPromptShown { get; set; }

    /// <summary>
    /// Nulling the cached fields makes each getter reload from disk on its next call. The game in
    /// play survives unless clearActiveGameData is true.
    /// </summary>
    public void ClearAll(Boolean clearActiveGameData) {
        if(clearActiveGameData) {
            currentLevelData = null;
        }
        levelDataList = null;
        leaderboardDataList = null;
        trophyCollection = null;
        myLeaderboardEntry = null;
    }

    public LevelDataObscured StartNewGame(int level) {
        // The trophy collection is always reloaded from disk here, even when cached, so each game
        // starts from the saved state.
        trophyCollection = TrophyCollection.GetFromDisk();
        currentLevelData = new LevelDataObscured(level);

        //every game except the tutorial counts
        if (level > 0) {
            GameCount++;
        }

        // Seeds the new record with the stored stars and score for this level, so a result can be
        // compared to the old best. A level never played leaves the defaults.
        LevelData prevLevelData = GetLevelDataList().GetLevelData(level, false);
        if(prevLevelData != null) {
            currentLevelData.prevStarCount = prevLevelData.stars;
            currentLevelData.prevHighScore = prevLevelData.score;
        }

        trophyCollection.ClearNew();
        return currentLevelData;
    }

    public Boolean IsGameInProgress() {
        LevelDataObscured levelDataObscured = GetCurrentLevelData();
        // Level 0 is the tutorial, so it never counts as a game in progress.
        if(levelDataObscured != null && (int)levelDataObscured.level > 0) {
            return true;
        }

        return false;
    }
    
    public void SetLevelCompleted(int stars) {
        // Uses the score already gathered in currentLevelData, so call this after scoring ends.
        GetLevelDataList().SetLevelCompleted((int)currentLevelData.level, stars, (int)currentLevelData.score);
        currentLevelData.newStarCount = stars;
        currentLevelData.completed = true;
    }

    public void SaveFinishedGame() {
        myLeaderboardEntry = LeaderboardEntry.GetFromDisk();
        // SetMax keeps the larger of the stored and new value, so a worse game never lowers a
        // record.
        myLeaderboardEntry.SetMax(MyEnums.LeaderboardData.Combo, (int)currentLevelData.comboSize);
        myLeaderboardEntry.SetMax(MyEnums.LeaderboardData.KillSize, (int)currentLevelData.killSize);
        myLeaderboardEntry.SetMax(MyEnums.LeaderboardData.LevelCompleted, (int)currentLevelData.level);

        // Trophy count is overwritten, not maxed, so it always reflects the collection loaded when
        // this game started, or again from disk after a ClearAll during the game.
        myLeaderboardEntry.Set(MyEnums.LeaderboardData.TrophyCount, GetTrophyCollection().GetTrophyCount());
        GetTrophyCollection().SaveToDisk(false);
        // Reads the field directly, so it needs the list loaded earlier in the game, as
        // StartNewGame does through GetLevelDataList.
        levelDataList.SaveToDisk(false);

        myLeaderboardEntry.SaveToDisk(false);

        // One forced write follows the three saves, so they reach disk together.
        LocalStorage.ForceDiskWriteNow();
    }

    public void IncrementPlayCount() {
        // Read, add one, write back: a stored 4 becomes 5.
        int PlayCountsToUpload = LocalStorage.GetInt(MyEnums.LocalStorageKey.PlayCountsToUpload, false);
        PlayCountsToUpload++;

        LocalStorage.SaveInt(MyEnums.LocalStorageKey.PlayCountsToUpload, PlayCountsToUpload, false);
    }

    public void IncrementComboMeterMaxCount() {
        int ComboMeterMaxsToUpload = LocalStorage.GetInt(MyEnums.LocalStorageKey.NewComboMeterMaxCount, false);
        ComboMeterMaxsToUpload++;

        LocalStorage.SaveInt(MyEnums.LocalStorageKey.NewComboMeterMaxCount, ComboMeterMaxsToUpload, false);
    }

    public int GetTotalComboMeterMaxCount() {
       
        // The total is the local count plus the online one. For example, 3 local and 10 online
        // give 13.
        int newComboMeterMaxCount = LocalStorage.GetInt(MyEnums.LocalStorageKey.NewComboMeterMaxCount, false);

        int oldComboMeterMaxCount = 0;

         //don't count that online value if they are playing an offline game
        if( OnlineServicesManager.IsLoggedIn() && Parse.ParseUser.CurrentUser != null &&
             Parse.ParseUser.CurrentUser.ContainsKey("comboMaxCount") ) {
            oldComboMeterMaxCount = Parse.ParseUser.CurrentUser.Get<int>("comboMaxCount");
        }

        return newComboMeterMaxCount + oldComboMeterMaxCount;
    }

    public LevelDataObscured GetCurrentLevelData() {
        return currentLevelData;
    }

    public LevelDataList GetLevelDataList() {
        if(levelDataList == null) {
            levelDataList = LevelDataList.GetFromDisk();
        }

        return levelDataList;
    }

    public LeaderboardDataList GetLeaderboardData(Boolean readFromDisk) {
        // With readFromDisk false, this may return null when no data is cached or set.
        if(leaderboardDataList == null && readFromDisk) {
            leaderboardDataList = LeaderboardDataList.GetFromDisk();
        }

        return leaderboardDataList;
    }

    public void SetLeaderboardData(LeaderboardDataList newLeaderboardData) {
        leaderboardDataList = newLeaderboardData;
    }

    public TrophyCollection GetTrophyCollection() {
        if(trophyCollection == null) {
            trophyCollection = TrophyCollection.GetFromDisk();
        }

        return trophyCollection;
    }


    //same for online and offline
    public LeaderboardEntry GetMyLeaderboardEntry() {
        // SaveFinishedGame always replaces this cache with a fresh copy from disk.
        if(myLeaderboardEntry == null) {
            myLeaderboardEntry = LeaderboardEntry.GetFromDisk();
        }

        return myLeaderboardEntry;
    }
}
