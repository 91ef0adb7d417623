// Stand-in for UnityEngine.WWW (Unity engine web request). Reads file:// URLs and http(s)://127.0.0.1 / localhost
// for real (the request completes while it is constructed, so runs repeat); other hosts are unreachable here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly string m_Url;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private Texture2D m_Texture;
		private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

		public WWW(string url)
			: this(url, (byte[])null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			m_Url = url;
			Fetch(postData);
		}

		private void Fetch(byte[] postData)
		{
			try
			{
				Uri uri = new Uri(m_Url);
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (!File.Exists(path))
					{
						m_Error = "Couldn't open file " + path;
						return;
					}
					m_Bytes = File.ReadAllBytes(path);
					return;
				}
				if ((uri.Scheme == "http" || uri.Scheme == "https") && (uri.IsLoopback || uri.Host == "127.0.0.1" || uri.Host == "localhost"))
				{
					HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
					if (postData != null)
						request.Content = new ByteArrayContent(postData);
					using (HttpResponseMessage response = s_Client.Send(request))
					{
						using (Stream s = response.Content.ReadAsStream())
						using (MemoryStream ms = new MemoryStream())
						{
							s.CopyTo(ms);
							m_Bytes = ms.ToArray();
						}
						foreach (var h in response.Headers)
							m_Headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						foreach (var h in response.Content.Headers)
							m_Headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						if (!response.IsSuccessStatusCode)
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					return;
				}
				m_Error = "Cannot resolve destination host";
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
		}
		/// <summary>
		/// In this stub the request has already finished in the constructor, so isDone is always
		/// true and keepWaiting always false. In Unity both change while the download runs, so a
		/// coroutine that yields this object goes on at once here.
		/// </summary>
		public bool isDone { get { return true; } }
		public string error { get { return m_Error; } }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public override bool keepWaiting { get { return false; } }

		/// <summary>A blank texture named after the file (nothing is drawn here).</summary>
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.name = Path.GetFileName(m_Url);
				}
				return m_Texture;
			}
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity's Dispose aborts a running request and frees
		/// it.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
