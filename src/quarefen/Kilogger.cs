// The in-house logger: one static entry per level, written to the console through the engine's log.
// It is global because many files call it bare, with no framework import.
public static class Kilogger
{
    public static void Debug(object message) => UnityEngine.Debug.Log("[DEBUG] " + message);

    public static void Info(object message) => UnityEngine.Debug.Log("[INFO] " + message);

    public static void Warn(object message) => UnityEngine.Debug.LogWarning(message);

    public static void Error(object message) => UnityEngine.Debug.LogError(message);

    public static void Fatal(object message) => UnityEngine.Debug.LogError("[FATAL] " + message);
}
