/*
 * Forwards to Unity's Debug log; the context overloads tie the message to an object in the
 * console.
 */
using UnityEngine;

public static class Logger
{
    public static void Log(string message) => Debug.Log(message);

    public static void Log(string message, Object context) => Debug.Log(message, context);

    public static void LogError(string message) => Debug.LogError(message);

    public static void LogError(string message, Object context) => Debug.LogError(message, context);
}
