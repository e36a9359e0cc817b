// Stand-in for the Unity engine (UnityEngine): saved strings and ints; Save writes them as JSON to the file
// the host names with EngineHost.UsePrefsFile (none named: kept in memory only).
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string path;

		internal static void Use(string file)
		{
			path = file;
			values.Clear();
			if (file == null || !File.Exists(file))
				return;
			foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
			{
				if (pair.Value.ValueKind == JsonValueKind.Number)
					values[pair.Key] = pair.Value.GetInt32();
				else
					values[pair.Key] = pair.Value.GetString();
			}
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
		}

		public static void DeleteAll()
		{
			values.Clear();
		}

		/// <summary>
		/// The file is written only when this runs, and only after Use has named a path; Unity also
		/// writes prefs to disk when the application quits, without a Save call.
		/// </summary>
		public static void Save()
		{
			if (path != null)
				File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}
}
