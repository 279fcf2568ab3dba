// Stands in for the game's server: HTTP on 127.0.0.1 answering the game's POST forms to /<name>.php,
// the feedback service's /game/feedback, Mixpanel's /track/, the master data under /data/ and a blank PNG for /img/
// and for Facebook's /<id>/picture.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>A refused request: answered as {"status":Status,"message":...} (plus "result" when set).</summary>
	public class ApiError : Exception
	{
		public int Status;
		public JsonObject Result;
		public ApiError(int status, string message, JsonObject result = null) : base(message) { Status = status; Result = result; }
	}

	/// <summary>One API call: the decoded form, the caller (null before an account exists) and the Host header.</summary>
	public class Call
	{
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public User User;
		public string Host;

		public string S(string key) { return Form.TryGetValue(key, out string v) ? v : ""; }
		public int I(string key) { return int.TryParse(S(key).Trim(), out int v) ? v : 0; }

		/// <summary>A field holding a JSON array of ints, quoted or not (SimpleJSON writes [ "4", "8" ]).</summary>
		public List<int> Ints(string key)
		{
			JsonArray a = Json(key) as JsonArray;
			return a == null ? new List<int>() : a.Select(Server.Int).ToList();
		}

		public JsonNode Json(string key)
		{
			try { return JsonNode.Parse(S(key)); } catch (JsonException) { return null; }
		}
	}

	public partial class Server
	{
		public int Port;
		public State State;
		public Catalog Data;
		HttpListener listener;
		readonly Dictionary<string, Func<Call, JsonNode>> handlers;

		static readonly string[] NoSession = { "user_new", "user_login", "fb_query" };
		// The tutorial battle runs before any account exists and sends an empty session_key (protocol.md §9.5).
		static readonly string[] Tutorial = { "question_more", "cont_buy", "mission_end" };
		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
		static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>Starts the server on 127.0.0.1:port (0 = a free port), with the data folder next to the assembly.</summary>
		public static Server Start(int port = 0)
		{
			Server server = new Server(Path.Combine(AppContext.BaseDirectory, "data"));
			if (port == 0)
			{
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			server.Port = port;
			server.listener = new HttpListener();
			server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.listener.Start();
			new Thread(server.Loop) { IsBackground = true, Name = "GameServer" }.Start();
			return server;
		}

		public Server(string dataDir)
		{
			Data = new Catalog(dataDir);
			State = new State(Data);
			handlers = new Dictionary<string, Func<Call, JsonNode>>();
			foreach (var m in typeof(Server).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
				if (m.Name.StartsWith("Api_"))
					handlers[m.Name.Substring(4)] = (Func<Call, JsonNode>)m.CreateDelegate(typeof(Func<Call, JsonNode>), this);
		}

		public void Stop()
		{
			listener.Close();
		}

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			try
			{
				string path = ctx.Request.Url.AbsolutePath;
				byte[] body;
				using (MemoryStream ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
				if (path.StartsWith("/img/") || path.EndsWith("/picture"))
					Reply(ctx, 200, "image/png", Png);
				else if (path.StartsWith("/data/"))
				{
					string file = Path.Combine(Data.Dir, Path.GetFileName(path));
					if (File.Exists(file))
						Reply(ctx, 200, "application/json", File.ReadAllBytes(file));
					else
						Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				}
				else if (path == "/track/")
				{
					lock (State)
						State.MixpanelEvents.Add(JsonNode.Parse(Convert.FromBase64String(ParseForm(body)["data"])));
					Reply(ctx, 200, "text/plain", Encoding.UTF8.GetBytes("1"));
				}
				else
				{
					JsonNode reply;
					lock (State)
						reply = path == "/game/feedback" ? Feedback(ParseForm(body)) : Dispatch(path.Trim('/'), body, ctx.Request.Headers["Host"]);
					Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOut)));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e);
				try { ctx.Response.Abort(); } catch (Exception) { }
			}
		}

		static void Reply(HttpListenerContext ctx, int code, string type, byte[] data)
		{
			ctx.Response.StatusCode = code;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}

		/// <summary>Checks the hash and the session, runs the endpoint's handler and wraps its result.</summary>
		JsonNode Dispatch(string file, byte[] body, string host)
		{
			string name = file.EndsWith(".php") ? file.Substring(0, file.Length - 4) : file;
			try
			{
				if (!HashOk(body))
					throw new ApiError(-98, "FormatError");
				Call call = new Call { Form = ParseForm(body), Host = host };
				if (!handlers.TryGetValue(name, out Func<Call, JsonNode> handler))
					throw new ApiError(-92, "InvalidRequest");
				if (!NoSession.Contains(name))
				{
					string key = call.S("session_key");
					call.User = State.Users.Values.FirstOrDefault(u => u.SessionKey != null && u.SessionKey == key);
					if (call.User == null && !(key == "" && Tutorial.Contains(name)))
						throw new ApiError(-4, "InvalidSessionKey");
				}
				if (call.User != null)
					State.RegenMp(call.User);
				return new JsonObject { ["status"] = 0, ["result"] = handler(call) };
			}
			catch (ApiError e)
			{
				JsonObject o = new JsonObject { ["status"] = e.Status, ["message"] = e.Message };
				if (e.Result != null)
					o["result"] = e.Result;
				return o;
			}
		}

		/// <summary>APIBase appends hash=md5(body before it); the md5 covers the raw bytes before the last "&hash=".</summary>
		static bool HashOk(byte[] body)
		{
			string text = Encoding.ASCII.GetString(body);
			int at = text.LastIndexOf("&hash=", StringComparison.Ordinal);
			if (at < 0)
				return false;
			string md5 = Convert.ToHexString(MD5.HashData(body.AsSpan(0, at))).ToLowerInvariant();
			return text.Substring(at + 6).Trim() == md5;
		}

		static Dictionary<string, string> ParseForm(byte[] body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in Encoding.ASCII.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		/// <summary>A JSON scalar as int, whether sent as a number or a quoted string (SimpleJSON quotes every scalar).</summary>
		public static int Int(JsonNode n)
		{
			if (n is JsonValue v)
			{
				if (v.TryGetValue(out int i)) return i;
				if (v.TryGetValue(out double d)) return (int)d;
				if (v.TryGetValue(out string s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return (int)d;
			}
			return 0;
		}

		/// <summary>A JSON scalar as float, whether sent as a number or a quoted string.</summary>
		public static float Float(JsonNode n)
		{
			return float.TryParse(n?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0;
		}

		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
	}
}
