// The start: does Unity's part for the game's scripts. It registers the scene table, sets the
// settings (server host map, data folders), loads the first scene, runs frames and reads typed
// commands: click <object name>, type <object name> <text>, press <object name> [frames], drag <object name> <object name>,
// back [frames], list, frames <n>, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

SceneTable.Register();
if (Environment.GetEnvironmentVariable("GAME_HOST_MAP") == null)
	Engine.HostMap = new Dictionary<string, string> { ["api.qs.gameserver.example"] = "127.0.0.1:8400", ["api-member.feedback-service.example"] = "127.0.0.1:8400", ["api.mixpanel.com"] = "127.0.0.1:8400", ["graph.facebook.com"] = "127.0.0.1:8400" };
Engine.PersistentDataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? "run/data");
Directory.CreateDirectory(Engine.PersistentDataPath);
Engine.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
Application.LoadLevel("Start");
Engine.Frames(30);
for (string line; !Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit"; )
{
	string[] words = line.Trim().Split(' ', 2);
	string[] more = words.Length == 2 ? words[1].Split(' ', 2) : new string[0];
	int frames = 1, hold = 0;
	if (words[0] == "click" && words.Length == 2) Click(words[1]);
	else if (words[0] == "type" && words.Length == 2) Type(more[0], more.Length == 2 ? more[1] : "");
	else if (words[0] == "press" && words.Length == 2 && (more.Length == 1 || int.TryParse(more[1], out hold))) Press(more[0], hold);
	else if (words[0] == "drag" && more.Length == 2) Drag(more[0], more[1]);
	else if (words[0] == "back" && (words.Length == 1 || int.TryParse(words[1], out frames))) Engine.HoldKey(KeyCode.Escape, frames);
	else if (words[0] == "list") List();
	else if (words[0] == "frames" && words.Length == 2 && int.TryParse(words[1], out int n)) Engine.Frames(n);
	else Console.WriteLine("commands: click <object name> | type <object name> <text> | press <object name> [frames] | drag <object name> <object name> | back [frames] | list | frames <n> | quit");
	Engine.Frames(30);
}

// A plain name means the newest live object of that name (the dialog just opened); name#n the n-th of them, oldest
// first (from 0); a path goes to GameObject.Find.
static GameObject Named(string name)
{
	string[] parts = name.Split('#');
	Transform[] all = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == parts[0]).ToArray();
	GameObject go = name.Contains('/') ? GameObject.Find(name)
		: (parts.Length == 2 && int.TryParse(parts[1], out int n) ? all.ElementAtOrDefault(n) : all.LastOrDefault())?.gameObject;
	if (go == null) Console.WriteLine("no live object named " + name);
	return go;
}

static void Click(string name)
{
	GameObject go = Named(name);
	UIButton button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.gameObject == go);
	if (button != null && !button.isEnabled) Console.WriteLine(name + " is disabled");
	else go?.SendMessage("OnClick");
}

// Sets what the player typed into the object's UIInput, or picked in its UIPopupList.
static void Type(string name, string text)
{
	GameObject go = Named(name);
	UIInput input = UnityEngine.Object.FindObjectsOfType<UIInput>().FirstOrDefault(i => i.gameObject == go);
	UIPopupList popup = UnityEngine.Object.FindObjectsOfType<UIPopupList>().FirstOrDefault(p => p.gameObject == go);
	if (input != null) input.value = text;
	else if (popup != null) popup.value = text;
	else if (go != null) Console.WriteLine(name + " takes no text");
}

// Presses the object and holds it for the frames given (none: a tap), then lets go.
static void Press(string name, int frames)
{
	GameObject go = Named(name);
	if (go == null) return;
	go.SendMessage("OnPress", true);
	Engine.Frames(frames);
	go.SendMessage("OnPress", false);
}

// Presses the object, moves the pointer onto the other one and lets go there (a card aimed at an enemy).
static void Drag(string name, string onto)
{
	GameObject go = Named(name), target = Named(onto);
	if (go == null || target == null) return;
	go.SendMessage("OnPress", true);
	Engine.Pointed = target;
	Engine.Frame();
	go.SendMessage("OnPress", false);
	Engine.Pointed = null;
}

// Each object with what it shows: its labels' text, a slider's value, a filled sprite's fill amount (an HP bar).
static void List()
{
	ILookup<GameObject, string> shown = UnityEngine.Object.FindObjectsOfType<UILabel>().Select(l => (l.gameObject, " \"" + l.text + "\""))
		.Concat(UnityEngine.Object.FindObjectsOfType<UISlider>().Select(s => (s.gameObject, " value " + s.value.ToString("0.##"))))
		.Concat(UnityEngine.Object.FindObjectsOfType<UIBasicSprite>().Where(s => s.fillAmount < 1).Select(s => (s.gameObject, " fill " + s.fillAmount.ToString("0.##"))))
		.ToLookup(p => p.gameObject, p => p.Item2);
	foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Print(root, 0, shown);
}

static void Print(Transform t, int depth, ILookup<GameObject, string> shown)
{
	if (!t.gameObject.activeInHierarchy) return;
	Console.WriteLine(new string(' ', depth * 2) + t.name + string.Concat(shown[t.gameObject]));
	foreach (Transform child in t) Print(child, depth + 1, shown);
}
