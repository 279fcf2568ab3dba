/*
 * Thin static gate over Unity's Debug logging: each method forwards its message, and the optional
 * context object, to Debug.Log, LogWarning or LogError only when isUnityEditor or the flag for
 * that level is true.
 */
using UnityEngine;

/// <summary>
/// Debug logger
/// </summary>
public class LogUtil : MonoBehaviour
{
    /// <summary>
    /// One switch per level; while a level's flag and isUnityEditor are both false, calls at that
    /// level are dropped.
    /// </summary>
    private static bool enableInfo = false;
    private static bool enableWarning = false;
    private static bool enableError = false;
    private static bool isUnityEditor = false;

    public static void Info(object message)
    {
        if (isUnityEditor || enableInfo)
        {
            Debug.Log(message);
        }
    }

    public static void Info(object message, Object context)
    {
        if (isUnityEditor || enableInfo)
        {
            Debug.Log(message, context);
        }
    }

    public static void Warning(object message)
    {
        if (isUnityEditor || enableWarning)
        {
            Debug.LogWarning(message);
        }
    }

    public static void Warning(object message, Object context)
    {
        if (isUnityEditor || enableWarning)
        {
            Debug.LogWarning(message, context);
        }
    }

    public static void Error(object message)
    {
        if (isUnityEditor || enableError)
        {
            Debug.LogError(message);
        }
    }

    public static void Error(object message, Object context)
    {
        if (isUnityEditor || enableError)
        {
            Debug.LogError(message, context);
        }
    }
}
