// Stand-in for the Unity engine: WWW and WWWForm, over the same transfer as UnityWebRequest. A coroutine
// yields on a WWW until it is done; isDone may also be polled in a loop (a local file is read at once).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebTransfer m_Transfer;
		readonly MemoryStream m_Data = new MemoryStream();
		readonly object m_Lock = new object();
		bool m_Done;
		string m_Error;

		public WWW(string url) : this(url, (byte[])null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_Transfer = WebTransfer.Start(url, postData != null ? "POST" : "GET", postData,
				postData != null ? "application/x-www-form-urlencoded" : null, headers ?? new Dictionary<string, string>(), 0, 64 * 1024);
		}

		public string url { get; private set; }

		public bool isDone
		{
			get
			{
				lock (m_Lock)
				{
					if (m_Done) return true;
					byte[] chunk;
					bool finished = m_Transfer.Finished;
					while (m_Transfer.TryTake(out chunk)) m_Data.Write(chunk, 0, chunk.Length);
					if (!finished) return false;
					m_Error = m_Transfer.networkError ?? (m_Transfer.responseCode >= 400 ? m_Transfer.responseCode + " " + m_Transfer.reason : null);
					m_Done = true;
					return true;
				}
			}
		}

		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return isDone ? m_Error : null; } }

		public byte[] bytes { get { return isDone ? m_Data.ToArray() : new byte[0]; } }

		public string text { get { return isDone ? Encoding.UTF8.GetString(m_Data.ToArray()) : ""; } }

		public float progress
		{
			get
			{
				if (isDone) return 1f;
				return m_Transfer.contentLength > 0 ? (float)m_Data.Length / m_Transfer.contentLength : 0f;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_Transfer.HeadersReady ? new Dictionary<string, string>(m_Transfer.responseHeaders) : new Dictionary<string, string>(); }
		}

		public void Dispose()
		{
			if (!isDone) m_Transfer.Abort();
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_Fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}
}
