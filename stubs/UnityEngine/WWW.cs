// Stand-in for UnityEngine.WWW, WWWForm, AssetBundle and Caching. file:// (or a plain path) reads the file;
// http(s):// goes through HttpClient, only to hosts in Engine.HostMap (GAME_HOST_MAP), sent to 127.0.0.1:port
// (or straight to one of the map's 127.0.0.1:port targets, as the server stand-in names itself in its URLs).
// Stand-in bundle format: a text file naming one asset a line ("*_skybox" gives a Material, else a prefab).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<Task> inFlight = new List<Task>();
		readonly Task<(byte[] body, string error)> task;
		AssetBundle bundle;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			task = Fetch(url, form?.data);
			lock (inFlight) inFlight.Add(task);
		}

		internal bool isDone => task.IsCompleted;
		/// <summary>
		/// Progress is only 0 or 1 here, unlike Unity, which reports partial progress while it
		/// downloads.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public string error => isDone ? task.Result.error : null;
		internal byte[] bytes => isDone ? task.Result.body ?? new byte[0] : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture
		{
			get
			{
				var b = bytes;
				bool png = b.Length > 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
				// Only the PNG header's size is read and no pixels are loaded, unlike Unity, which
				// decodes the image.
				return new Texture2D(png ? b[18] << 8 | b[19] : 1, png ? b[22] << 8 | b[23] : 1, TextureFormat.RGB24, false);
			}
		}
		public AssetBundle assetBundle => bundle ??= isDone && error == null
			? new AssetBundle(text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()) : null;
		public void Dispose() { }

		/// <summary>
		/// The version is ignored and nothing is cached, unlike Unity, which caches the bundle
		/// under that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

		static Task<(byte[], string)> Fetch(string url, byte[] post)
		{
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || scheme < 0)
			{
				var path = scheme < 0 ? url : url.Substring(7);
				return Task.FromResult(File.Exists(path) ? (File.ReadAllBytes(path), (string)null) : ((byte[])null, "Couldn't open file " + path));
			}
			Uri uri;
			try { uri = new Uri(url); } catch (UriFormatException e) { return Task.FromResult(((byte[])null, e.Message)); }
			var map = Engine.HostMap;
			if (!map.TryGetValue(uri.Authority, out var target) && !map.TryGetValue(uri.Host, out target) && !map.ContainsValue(target = uri.Authority))
				return Task.FromResult(((byte[])null, "Cannot resolve destination host " + uri.Host));
			return Send("http://" + target + uri.PathAndQuery, post);
		}

		static async Task<(byte[], string)> Send(string url, byte[] post)
		{
			try
			{
				using var req = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (post != null)
				{
					req.Content = new ByteArrayContent(post);
					req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				}
				using var resp = await http.SendAsync(req).ConfigureAwait(false);
				var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				return (body, resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase);
			}
			catch (Exception e) { return (null, e.Message); }
		}

		// A frame waits (real time) for the requests already sent, so replies arrive within one virtual frame.
		internal static void WaitInFlight()
		{
			Task[] pending;
			lock (inFlight) { pending = inFlight.ToArray(); inFlight.Clear(); }
			if (pending.Length == 0) return;
			if (!Task.WaitAll(pending, TimeSpan.FromSeconds(30)))
				lock (inFlight) inFlight.AddRange(pending.Where(t => !t.IsCompleted));
		}

		internal static void Forget() { lock (inFlight) inFlight.Clear(); }
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) => AddBytes(fieldName, Encoding.UTF8.GetBytes(value));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		/// <summary>
		/// File name and MIME type are dropped and the bytes are URL-encoded, unlike Unity, which
		/// sends a multipart form.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null) => AddBytes(fieldName, contents);
		public byte[] data => Encoding.ASCII.GetBytes(string.Join("&", fields));

		void AddBytes(string name, byte[] value) => fields.Add(Encode(Encoding.UTF8.GetBytes(name)) + "=" + Encode(value));

		// Like Unity's URL encoding: space as '+', lower-case %xx for control, non-ASCII and these characters.
		static string Encode(byte[] bytes)
		{
			var sb = new StringBuilder();
			foreach (var b in bytes)
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			return sb.ToString();
		}
	}

	public class AssetBundle : Object
	{
		readonly string[] names;
		Object[] assets;
		internal AssetBundle(string[] names) { this.names = names; }
		public Object[] LoadAllAssets() => assets ??= names.Select(n => n.EndsWith("_skybox")
			? (Object)new Material { name = n } : Engine.MakeAsset(n)).ToArray();
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Caching
	{
		public static bool ready => true;
		/// <summary>
		/// Nothing is cleared here, unlike Unity, which deletes its cached bundles.
		/// </summary>
		public static bool CleanCache() => true;
	}
}
