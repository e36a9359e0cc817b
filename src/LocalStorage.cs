using UnityEngine;
using System;
using System.Text.RegularExpressions;  // regex
using System.Xml;  // xml reader settings
using System.Xml.Serialization;  // xml
using System.IO; // stream writer
using CodeStage.AntiCheat.ObscuredTypes;  // https://www.assetstore.unity3d.com/en/#!/content/16532

public class LocalStorage
{
	public static void ForceDiskWriteNow()
	{
		PlayerPrefs.Save();
		ObscuredPrefs.Save();
	}

	// Not sure unhandled exceptions will crash game
	public static void SaveSerializable(MyEnums.LocalStorageKey type, System.Object data, bool encrypted)
	{
		string xml = SerializeObject(data);
		if (encrypted)
		{
			// The prefs key is the enum name, so renaming an enum value orphans the saved data.
			ObscuredPrefs.SetString(type.ToString(), xml);
		}
		else
		{
			PlayerPrefs.SetString(type.ToString(), xml);
		}
	}

	// Not sure what exceptions to watch for... maybe string not found exception?
	// https://msdn.microsoft.com/en-us/library/system.xml.serialization.xmlserializer(v=vs.110).aspx
	// http://docs.unity3d.com/ScriptReference/PlayerPrefs.html
	// http://docs.unity3d.com/ScriptReference/PlayerPrefs-etc.html
	public static T GetSerializable<T>(MyEnums.LocalStorageKey key, bool encrypted)
	{
		string xml = null;
		if (encrypted)
		{
			xml = ObscuredPrefs.GetString(key.ToString());
		}
		else
		{
			xml = PlayerPrefs.GetString(key.ToString());
		}

		if (xml == null || xml.Length == 0)
		{
			// A missing or empty entry gives null for the data classes, which the GetFromDisk
			// callers replace with a new object.
			return default(T);  // matches pattern in Dictionary.GetValue
		}
		else
		{
			return DeserializeObject<T>(xml);
		}
	}

	// Wrapper method just in case we need to hook anything up
	public static string SerializeObject<T>(T toSerialize)
	{
		// Uses the runtime type so subclasses serialise their own fields.
		XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
		StringWriter textWriter = new StringWriter();
		xmlSerializer.Serialize(textWriter, toSerialize); 
		return textWriter.ToString();
	}

	// Wrapper method just in case we need to hook anything up
	public static T DeserializeObject<T> (string toDeserialize)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		StringReader textReader = new StringReader(toDeserialize);
		XmlReaderSettings settings = new XmlReaderSettings();
		// A null resolver means external entities and DTDs in the stored XML are not fetched.
		settings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(textReader, settings);
		// Malformed XML throws here; nothing in this class catches it.
		return (T) xmlSerializer.Deserialize(xmlReader);
	}

	public static int GetInt(MyEnums.LocalStorageKey key, bool encrypted = false)
	{
		if (encrypted)
		{
			return ObscuredPrefs.GetInt(key.ToString());
		}
		else
		{
			return PlayerPrefs.GetInt(key.ToString());  // returns 0 if not found
		}
	}

	public static void SaveInt(MyEnums.LocalStorageKey key, int value, bool encrypted = false)
	{
		if (encrypted)
		{
			ObscuredPrefs.SetInt(key.ToString(), value);
		}
		else
		{
			PlayerPrefs.SetInt(key.ToString(), value);
		}
	}

	public static long GetLong(MyEnums.LocalStorageKey key)
	{
		// Long values are always stored encrypted; there is no plain variant.
		return ObscuredPrefs.GetLong(key.ToString());  // returns 0 if not found
	}

	public static void SaveLong(MyEnums.LocalStorageKey key, long value)
	{
		ObscuredPrefs.SetLong(key.ToString(), value);
	}

	public static void SaveString(MyEnums.LocalStorageKey key, string value, bool encrypted)
	{
		if (encrypted)
		{
			ObscuredPrefs.SetString(key.ToString(), value);
		}
		else
		{
			PlayerPrefs.SetString(key.ToString(), value);
		}
	}

	public static string GetString(MyEnums.LocalStorageKey key, bool encrypted)
	{
		if (encrypted)
		{
			return ObscuredPrefs.GetString(key.ToString());
		}
		else
		{
			return PlayerPrefs.GetString(key.ToString());  // blank string if not found
		}
	}
}
