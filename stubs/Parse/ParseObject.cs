// Stand-in for the Parse SDK's objects and users (ParseObject, ParseUser, ParseACL) as the game's
// scripts use them: fields kept on the client, saved to and fetched from the in-memory ParseBackend.
// Tasks are done at once, or faulted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		Dictionary<string, object> fields = new Dictionary<string, object>();
		// Keys set since the last save: only these are sent, and a fetch keeps them.
		readonly HashSet<string> changed = new HashSet<string>();

		public ParseObject(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }
		public string ObjectId { get; private set; }
		public bool IsDirty { get { return ObjectId == null || changed.Count > 0; } }

		public ParseACL ACL
		{
			get { return ContainsKey("ACL") ? this["ACL"] as ParseACL : null; }
			set { this["ACL"] = value; }
		}

		public object this[string key]
		{
			get { return fields[key]; }
			set
			{
				fields[key] = value;
				changed.Add(key);
			}
		}

		public bool ContainsKey(string key)
		{
			return fields.ContainsKey(key);
		}

		// Numbers are converted to T; a missing key throws KeyNotFoundException.
		public T Get<T>(string key)
		{
			return As<T>(fields[key]);
		}

		public Task SaveAsync()
		{
			return SaveAllAsync(new[] { this });
		}

		// Saved objects it points to come back as pointers: objects with an ObjectId and no fields yet.
		public Task<ParseObject> FetchAsync()
		{
			Dictionary<string, object> record;
			if (ObjectId == null || !ParseBackend.Table(ClassName).TryGetValue(ObjectId, out record))
			{
				return Task.FromException<ParseObject>(new InvalidOperationException("Object not found: " + ClassName + " " + ObjectId));
			}
			var fetched = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> field in record)
			{
				fetched[field.Key] = Pointer(field.Value);
			}
			foreach (string key in changed)
			{
				fetched[key] = fields[key];
			}
			fields = fetched;
			return Task.FromResult(this);
		}

		public Task DeleteAsync()
		{
			if (ObjectId != null)
			{
				ParseBackend.Table(ClassName).Remove(ObjectId);
			}
			return Task.CompletedTask;
		}

		public static Task SaveAllAsync(IEnumerable<ParseObject> objects)
		{
			try
			{
				foreach (ParseObject obj in objects)
				{
					obj.Save();
				}
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(e);
			}
		}

		// New or changed objects it points to are saved first, so the backend keeps pointers with ids.
		void Save()
		{
			if (!IsDirty)
			{
				return;
			}
			var table = ParseBackend.Table(ClassName);
			if (ObjectId == null)
			{
				ObjectId = ParseBackend.NewId();
				table[ObjectId] = new Dictionary<string, object>();
				changed.UnionWith(fields.Keys);
			}
			Dictionary<string, object> record;
			if (!table.TryGetValue(ObjectId, out record))
			{
				throw new InvalidOperationException("Object not found for update: " + ClassName + " " + ObjectId);
			}
			var keys = new List<string>(changed);
			changed.Clear();
			foreach (object value in new List<object>(fields.Values))
			{
				ParseObject other = value as ParseObject;
				if (other != null)
				{
					other.Save();
				}
			}
			foreach (string key in keys)
			{
				record[key] = Pointer(fields[key]);
			}
		}

		// A saved object with its fields, as a query or cloud function gives it.
		internal static ParseObject Load(string className, string objectId)
		{
			ParseObject loaded = (ParseObject)Pointer(new ParseObject(className) { ObjectId = objectId });
			loaded.FetchAsync();
			return loaded;
		}

		static object Pointer(object value)
		{
			ParseObject other = value as ParseObject;
			if (other == null)
			{
				return value;
			}
			ParseObject pointer = other.ClassName == "_User" ? new ParseUser() : new ParseObject(other.ClassName);
			pointer.ObjectId = other.ObjectId;
			return pointer;
		}

		internal static T As<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	public class ParseUser : ParseObject
	{
		public ParseUser() : base("_User")
		{
		}

		public static ParseUser CurrentUser { get; internal set; }

		public static void LogOut()
		{
			CurrentUser = null;
		}
	}

	public class ParseACL
	{
		// Read and write access for this user only.
		public ParseACL(ParseUser owner)
		{
			OwnerId = owner.ObjectId;
		}

		public string OwnerId { get; private set; }
	}
}
