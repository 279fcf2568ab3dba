// Test helper: each test gets a fresh game world, run as the host runs it: the server stand-in in-process on
// a free port, the host's scene table, the engine reset, fresh data folders; then scenes, frames and clicks.
using System.Linq;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly GameServer.Server Server;
	/// <summary>What the game wrote (Debug.Log and script errors), shown when a test fails.</summary>
	protected static readonly StringWriter Log = new StringWriter();

	protected GameTest()
	{
		Console.SetOut(Log);
		Console.SetError(Log);
		Log.GetStringBuilder().Clear();
		Engine.Reset();
		RestoreStatics();
		Server = GameServer.Server.Start();
		string target = "127.0.0.1:" + Server.Port;
		Engine.HostMap = new Dictionary<string, string> { ["api.qs.gameserver.example"] = target, ["api-member.feedback-service.example"] = target, ["api.mixpanel.com"] = target };
		Engine.PersistentDataPath = Directory.CreateTempSubdirectory("game-test").FullName;
		Engine.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		SceneTable.Register();
	}

	// The game's static state (and the stand-ins' outside the engine) as the process started: each test starts from it.
	static readonly (System.Reflection.FieldInfo Field, object Value)[] statics = new[] { typeof(GlobalObjects).Assembly, typeof(FB).Assembly }
		.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters && t.Namespace != "UnityEngine")
		.SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
		.Where(f => !f.IsLiteral).Select(f => (f, f.GetValue(null))).ToArray();

	static void RestoreStatics()
	{
		foreach (var (field, value) in statics)
		{
			bool emptied = value is System.Collections.ICollection { Count: 0 } && value is not Array;
			if (!field.IsInitOnly) field.SetValue(null, emptied ? Activator.CreateInstance(value.GetType()) : value);
			else if (emptied) ((dynamic)value).Clear();
		}
	}

	public void Dispose()
	{
		Engine.Reset();
		Server.Stop();
		string said = Log.ToString();
		int at = said.IndexOf("Exception in ");
		Assert.True(at < 0, "the game logged a script exception:\n" + said.Substring(Math.Max(0, at), Math.Min(3000, said.Length - Math.Max(0, at))));
	}

	/// <summary>Runs frames until done; some of the game's waits are on the wall clock (TimeSwitch), so it also gives them 5 real seconds.</summary>
	protected static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		bool got = Engine.RunUntil(done, maxFrames);
		while (!got && clock.Elapsed.TotalSeconds < 5) { Thread.Sleep(5); got = Engine.RunUntil(done, 1); }
		Assert.True(got, "the game did not get there in " + maxFrames + " frames; scene " + Engine.LoadedLevel + "; log:\n" + Tail());
	}

	static string Tail() { string text = Log.ToString(); return text.Substring(Math.Max(0, text.Length - 3000)); }

	protected static void Load(string scene)
	{
		Application.LoadLevel(scene);
		RunUntil(() => Engine.LoadedLevel == scene);
	}

	/// <summary>Boots from the first scene to the title screen, as the host does.</summary>
	protected static void Boot()
	{
		Load("Start");
		RunUntil(() => Engine.LoadedLevel == "TitleScene");
	}

	/// <summary>A player with an account on the server logs in as a guest from the title and reaches the home screen.</summary>
	protected GameServer.User LoginAsGuest(Action<GameServer.User> setup = null)
	{
		GameServer.User user = Server.State.NewUser("guest-uuid", "玩家", 1);
		setup?.Invoke(user);
		PlayerPrefs.SetString("uuid", user.Uuid);
		PlayerPrefs.SetInt("userID", user.Id);
		Boot();
		Click("startButton");
		Click("PositiveButton");
		RunUntil(() => Find<MainControl>() != null);
		return user;
	}

	/// <summary>A Facebook login from the title, with the first two other players as the account's Facebook friends.</summary>
	protected GameServer.User LoginWithFacebook(Action<GameServer.User> setup = null)
	{
		FB.Logout();
		GameServer.User user = Server.State.NewUser("fb-uuid", "玩家", 1);
		PlayerPrefs.SetString("uuid", user.Uuid);
		PlayerPrefs.SetInt("userID", user.Id);
		NewbieFlagManager.CompleteAllFlag();
		setup?.Invoke(user);
		Boot();
		Click("fbStartButton");
		RunUntil(() => Dialog().Contains("已成功登入"));
		Click("PositiveButton");
		RunUntil(() => Find<MainControl>() != null && GlobalObjects.GetPlayer().fbInvitableUserList != null);
		return user;
	}

	/// <summary>Clicks the newest live object of that name, as NGUI's camera does.</summary>
	protected static void Click(string name)
	{
		GameObject go = UnityEngine.Object.FindObjectsOfType<Transform>().LastOrDefault(t => t.name == name)?.gameObject;
		Assert.True(go != null, "no live object named " + name);
		Tap(go);
	}

	protected static void Tap(GameObject go) { go.SendMessage("OnClick"); Engine.Frame(); }

	protected static void Tap(Component c) => Tap(c.gameObject);

	protected static T Find<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();

	/// <summary>The message of the dialog shown, or "".</summary>
	protected static string Dialog() => Find<DialogControl>()?.labelMessage.text ?? "";

	// A PlayMaker graph's variables (the host's BattleGraph stands in for the battle graphs).
	protected static HutongGames.PlayMaker.FsmVariables Vars(Component c) => c.GetComponent<PlayMakerFSM>().FsmVariables;
}
