// Stand-in for the Unity engine (UnityEngine): web requests answered on the machine. graph.facebook.com
// addresses go to the Facebook stand-in; any other address fails, as with no network.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class WWW
	{
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public string text { get; private set; } = "";

		public WWW(string url)
		{
			string host = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Host : "";
			if (host == "graph.facebook.com")
			{
				text = Facebook.FacebookStandIn.AnswerWww(url, out string failure) ?? "";
				error = failure;
			}
			else
				error = "Cannot resolve destination host";
			isDone = true;
		}

		public float progress
		{
			get { return isDone ? 1 : 0; }
		}

		public byte[] bytes
		{
			get { return Encoding.UTF8.GetBytes(text); }
		}

		public Texture2D texture
		{
			get { return error == null ? new Texture2D(50, 50) : null; }
		}
	}

	public class WWWForm
	{
		// Not Unity's: the fields as added, strings or byte arrays, for the stand-ins that read them.
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			fields[fieldName] = contents;
		}
	}
}
