// Stand-in for UnityEngine.PlayerPrefs: kept in memory, saved on each change to
// <persistentDataPath>/playerprefs.json and read back from there when first used.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string file;

		static Dictionary<string, string> Prefs
		{
			get
			{
				var path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (prefs == null || path != file)
				{
					file = path;
					prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(prefs));
		}

		/// <summary>
		/// Each value is stored with a two-character kind prefix ("i:" or "s:"), so reading a key
		/// through the other kind gives the default value.
		/// </summary>
		static string Get(string key, string kind) => Prefs.TryGetValue(key, out var v) && v.StartsWith(kind) ? v.Substring(2) : null;
		static void Set(string key, string value) { Prefs[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue) => Get(key, "i:") is string v ? int.Parse(v) : defaultValue;
		public static string GetString(string key, string defaultValue) => Get(key, "s:") ?? defaultValue;
		public static void SetInt(string key, int value) => Set(key, "i:" + value);
		public static void SetString(string key, string value) => Set(key, "s:" + value);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll()
		{
			Prefs.Clear();
			if (File.Exists(file)) File.Delete(file);
		}

		internal static void Forget() { prefs = null; file = null; }
	}
}
