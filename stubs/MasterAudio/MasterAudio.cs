// Stand-in for the MasterAudio plug-in (DarkTonic.MasterAudio): sounds are logged and kept in a list,
// not played; master, bus and playlist volumes are kept, and fades follow Time.time.
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public static class MasterAudio
{
	/// <summary>
	/// The last sounds played, oldest first (up to 100).
	/// </summary>
	public static List<string> PlayedSounds = new List<string>();
	private static Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();

	public static float PlaylistMasterVolume { get; set; }
	public static float MasterVolumeLevel { get; set; }

	static MasterAudio()
	{
		Reset();
	}

	/// <summary>
	/// Back to a fresh start for tests: no sounds, buses or playlists, volumes at 1.
	/// </summary>
	public static void Reset()
	{
		PlayedSounds.Clear();
		buses.Clear();
		PlaylistController.instances.Clear();
		PlaylistMasterVolume = 1f;
		MasterVolumeLevel = 1f;
	}

	public static void PlaySoundAndForget(string soundName, float volume = 1f, float? pitch = null)
	{
		Debug.Log("MasterAudio: play " + soundName + (volume != 1f ? " volume " + volume : "") + (pitch != null ? " pitch " + pitch : ""));
		PlayedSounds.Add(soundName);
		if (PlayedSounds.Count > 100)
			PlayedSounds.RemoveAt(0);
	}

	/// <summary>
	/// A bus is made at volume 1 the first time its name is asked for.
	/// </summary>
	public static GroupBus GrabBusByName(string busName)
	{
		GroupBus bus;
		if (!buses.TryGetValue(busName, out bus))
			buses[busName] = bus = new GroupBus();
		return bus;
	}

	public static void SetBusVolumeByName(string busName, float volume)
	{
		GrabBusByName(busName).volume = volume;
	}

	public static void ChangePlaylistByName(string playlistName, bool start = true)
	{
		Debug.Log("MasterAudio: playlist " + playlistName);
		foreach (PlaylistController controller in PlaylistController.instances.Values)
			controller.PlaylistName = playlistName;
	}

	public static void FadeAllPlaylistsToVolume(float volume, float seconds)
	{
		foreach (PlaylistController controller in PlaylistController.instances.Values)
			controller.FadeToVolume(volume, seconds);
	}
}

/// <summary>
/// A playlist player, made the first time its name is asked for.
/// </summary>
public class PlaylistController
{
	internal static Dictionary<string, PlaylistController> instances = new Dictionary<string, PlaylistController>();
	public bool isShuffle;
	public string PlaylistName;
	private float from = 1f;
	private float to = 1f;
	private float fadeStart;
	private float fadeSeconds;

	public static PlaylistController InstanceByName(string name)
	{
		PlaylistController controller;
		if (!instances.TryGetValue(name, out controller))
			instances[name] = controller = new PlaylistController();
		return controller;
	}

	/// <summary>
	/// The volume now, along the current fade.
	/// </summary>
	public float volume
	{
		get
		{
			if (fadeSeconds <= 0f)
				return to;
			return from + (to - from) * Math.Clamp((Time.time - fadeStart) / fadeSeconds, 0f, 1f);
		}
	}

	public void FadeToVolume(float targetVolume, float seconds)
	{
		from = volume;
		to = targetVolume;
		fadeStart = Time.time;
		fadeSeconds = seconds;
	}
}

namespace DarkTonic.MasterAudio
{
	public class GroupBus
	{
		public float volume = 1f;
	}
}
