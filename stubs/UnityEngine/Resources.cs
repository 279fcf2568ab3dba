// Stand-in for UnityEngine.Resources and TextAsset: text assets are files under Engine.ResourcesPath
// (<path>.txt/.json/.bytes); audio and textures are blank; anything else is a blank prefab asset (placeholder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance;
			var name = Path.GetFileName(path);
			// Audio, textures and sprites come back blank for any path, even one with no asset
			// behind it, where Unity returns null when nothing is at the path.
			if (typeof(AudioClip).IsAssignableFrom(type)) return new AudioClip { name = name };
			if (typeof(Texture).IsAssignableFrom(type)) return new Texture2D(1, 1, TextureFormat.RGB24, false) { name = name };
			if (typeof(Sprite).IsAssignableFrom(type)) return new Sprite { name = name };
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (var ext in new[] { ".txt", ".json", ".bytes", "" })
				{
					var file = Path.Combine(Engine.ResourcesPath, path + ext);
					if (File.Exists(file)) return new TextAsset { name = name, text = File.ReadAllText(file) };
				}
			if (!type.IsAssignableFrom(typeof(GameObject))) return null;
			if (!prefabs.TryGetValue(path, out var asset) || !asset) prefabs[path] = asset = Engine.MakeAsset(name);
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
		internal static void Forget() => prefabs.Clear();
	}
}
