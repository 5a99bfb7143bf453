// Stand-in for the Unity engine: the transfer under UnityWebRequest and WWW, over HttpClient.
// A local file (file:// or an absolute path) is read at once. An http(s) request goes only to this machine:
// the hosts map in the environment variable UNITY_HOSTS ("name=127.0.0.1:5080;203.0.113.10:5021=127.0.0.1:5081",
// read at each request) points a host or host:port at a loopback address; a loopback host is sent as it is;
// any other host fails as a network error and nothing is sent. The body is read on a worker thread and
// handed to the game on the frame loop's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Carries one request from start to its last byte: Start picks a file read, an early failure
	/// or Send on a worker task, and every path ends by setting the finished flag. Send fills the
	/// public response fields and raises HeadersReady before it queues any body chunk; the game
	/// drains chunks with TryTake until Finished, which also waits for the queue to empty. Abort
	/// cancels the shared token, and its flag makes that cancel read as an abort, not a timeout.
	/// </summary>
	internal sealed class WebTransfer
	{
		/// <summary>
		/// Redirects are not followed: a 3xx answer comes back to the game as it is, while Unity's
		/// UnityWebRequest follows up to its redirect limit (32 by default).
		/// </summary>
		static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = false })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		readonly ConcurrentQueue<byte[]> m_Chunks = new ConcurrentQueue<byte[]>();
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Finished;
		volatile bool m_HeadersReady;
		volatile bool m_Aborted;

		public long responseCode;
		public string reason;
		public long contentLength = -1;
		public string networkError;
		public readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public bool HeadersReady { get { return m_HeadersReady; } }

		// Finished and every chunk taken.
		public bool Finished { get { return m_Finished && m_Chunks.IsEmpty; } }

		public bool TryTake(out byte[] chunk) { return m_Chunks.TryDequeue(out chunk); }

		public void Abort()
		{
			m_Aborted = true;
			m_Cancel.Cancel();
		}

		internal static WebTransfer Start(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeoutSeconds, int chunkSize)
		{
			WebTransfer t = new WebTransfer();
			string file = LocalFile(url);
			if (file != null)
			{
				t.ReadFile(file);
				return t;
			}
			string target = Resolve(url, out t.networkError);
			if (target == null)
			{
				t.m_Finished = true;
				return t;
			}
			Task.Run(() => t.Send(target, method, body, contentType, headers, timeoutSeconds, chunkSize));
			return t;
		}

		static string LocalFile(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return Uri.UnescapeDataString(new Uri(url).LocalPath);
			if (!url.Contains("://") && Path.IsPathRooted(url)) return url;
			return null;
		}

		void ReadFile(string path)
		{
			if (File.Exists(path))
			{
				byte[] data = File.ReadAllBytes(path);
				responseCode = 200;
				contentLength = data.Length;
				if (data.Length > 0) m_Chunks.Enqueue(data);
			}
			else networkError = "Cannot connect to destination host";
			m_HeadersReady = true;
			m_Finished = true;
		}

		// The address the request goes to, or null with the error of a request that may not leave this machine.
		internal static string Resolve(string url, out string error)
		{
			error = null;
			if (!url.Contains("://")) url = "http://" + url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			{
				error = "Malformed URL";
				return null;
			}
			string hostPort = uri.Host + ":" + uri.Port;
			string mapped = null;
			foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq <= 0) continue;
				string key = entry.Substring(0, eq).Trim();
				if (key.Equals(hostPort, StringComparison.OrdinalIgnoreCase)) { mapped = entry.Substring(eq + 1).Trim(); break; }
				if (key.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) && mapped == null) mapped = entry.Substring(eq + 1).Trim();
			}
			if (mapped != null)
			{
				Uri local;
				if (!mapped.Contains(":")) mapped += ":" + uri.Port;
				if (Uri.TryCreate("http://" + mapped + uri.PathAndQuery, UriKind.Absolute, out local) && local.IsLoopback)
					return local.AbsoluteUri;
			}
			else if (uri.IsLoopback) return uri.AbsoluteUri;
			error = "Cannot resolve destination host";
			return null;
		}

		async Task Send(string url, string method, byte[] body, string contentType, Dictionary<string, string> headers, int timeoutSeconds, int chunkSize)
		{
			try
			{
				if (timeoutSeconds > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
				using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
				{
					if (body != null)
					{
						request.Content = new ByteArrayContent(body);
						if (contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
						{
							request.Content.Headers.Remove("Content-Type");
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					using (HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
					{
						responseCode = (long)response.StatusCode;
						reason = response.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
						contentLength = response.Content.Headers.ContentLength ?? -1;
						m_HeadersReady = true;
						using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
						{
							byte[] buffer = new byte[chunkSize];
							int n;
							while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
							{
								byte[] chunk = new byte[n];
								Buffer.BlockCopy(buffer, 0, chunk, 0, n);
								m_Chunks.Enqueue(chunk);
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				networkError = m_Aborted ? "Request aborted" : "Request timeout";
			}
			catch (Exception)
			{
				networkError = "Cannot connect to destination host";
			}
			finally
			{
				m_HeadersReady = true;
				m_Finished = true;
			}
		}
	}
}
