// Stand-in for the Unity engine: time, input, the cursor, the log, animators, sound, the camera,
// UI text and scene loading. Nothing is drawn, played or animated; sounds and logs are written as
// lines.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float timeSinceLevelLoad => (float)(Engine.clock - Engine.levelStart);
}

public enum KeyCode { Space, Escape }

public static class Input
{
    internal static readonly Dictionary<string, float> axes = new();
    internal static readonly HashSet<string> down = new();

    public static float GetAxisRaw(string axisName) => axes.GetValueOrDefault(axisName);
    public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
}

public enum CursorLockMode { None, Locked }

public static class Cursor
{
    public static CursorLockMode lockState;
    public static bool visible = true;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine("log: " + message);
    public static void LogError(object message) => Console.WriteLine("error: " + message);
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
}

// Keeps what it is given; no animation plays.
public class Animator : Component
{
    public float speed = 1f;
    internal List<string> triggers = new();
    internal Dictionary<string, bool> bools = new();

    public void SetTrigger(string name) => triggers.Add(name);
    public void SetBool(string name, bool value) => bools[name] = value;

    internal override Component Copy()
    {
        var copy = (Animator)base.Copy();
        copy.triggers = new(triggers);
        copy.bools = new(bools);
        return copy;
    }
}

public class AudioClip : Object { }

public static class AudioSource
{
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) =>
        Console.WriteLine($"sound: {clip.name} at {position}");
}

public class Camera : Component
{
    const float FieldOfView = 60f, Aspect = 16f / 9f;

    // x and y run from 0 to 1 across the view.
    public Ray ViewportPointToRay(Vector3 position)
    {
        float tan = MathF.Tan(FieldOfView * Mathf.Deg2Rad / 2) * 2;
        return new Ray(transform.position,
            transform.forward + transform.right * ((position.x - 0.5f) * tan * Aspect) + transform.up * ((position.y - 0.5f) * tan));
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}
