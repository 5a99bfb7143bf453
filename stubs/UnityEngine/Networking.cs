// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest, its async operation, the download
// and upload handlers) over the transfer in NetworkingTransfer.cs. Received data reaches the download handler
// on the frame loop's thread (each frame, or when the game asks isDone), as the engine calls it on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		readonly object m_Lock = new object();
		WebTransfer m_Transfer;
		UnityWebRequestAsyncOperation m_Operation;
		bool m_LengthReported;
		bool m_Done;
		string m_Error;
		long m_ResponseCode;
		ulong m_DownloadedBytes;

		public UnityWebRequest() { }

		public UnityWebRequest(string url) : this(url, "GET") { }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }

		public string method { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public UploadHandler uploadHandler { get; set; }

		public int timeout { get; set; }

		public bool disposeDownloadHandlerOnDispose { get; set; } = true;

		public bool disposeUploadHandlerOnDispose { get; set; } = true;

		/// <summary>
		/// This stub has no certificate handler, so the flag has no effect; in Unity it decides
		/// whether Dispose also disposes the certificate handler.
		/// </summary>
		public bool disposeCertificateHandlerOnDispose { get; set; } = true;

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null); }

		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, "DELETE"); }

		// As the engine does: the string is sent form-encoded.
		public static UnityWebRequest Post(string uri, string postData)
		{
			byte[] payload = Encoding.UTF8.GetBytes(WWW.EscapeURL(postData ?? ""));
			UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(payload));
			request.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return request;
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
			foreach (KeyValuePair<string, string> h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
			return request;
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		}

		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }

		public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

		public string GetResponseHeader(string name)
		{
			string v;
			return m_Transfer != null && m_Transfer.HeadersReady && m_Transfer.responseHeaders.TryGetValue(name, out v) ? v : null;
		}

		// The older name of SendWebRequest.
		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
			m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
			DownloadHandlerScript script = downloadHandler as DownloadHandlerScript;
			int chunkSize = script != null && script.m_Buffer != null && script.m_Buffer.Length > 0 ? script.m_Buffer.Length : 64 * 1024;
			m_Transfer = WebTransfer.Start(url, method, uploadHandler != null ? uploadHandler.data : null,
				uploadHandler != null ? uploadHandler.contentType : null, m_Headers, timeout, chunkSize);
			Pending.Add(Pump);
			return m_Operation;
		}

		// Hands what arrived to the download handler; true once the request is done.
		bool Pump()
		{
			lock (m_Lock)
			{
				if (m_Done || m_Transfer == null) return m_Done;
				WebTransfer t = m_Transfer;
				bool finished = t.Finished;
				if (t.HeadersReady && !m_LengthReported)
				{
					m_LengthReported = true;
					m_ResponseCode = t.responseCode;
					if (t.contentLength >= 0 && downloadHandler != null) downloadHandler.OnContentLength((int)t.contentLength);
				}
				byte[] chunk;
				while (!m_Done && t.TryTake(out chunk))
				{
					m_DownloadedBytes += (ulong)chunk.Length;
					if (downloadHandler != null && !downloadHandler.OnData(chunk))
					{
						Abort();
						return true;
					}
				}
				if (!finished || m_Done) return m_Done;
				m_ResponseCode = t.networkError != null ? 0 : t.responseCode;
				m_Error = t.networkError ?? (t.responseCode >= 400 ? "HTTP/1.1 " + t.responseCode + " " + t.reason : null);
				if (downloadHandler != null)
				{
					if (t.networkError == null) downloadHandler.OnComplete();
					downloadHandler.m_IsDone = true;
				}
				m_Done = true;
			}
			m_Operation.Complete();
			return true;
		}

		public bool isDone { get { return Pump(); } }

		public bool isNetworkError { get { return m_Done && m_Transfer != null && m_Transfer.networkError != null || m_Aborted; } }

		public bool isHttpError { get { return m_Done && !isNetworkError && m_ResponseCode >= 400; } }

		public string error { get { return m_Error; } }

		public long responseCode { get { return m_ResponseCode; } }

		public ulong downloadedBytes { get { return m_DownloadedBytes; } }

		public float downloadProgress
		{
			get
			{
				if (m_Done) return 1f;
				if (m_Transfer == null) return -1f;
				if (downloadHandler is DownloadHandlerScript) return downloadHandler.OnProgress();
				return m_Transfer.contentLength > 0 ? (float)m_DownloadedBytes / m_Transfer.contentLength : 0f;
			}
		}

		bool m_Aborted;

		public void Abort()
		{
			lock (m_Lock)
			{
				if (m_Done) return;
				m_Aborted = true;
				if (m_Transfer != null) m_Transfer.Abort();
				m_Error = "Request aborted";
				m_ResponseCode = 0;
				if (downloadHandler != null) downloadHandler.m_IsDone = true;
				m_Done = true;
			}
			if (m_Operation != null) m_Operation.Complete();
		}

		public void Dispose()
		{
			if (!m_Done && m_Transfer != null) Abort();
			if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
			if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
		}
	}

	public class DownloadHandler : IDisposable
	{
		internal bool m_IsDone;

		public bool isDone { get { return m_IsDone; } }

		public byte[] data { get { return GetData(); } }

		public string text { get { return GetText(); } }

		protected virtual byte[] GetData() { return null; }

		protected virtual string GetText()
		{
			byte[] bytes = GetData();
			return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
		}

		protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }

		protected virtual void ReceiveContentLength(int contentLength) { }

		protected virtual void CompleteContent() { }

		protected virtual float GetProgress() { return 0f; }

		internal float OnProgress() { return GetProgress(); }

		internal virtual bool OnData(byte[] chunk) { return ReceiveData(chunk, chunk.Length); }

		internal void OnContentLength(int length) { ReceiveContentLength(length); }

		internal void OnComplete() { CompleteContent(); }

		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		readonly MemoryStream m_Stream = new MemoryStream();

		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			m_Stream.Write(data, 0, dataLength);
			return true;
		}

		protected override byte[] GetData() { return m_Stream.ToArray(); }
	}

	// A handler of the game's own: the engine hands it each piece as it arrives, in its preallocated buffer.
	public class DownloadHandlerScript : DownloadHandler
	{
		internal readonly byte[] m_Buffer;

		public DownloadHandlerScript() { }

		public DownloadHandlerScript(byte[] preallocatedBuffer) { m_Buffer = preallocatedBuffer; }

		internal override bool OnData(byte[] chunk)
		{
			if (m_Buffer == null || chunk.Length > m_Buffer.Length) return ReceiveData(chunk, chunk.Length);
			Buffer.BlockCopy(chunk, 0, m_Buffer, 0, chunk.Length);
			return ReceiveData(m_Buffer, chunk.Length);
		}
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] m_Data;

		public byte[] data { get { return m_Data; } }

		public string contentType { get; set; }

		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			m_Data = data;
			contentType = "application/octet-stream";
		}
	}
}
