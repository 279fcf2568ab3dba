// Stand-in for the rest of UnityEngine that the scripts touch: Application, Time, Debug, Input, Screen,
// Network, audio, animation, cameras, renderers, textures, colliders and physics (all plain or blank).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { Android }
	public enum SystemLanguage { ChineseTraditional, English }
	public enum KeyCode { E, Escape }
	public enum TextureFormat { RGB24 }

	public static class Application
	{
		public static string persistentDataPath => Engine.PersistentDataPath;
		public static string streamingAssetsPath => Engine.StreamingAssetsPath;
		/// <summary>
		/// Fixed at Android here; Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static void LoadLevel(string name) => Engine.RequestLoad(name, null);
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			var op = new AsyncOperation();
			return Engine.RequestLoad(levelName, op) ? op : null;
		}
		/// <summary>
		/// Only records the URL in Engine.OpenedUrls; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);
		public static void Quit() => Engine.QuitRequested = true;
	}

	public static class Time
	{
		internal static double now, real;
		public static float time => (float)now;
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime => Engine.Step;
		public static float timeScale { get; set; } = 1f;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void Log(object message, Object context) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogWarning(object message, Object context) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		public static void LogError(object message, Object context) => Console.Error.WriteLine("Error: " + message);
	}

	// No touches or mouse; the keys that the host holds (Engine.HoldKey): down on the first frame held, up on the frame after.
	public static class Input
	{
		internal static readonly Dictionary<KeyCode, int> Down = new Dictionary<KeyCode, int>(), Up = new Dictionary<KeyCode, int>();
		public static Vector3 mousePosition => Vector3.zero;
		public static int touchCount => 0;
		public static bool GetKey(KeyCode key) => Down.ContainsKey(key);
		public static bool GetKeyDown(KeyCode key) => Down.TryGetValue(key, out int frame) && frame == Engine.FrameCount;
		public static bool GetKeyUp(KeyCode key) => Up.TryGetValue(key, out int frame) && frame == Engine.FrameCount;
		public static bool GetMouseButtonDown(int button) => false;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1280 by 720 whatever the host, whereas Unity gives the real screen or window
		/// size.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public struct NetworkPlayer { public string ipAddress => "127.0.0.1"; }
	public static class Network { public static NetworkPlayer player => new NetworkPlayer(); }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		bool playing;
		int playFrame;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		/// <summary>
		/// Defaults to false here, while a Unity AudioSource starts with it true.
		/// </summary>
		public bool playOnAwake { get; set; }
		// The serialized volume, which an animation curve on "m_Volume" sets.
		float m_Volume = 1f;
		public float volume { get => m_Volume; set => m_Volume = value; }
		public float time { get; set; }
		// A blank clip lasts no time: unless looping it has stopped by the next frame.
		public bool isPlaying => playing && clip != null && (loop || Engine.FrameCount == playFrame);
		public void Play() { playing = true; playFrame = Engine.FrameCount; }
	}

	public class AnimationState { public float normalizedTime { get; set; } }
	public class AnimationClip : Object
	{
		internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();
		public bool legacy { get; set; }
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => curves.Add((relativePath, type, propertyName, curve));
		internal float length => curves.Count == 0 ? 0 : curves.Max(c => c.curve.length);
	}

	// A clip added with AddClip plays its curves over its length (the engine samples it each frame, after Update);
	// any other (blank) clip is recorded, and counts as playing only in the frame it started.
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		string current;
		int playFrame = -1;
		float started;
		AnimationClip Clip => current != null && clips.TryGetValue(current, out var c) && c.length > 0 ? c : null;
		/// <summary>
		/// Returns true even for a name with no clip, where Unity's Play returns false if the
		/// animation cannot be played.
		/// </summary>
		public bool Play(string animation)
		{
			current = animation;
			playFrame = Engine.FrameCount;
			started = Time.time;
			if (Clip != null) Engine.Animated.Add(this);
			return true;
		}
		/// <summary>
		/// Starts the animation at once rather than queuing it after the current one as Unity does.
		/// </summary>
		public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
		public bool IsPlaying(string name) => name == current && isPlaying;
		public bool isPlaying => current != null && (Clip != null ? Time.time - started < Clip.length : Engine.FrameCount == playFrame);
		public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState();
		public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;
		public void RemoveClip(string clipName) { states.Remove(clipName); clips.Remove(clipName); }
		// Sets each curve's value at the clip's time on the member it names ("localPosition.x": a part of a vector).
		public void Sample()
		{
			AnimationClip clip = Clip;
			if (clip == null || destroyed) { Engine.Animated.Remove(this); return; }
			float t = Math.Min(Time.time - started, clip.length);
			foreach (var (path, type, property, curve) in clip.curves)
			{
				GameObject target = string.IsNullOrEmpty(path) ? gameObject : transform.Find(path)?.gameObject;
				object c = target == null ? null : (object)target.components.FirstOrDefault(type.IsInstanceOfType);
				if (c != null) SetMember(c, property.Split('.'), 0, curve.Evaluate(t));
			}
			if (t >= clip.length) Engine.Animated.Remove(this);
		}
		static object SetMember(object o, string[] names, int i, float value)
		{
			const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			var f = o.GetType().GetField(names[i], all);
			var p = f == null ? o.GetType().GetProperty(names[i], all) : null;
			if (f == null && p == null) return o;
			object v = i == names.Length - 1 ? value : SetMember(f != null ? f.GetValue(o) : p.GetValue(o), names, i + 1, value);
			if (f != null) f.SetValue(o, v); else p.SetValue(o, v);
			return o;
		}
		public void Stop() => current = null;
	}

	public struct AnimatorStateInfo
	{
		internal bool settled;
		// A blank controller ends every state at once: after a frame it is "in" whatever state is asked for.
		public bool IsName(string name) => settled;
	}

	public class Animator : Behaviour
	{
		int changed = Engine.FrameCount;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { settled = Engine.FrameCount > changed };
		public bool IsInTransition(int layerIndex) => false;
		public void SetBool(string name, bool value) => changed = Engine.FrameCount;
		public void SetInteger(string name, int value) => changed = Engine.FrameCount;
		public void SetTrigger(string name) => changed = Engine.FrameCount;
	}

	public class Camera : Behaviour
	{
		public Ray ScreenPointToRay(Vector3 position) => new Ray(position);
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYGAAAAAEAAH2FzhVAAAAAElFTkSuQmCC");
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>
		/// Gives a copy of one fixed blank PNG whatever the size, since ReadPixels and Apply do
		/// nothing here.
		/// </summary>
		public byte[] EncodeToPNG() => (byte[])blankPng.Clone();
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
	}

	public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }
	public class Material : Object { public Texture mainTexture { get; set; } }

	public class Renderer : Component
	{
		Material mat;
		public bool enabled { get; set; } = true;
		public Material material { get => mat ??= new Material(); set => mat = value; }
	}

	public class Skybox : Behaviour { public Material material { get; set; } }

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
	}

	public class MeshFilter : Component { public Mesh mesh { get; set; } }
	public class ParticleEmitter : Component
	{
		public float minSize { get; set; }
		public float maxSize { get; set; }
	}

	public class Collider : Component { public bool enabled { get; set; } = true; }
	public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; }
	public class Collision { }
	public class RectOffset { public int bottom { get; set; } }

	// No geometry: a ray from the pointer hits the collider of the object that the pointer is on (Engine.Pointed), if any.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
		/// <summary>
		/// maxDistance and layerMask are ignored here; Unity filters hits by both.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			GameObject on = Engine.Pointed;
			Collider collider = on != null && on.activeInHierarchy ? on.components.OfType<Collider>().FirstOrDefault(c => !c.destroyed && c.enabled) : null;
			hitInfo = new RaycastHit { collider = collider, point = collider != null ? on.transform.position : Vector3.zero };
			return hitInfo.collider != null;
		}
	}
}
