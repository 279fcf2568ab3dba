// Stand-in for what the Unity player itself does (no Unity type of this name): the scene table, frames with
// virtual time, the lifecycle messages, coroutines, Invoke timers, destroys, Instantiate and placeholders.
// The host and the tests drive it through the public members below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class SceneObject
	{
		public string Name;
		public Type[] Components;
		public string Tag = "Untagged";
		public bool Active = true;
		// Kept across scene loads, as DontDestroyOnLoad keeps it.
		public bool Keep;
		public List<SceneObject> Children = new List<SceneObject>();
		// Inspector values of the components' serialized fields, by field name (a Func<Component, object>: the value built
		// from the component, for a serialized class that refers to objects, such as NGUI's EventDelegate).
		public Dictionary<string, object> Values = new Dictionary<string, object>();
		public SceneObject(string name, params Type[] components) { Name = name; Components = components; }
	}

	public static class Engine
	{
		/// <summary>
		/// Each Frame advances a fixed 1/30 s of virtual time, scaled by Time.timeScale, while
		/// Unity's deltaTime follows the real time between frames.
		/// </summary>
		internal const float Step = 1f / 30f;
		static readonly Dictionary<string, SceneObject[]> scenes = new Dictionary<string, SceneObject[]>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string name, double due)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
		static readonly List<(string name, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
		static int suspend;
		internal static bool Filling => suspend > 0;
		internal static readonly List<Animation> Animated = new List<Animation>();
		static double fixedDue;
		static string persistent, streaming;
		static Dictionary<string, string> hostMap;

		internal static int FrameCount { get; private set; }
		public static string LoadedLevel { get; private set; }
		internal static readonly string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string PersistentDataPath { get => persistent ??= TempDir("persistent"); set => persistent = value; }
		public static string StreamingAssetsPath { get => streaming ??= TempDir("streaming"); set => streaming = value; }
		public static Dictionary<string, string> HostMap
		{
			get => hostMap ??= (Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "")
				.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
				.Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
			set => hostMap = value;
		}
		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested { get; set; }
		// The object that the pointer is on (the host's drag), which a ray from the pointer hits.
		public static GameObject Pointed { get; set; }

		static string TempDir(string kind)
		{
			var dir = Path.Combine(Path.GetTempPath(), "game-standin-" + Environment.ProcessId, kind);
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static void RegisterScene(string name, params SceneObject[] roots) => scenes[name] = roots;
		public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
		public static bool RunUntil(Func<bool> done, int maxFrames = 20000)
		{
			for (int i = 0; i < maxFrames; i++) { if (done()) return true; Frame(); }
			return done();
		}

		public static void Frame()
		{
			FrameCount++;
			Time.deltaTime = Step * Time.timeScale;
			Time.now += Time.deltaTime;
			Time.real += Step;
			while (loads.Count > 0) { var l = loads[0]; loads.RemoveAt(0); Build(l.name, l.op); }
			WWW.WaitInFlight();
			foreach (var mb in behaviours.ToArray()) StartIfNew(mb);
			for (; fixedDue + Time.fixedDeltaTime <= Time.now + 1e-6; fixedDue += Time.fixedDeltaTime)
			{
				Each("FixedUpdate");
				RunCoroutines(0);
			}
			Each("Update");
			foreach (var a in Animated.ToArray()) a.Sample();
			RunCoroutines(1);
			foreach (var inv in invokes.Where(i => i.due <= Time.now).OrderBy(i => i.due).ToArray())
			{
				invokes.Remove(inv);
				if (!inv.mb.destroyed) Call(inv.mb, inv.name);
			}
			Each("LateUpdate");
			RunCoroutines(2);
			foreach (var d in destroys.Where(d => d.due <= Time.now + 1e-6).ToArray()) { destroys.Remove(d); DestroyNow(d.obj); }
		}

		// Holds the key down for the frames given (one at least), then lets it go on the next frame.
		public static void HoldKey(KeyCode key, int frames)
		{
			Input.Down[key] = FrameCount + 1;
			Frames(Math.Max(frames, 1));
			Input.Down.Remove(key);
			Input.Up[key] = FrameCount + 1;
			Frame();
		}

		public static void Reset()
		{
			for (int pass = 0; pass < 3; pass++) foreach (var go in LiveObjects()) if (go.transform.parent == null) DestroyNow(go);
			foreach (var go in LiveObjects()) foreach (var c in go.components) c.destroyed = go.destroyed = true;
			objects.Clear(); behaviours.Clear(); Animated.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear();
			Time.now = Time.real = 0; Time.deltaTime = 0; Time.timeScale = 1; fixedDue = 0; FrameCount = 0;
			LoadedLevel = null; QuitRequested = false; Pointed = null; OpenedUrls.Clear(); Input.Down.Clear(); Input.Up.Clear();
			PlayerPrefs.Forget(); Resources.Forget(); WWW.Forget();
		}

		// ---- objects and components ----
		internal static void Register(GameObject go) => objects.Add(go);
		internal static GameObject[] LiveObjects() => objects.Where(o => !o.destroyed).ToArray();

		internal static Component NewComponent(GameObject go, Type type)
		{
			var outer = Component.owner;
			Component.owner = go;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { Component.owner = outer; }
			go.components.Add(c);
			if (c is MonoBehaviour mb && go.Live) behaviours.Add(mb);
			return c;
		}

		internal static Component Attach(GameObject go, Type type) => AttachFilled(go, type, 0);

		// Adds a component (and those it requires); depth > 0 fills its null serialized references with placeholders.
		internal static Component AttachFilled(GameObject go, Type type, int depth)
		{
			suspend++;
			Component c;
			try
			{
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (!go.components.Any(x => r.m_Type0.IsInstanceOfType(x))) AttachFilled(go, r.m_Type0, depth);
				c = NewComponent(go, type);
				if (depth > 0) Fill(c, depth);
			}
			finally { suspend--; }
			SyncTree(go);
			return c;
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			if (serialized.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
			return serialized[type] = list.ToArray();
		}

		// As Unity's serializer does, null strings, arrays, lists and Unity's plain classes (RectOffset) become empty
		// (arrays and lists: see Items).
		// A field that the scene sets to null stays empty.
		// A reference field points at the child of that name where the scene holds one, or at a parent's component of
		// its type; else a field named as a prefab ("...Prefab", "...Preb", "...Prb") gets a blank prefab asset (no
		// lifecycle, like Resources.Load gives); any other one a blank child object; a Material field a blank material; an AudioClip field a blank clip named as its asset would be (the field less its "_").
		static void Fill(Component c, int depth, Dictionary<string, object> set = null)
		{
			foreach (var f in SerializedFields(c.GetType()))
			{
				var ft = f.FieldType;
				if (f.GetValue(c) != null || (set != null && set.ContainsKey(f.Name))) continue;
				if (ft == typeof(string)) { f.SetValue(c, string.Empty); continue; }
				if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) { f.SetValue(c, Items(c, f.Name, ft)); continue; }
				if (ft.Namespace == "UnityEngine" && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) { f.SetValue(c, Activator.CreateInstance(ft)); continue; }
				if (ft == typeof(Material)) { f.SetValue(c, new Material { name = f.Name }); continue; }
				if (ft == typeof(AudioClip)) { f.SetValue(c, new AudioClip { name = f.Name.TrimStart('_') }); continue; }
				bool isGo = ft == typeof(GameObject), isComp = typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract;
				if (!isGo && !isComp) continue;
				var lower = f.Name.ToLowerInvariant();
				bool prefab = lower.Contains("prefab") || lower.Contains("preb") || lower.Contains("prb");
				var named = c.transform.Find(f.Name);
				if (named != null)
				{
					f.SetValue(c, isGo ? named.gameObject : named.gameObject.components.FirstOrDefault(ft.IsInstanceOfType) ?? AttachFilled(named.gameObject, ft, depth < 3 ? depth + 1 : 0));
					continue;
				}
				var up = isComp ? c.transform.parent : null;
				while (up != null && !up.gameObject.components.Any(ft.IsInstanceOfType)) up = up.parent;
				if (up != null) { f.SetValue(c, up.gameObject.components.First(ft.IsInstanceOfType)); continue; }
				var ph = new GameObject(f.Name, prefab || c.gameObject.asset) { placeholder = true };
				if (!prefab) ph.transform.SetParent(c.transform, false);
				f.SetValue(c, isGo ? ph : ft == typeof(Transform) ? ph.transform : AttachFilled(ph, ft, depth < 3 ? depth + 1 : 0));
			}
		}

		// An array or list of objects or components holds the children of the object of that name below it, in order.
		static object Items(Component c, string name, Type ft)
		{
			var et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
			var items = (from t in c.gameObject.InTree<Transform>(false).FirstOrDefault(t => t != c.transform && t.name == name)?.children ?? new List<Transform>()
				where et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et)
				select et == typeof(GameObject) ? t.gameObject : (object)(t.gameObject.components.FirstOrDefault(et.IsInstanceOfType) ?? AttachFilled(t.gameObject, et, 0))).ToList();
			var list = ft.IsArray ? Array.CreateInstance(et, items.Count) : (System.Collections.IList)Activator.CreateInstance(ft);
			for (int i = 0; i < items.Count; i++) if (list is Array a) a.SetValue(items[i], i); else list.Add(items[i]);
			return list;
		}

		internal static GameObject MakeAsset(string name) => new GameObject(name, true) { placeholder = true };

		// ---- lifecycle ----
		internal static void SyncTree(GameObject go)
		{
			if (suspend > 0 || !go.Live) return;
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
			foreach (var child in go.transform.children.ToArray()) SyncTree(child.gameObject);
		}

		internal static void Sync(MonoBehaviour mb)
		{
			if (suspend > 0) return;
			bool active = !mb.destroyed && mb.gameObject.Live && mb.gameObject.activeInHierarchy;
			if (active && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); active = !mb.destroyed && mb.gameObject.activeInHierarchy; }
			bool want = active && mb.enabled;
			if (want && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
			else if (!want && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
			if (!active) StopCoroutines(mb, null);
		}

		static void StartIfNew(MonoBehaviour mb)
		{
			if (mb.started || !mb.onEnabled || mb.destroyed) return;
			mb.started = true;
			Call(mb, "Start");
		}

		static void Each(string message)
		{
			foreach (var mb in behaviours.ToArray())
			{
				StartIfNew(mb);
				if (mb.onEnabled && !mb.destroyed) Call(mb, message);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, int args = 0)
		{
			if (methods.TryGetValue((type, name, args), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			return methods[(type, name, args)] = m;
		}

		// Calls a message method by name (private too); an IEnumerator result runs as a coroutine.
		internal static bool Call(MonoBehaviour mb, string name, params object[] args)
		{
			var m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null) return false;
			try
			{
				if (m.Invoke(mb, args.Length == 0 ? null : args) is IEnumerator e) StartCoroutine(mb, e);
			}
			catch (Exception ex) { LogException(ex is TargetInvocationException t ? t.InnerException : ex, mb, name); }
			return true;
		}

		internal static void LogException(Exception ex, MonoBehaviour mb, string where) =>
			Console.Error.WriteLine("Exception in " + (mb != null ? mb.GetType().Name + "." : "") + where + ": " + ex);

		// ---- destroy ----
		internal static void QueueDestroy(Object obj, double due) => destroys.Add((obj, due));

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			// A Transform passed here is left as it is, without the error Unity logs when a
			// Transform is destroyed.
			if (obj is GameObject go)
			{
				go.transform.parent?.children.Remove(go.transform);
				var tree = go.InTree<Component>(false).ToList();
				foreach (var mb in tree.OfType<MonoBehaviour>()) if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
				foreach (var mb in tree.OfType<MonoBehaviour>()) if (mb.awoken) { mb.awoken = false; Call(mb, "OnDestroy"); }
				foreach (var c in tree) { c.destroyed = true; c.gameObject.destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
				objects.RemoveAll(o => o.destroyed);
			}
			else if (obj is Component c && !(c is Transform))
			{
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour mb)
				{
					if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
					if (mb.awoken) { mb.awoken = false; Call(mb, "OnDestroy"); }
					Forget(mb);
				}
				c.destroyed = true;
			}
			else if (!(obj is Component)) obj.destroyed = true;
		}

		static void Forget(MonoBehaviour mb)
		{
			behaviours.Remove(mb);
			StopCoroutines(mb, null);
			invokes.RemoveAll(i => i.mb == (object)mb);
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original)
		{
			if (!(original is GameObject) && !(original is Component)) return original.ShallowCopy();
			var from = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy;
			suspend++;
			try
			{
				copy = CopyTree(from, null, map);
				copy.name = from.name + "(Clone)";
				// Only the root's position is taken in world space, while its rotation and scale
				// come over as the original's local values; Unity's Instantiate gives the clone
				// the original's world position and rotation.
				copy.transform.localPosition = from.transform.position;
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			}
			finally { suspend--; }
			SyncTree(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(from.name) { active = from.active, tag = from.tag, placeholder = from.placeholder };
			map[from] = go;
			map[from.transform] = go.transform;
			go.transform.SetParent(parent, false);
			go.transform.localPosition = from.transform.localPosition;
			go.transform.localRotation = from.transform.localRotation;
			go.transform.localScale = from.transform.localScale;
			foreach (var c in from.components)
				if (!(c is Transform) && !c.destroyed) map[c] = NewComponent(go, c.GetType());
			foreach (var child in from.transform.children) CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>
		/// Every instance field is copied, including private fields without SerializeField and
		/// fields marked NonSerialized, though delegate fields are skipped, and values of plain
		/// classes stay shared with the original; Unity copies only serialized fields, each
		/// serializable class by value, so in a Unity clone the other fields start at their
		/// defaults.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a)
			{
				var copy = (Array)a.Clone();
				if (a.Rank == 1) for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in list) copy.Add(Remap(x, map));
				return copy;
			}
			return v;
		}

		// ---- coroutines and timers ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (mb.destroyed || !mb.gameObject.Live || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { routine = routine, owner = mb };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.stepped = FrameCount;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception ex) { LogException(ex, co.owner, "coroutine"); more = false; }
			if (!more || co.done) { co.done = true; coroutines.Remove(co); return; }
			object w = co.routine.Current;
			if (w is IEnumerator nested) w = StartCoroutine(co.owner, nested);
			if (w is WaitForSeconds s) co.until = Time.now + s.seconds - 1e-6;
			co.wait = w;
		}

		// phase 0: after FixedUpdate, 1: after Update, 2: end of frame
		static void RunCoroutines(int phase)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done || (phase < 2 && co.stepped == FrameCount)) continue;
				bool ready = co.wait switch
				{
					WaitForEndOfFrame _ => phase == 2,
					WaitForFixedUpdate _ => phase == 0,
					WaitForSeconds _ => phase == 1 && Time.now >= co.until,
					WWW w => phase == 1 && w.isDone,
					AsyncOperation op => phase == 1 && op.isDone,
					Coroutine c => phase == 1 && c.done,
					_ => phase == 1,
				};
				if (ready) Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine, string method = null)
		{
			foreach (var co in coroutines.Where(c => c.owner == (object)mb && (routine == null || c.routine == routine) && (method == null || c.routine.GetType().Name.StartsWith("<" + method + ">"))).ToArray())
			{
				co.done = true;
				coroutines.Remove(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time) => invokes.Add((mb, name, Time.now + time - 1e-6));

		// ---- scenes ----
		internal static bool RequestLoad(string name, AsyncOperation op)
		{
			if (!scenes.ContainsKey(name)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered"); return false; }
			loads.Add((name, op));
			return true;
		}

		static void Build(string name, AsyncOperation op)
		{
			if (op == null)
			{
				foreach (var go in LiveObjects()) if (go.transform.parent == null && !go.keep) DestroyNow(go);
				LoadedLevel = name;
			}
			var made = new List<(SceneObject so, GameObject go)>();
			suspend++;
			try
			{
				foreach (var so in scenes[name]) Create(so, null, made);
				foreach (var (so, go) in made)
					foreach (var c in go.components.ToArray())
						foreach (var v in so.Values)
						{
							var f = c.GetType().GetField(v.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
							f?.SetValue(c, v.Value is Func<Component, object> make ? make(c) : Link(v.Value, f.FieldType, made));
						}
				foreach (var (so, go) in made) foreach (var c in go.components.ToArray()) if (!(c is Transform)) Fill(c, 1, so.Values);
			}
			finally { suspend--; }
			foreach (var (so, go) in made) if (go.transform.parent == null) SyncTree(go);
			if (op != null) op.isDone = true;
		}

		static void Create(SceneObject so, Transform parent, List<(SceneObject, GameObject)> made)
		{
			var go = new GameObject(so.Name) { tag = so.Tag ?? "Untagged", active = so.Active, keep = so.Keep };
			go.transform.SetParent(parent, false);
			made.Add((so, go));
			foreach (var child in so.Children) Create(child, go.transform, made);
			foreach (var type in so.Components) if (type != typeof(Transform)) AttachFilled(go, type, 0);
		}

		// A name (names, for an array) given as the value of a reference field points at the scene's object of that name.
		static object Link(object v, Type ft, List<(SceneObject so, GameObject go)> made)
		{
			if (ft.IsArray && v is string[] names)
			{
				var a = Array.CreateInstance(ft.GetElementType(), names.Length);
				for (int i = 0; i < names.Length; i++) a.SetValue(Link(names[i], ft.GetElementType(), made), i);
				return a;
			}
			if (!(v is string name) || ft == typeof(string)) return v;
			var go = made.First(m => m.go.name == name).go;
			return ft == typeof(GameObject) ? go : go.components.FirstOrDefault(ft.IsInstanceOfType) ?? AttachFilled(go, ft, 0);
		}
	}
}
