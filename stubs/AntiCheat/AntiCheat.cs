// Stand-in for the Anti-Cheat Toolkit plug-in (CodeStage.AntiCheat): the obscured types hold their
// values plainly, and ObscuredPrefs keeps its values in PlayerPrefs under the same keys, uncoded.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		private int value;

		public static implicit operator ObscuredInt(int value)
		{
			return new ObscuredInt { value = value };
		}

		public static implicit operator int(ObscuredInt obscured)
		{
			return obscured.value;
		}

		public static ObscuredInt operator ++(ObscuredInt obscured)
		{
			return obscured.value + 1;
		}

		public static ObscuredInt operator --(ObscuredInt obscured)
		{
			return obscured.value - 1;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	public struct ObscuredBool
	{
		private bool value;

		public static implicit operator ObscuredBool(bool value)
		{
			return new ObscuredBool { value = value };
		}

		public static implicit operator bool(ObscuredBool obscured)
		{
			return obscured.value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	/// <summary>
	/// PlayerPrefs under the same keys, so PlayerPrefs.DeleteAll clears these too; a long is kept as text.
	/// </summary>
	public static class ObscuredPrefs
	{
		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static string GetString(string key)
		{
			return PlayerPrefs.GetString(key);
		}

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static int GetInt(string key)
		{
			return PlayerPrefs.GetInt(key);
		}

		public static void SetLong(string key, long value)
		{
			PlayerPrefs.SetString(key, value.ToString());
		}

		public static long GetLong(string key)
		{
			long value;
			return long.TryParse(PlayerPrefs.GetString(key), out value) ? value : 0;
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}
	}
}

// PlayerGameData imports this namespace; nothing of it is called.
namespace CodeStage.AntiCheat.Storage
{
}
