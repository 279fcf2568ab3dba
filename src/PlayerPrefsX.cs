using UnityEngine;
using System;

/// <summary>
/// Bools and arrays kept in PlayerPrefs: a bool as int 1/0, an int array as comma-separated numbers, a string array
/// as lines. A missing key reads as the default or an empty array.
/// </summary>
public class PlayerPrefsX
{
	public static void SetBool(string name, bool value)
	{
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}

	public static bool GetBool(string name, bool defaultValue = false)
	{
		return PlayerPrefs.GetInt(name, defaultValue ? 1 : 0) == 1;
	}

	public static void SetIntArray(string key, int[] intArray)
	{
		PlayerPrefs.SetString(key, string.Join(",", intArray));
	}

	public static int[] GetIntArray(string key)
	{
		return Array.ConvertAll(GetStringArray(key, ','), int.Parse);
	}

	public static void SetStringArray(string key, string[] stringArray)
	{
		PlayerPrefs.SetString(key, string.Join("\n", stringArray));
	}

	public static string[] GetStringArray(string key)
	{
		return GetStringArray(key, '\n');
	}

	private static string[] GetStringArray(string key, char separator)
	{
		string value = PlayerPrefs.GetString(key, string.Empty);
		return value.Length == 0 ? new string[0] : value.Split(separator);
	}
}
