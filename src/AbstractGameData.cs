using System;

/// <summary>
/// Base for saved records that are stored under one key each and tagged with the gamer who owns
/// them.
/// </summary>
[Serializable]
public abstract class AbstractGameData
{
	public string GamerId { get; set; }

	public void SaveToDisk(bool forceImmediate = false)
	{
		// An unowned record is claimed by the current gamer on its first save.
		if (GamerId == null)
		{
			GamerId = OnlineServicesManager.GetGamerid();
		}
		LocalStorage.SaveSerializable(GetLocalStorageKey(), this, true);

		if (forceImmediate)
		{
			LocalStorage.ForceDiskWriteNow();
		}
	}

	public abstract MyEnums.LocalStorageKey GetLocalStorageKey();

	// Returns true if this saved game data is associated with another
	// logged in gamer.  Otherwise, this game data can be used and should
	// be associated with the current gamer.
	public bool IsDifferentGamer()
	{
		// Data with no owner, or saved while nobody is signed in, is treated as usable by the
		// current player.
		if (string.IsNullOrEmpty(GamerId) || string.IsNullOrEmpty(OnlineServicesManager.GetGamerid()))
		{
			return false;
		}

		if (GamerId.Equals(OnlineServicesManager.GetGamerid()))
		{
			return false;
		}

		return true;
	}
}
