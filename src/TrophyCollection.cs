/*
 * Holds the player's earned trophies plus a list of trophies not yet acknowledged, saved through
 * LocalStorage under the TrophyCollection key. GetFromDisk loads the saved copy, discards it when
 * IsDifferentGamer reports another player, and makes sure both lists exist. GiveTrophy adds a
 * trophy once and, when the player is logged in, reports it online. MergeWithCloud combines the
 * local and cloud sets in place.
 */
using System;
using System.Collections.Generic;
using MyEnums;
using Parse;

[Serializable]
public class TrophyCollection : AbstractGameData
{
    public TrophyCollection()
    {
        Initialize();
    }

    public List<Trophy> TrophyList { get; set; }
    public List<Trophy> NewTrophyList { get; set; }

    public void Initialize()
    {
        // The null checks let this run again on a loaded copy without dropping its saved entries.
        if ( TrophyList == null )
            TrophyList = new List<Trophy>();
        if ( NewTrophyList == null )
            NewTrophyList = new List<Trophy>();
    }

    public static TrophyCollection GetFromDisk()
    {
        var trophies = LocalStorage.GetSerializable<TrophyCollection>( LocalStorageKey.TrophyCollection, true );
        if ( trophies != null && trophies.IsDifferentGamer() )
            trophies = null;

        if ( trophies == null )
            trophies = new TrophyCollection();

        trophies.Initialize();
        return trophies;
    }

    public override LocalStorageKey GetLocalStorageKey()
    {
        return LocalStorageKey.TrophyCollection;
    }

    // ======================================================================
    // Public Methods
    // ======================================================================

    public int GetNewTrophyCount()
    {
        return NewTrophyList.Count;
    }

    public int GetTrophyCount()
    {
        return TrophyList.Count;
    }

    public bool HasTrophy( Trophy trophy )
    {
        return TrophyList.Contains( trophy );
    }

    public bool HaveNewTrophies()
    {
        return GetNewTrophyCount() > 0;
    }

    public bool IsNew( Trophy trophy )
    {
        return NewTrophyList.Contains( trophy );
    }

    public void ClearNew()
    {
        NewTrophyList.Clear();
    }

    public bool GiveTrophy( Trophy trophy )
    {
        bool giveTrophy = false;
        // Returns true only the first time a trophy is given. A repeat changes nothing and returns
        // false.
        if ( !TrophyList.Contains( trophy ) )
        {
            giveTrophy = true;
            TrophyList.Add( trophy );
            if ( !NewTrophyList.Contains( trophy ) )
                NewTrophyList.Add( trophy );

			if ( OnlineServicesManager.IsLoggedIn() )
			{
	            // The upload result is only logged, and a failure does not undo the local award.
	            OnlineServicesManager.GiveAchievement( trophy, result =>
	                {
	                    if ( result.Error != null )
	                        DebugUtils.LogError( "Uploading achievement to Facebook FAILED: " + result.Error );
	                    else
	                        DebugUtils.Log( "Uploading achievement to Facebook COMPLETED: " + result.Error );
	                } );
			}
        }

        return giveTrophy;
    }

    public void MergeWithCloud( ParseObject cloudTrophies )
    {
        foreach ( Trophy trophy in Enum.GetValues( typeof ( Trophy ) ) )
        {
            var isLocal = TrophyList.Contains( trophy );
            var isCloud = false;
            // A missing key counts as not earned in the cloud.
            if ( cloudTrophies.ContainsKey( trophy.ToString() ) )
                isCloud = cloudTrophies.Get<bool>( trophy.ToString() );

            // Local-only trophies are written into the ParseObject in memory, and nothing here
            // saves it. Cloud-only trophies are added locally but not to NewTrophyList, so they
            // are not shown as new.
            if ( isLocal && !isCloud )
                cloudTrophies[ trophy.ToString() ] = true;

            if ( isCloud && !isLocal )
                TrophyList.Add( trophy );
        }
    }
}
