// Stand-in for the Unity engine: the host's part, which the start drives. It loads a scene built in
// code, takes the input of each frame and advances frames with a fixed time step.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    public const float FrameTime = 0.02f;
    internal static double clock, levelStart;
    internal static int activeScene;
    internal static int? sceneToLoad;
    internal static readonly List<(Object obj, double at)> doomed = new();
    static readonly List<Action> _scenes = new();

    // The live objects of the scene.
    public static IEnumerable<GameObject> Objects => GameObject.scene.ToList();

    // Registers the scenes by build index and loads the first.
    public static void Start(params Action[] scenes)
    {
        _scenes.Clear();
        _scenes.AddRange(scenes);
        Load(0);
    }

    // Takes a built object and its children out of the scene, to be used as a prefab.
    public static void Prefab(GameObject root)
    {
        GameObject.scene.Remove(root);
        foreach (Transform child in root.transform) Prefab(child.gameObject);
    }

    public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;

    // The button or key is down in the next frame only.
    public static void Press(string buttonName) => Input.down.Add(buttonName);

    public static void Frame()
    {
        clock += FrameTime;
        Time.deltaTime = FrameTime;
        StartScripts();
        Physics.Simulate(FrameTime);
        foreach (MonoBehaviour script in Live<MonoBehaviour>().Where(s => s.started).ToList())
        {
            if (!script.destroyed) script.Send("Update");
        }
        foreach (MonoBehaviour script in Live<MonoBehaviour>().ToList()) script.ResumeCoroutines();
        Input.down.Clear();
        foreach (var entry in doomed.Where(d => d.at <= clock + 1e-6).ToList())
        {
            doomed.Remove(entry);
            entry.obj.Kill();
        }
        if (sceneToLoad is int index)
        {
            sceneToLoad = null;
            Load(index);
        }
    }

    static void Load(int index)
    {
        GameObject.scene.ToList().ForEach(o => o.Kill());
        doomed.Clear();
        levelStart = clock;
        activeScene = index;
        _scenes[index]();
        StartScripts();
    }

    // Start runs once, before a script's first Update.
    static void StartScripts()
    {
        foreach (MonoBehaviour script in Live<MonoBehaviour>().Where(s => !s.started).ToList())
        {
            script.started = true;
            script.Send("Start");
        }
    }

    // The components of the active objects in the scene.
    internal static IEnumerable<T> Live<T>() =>
        GameObject.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

    internal static void Send(GameObject target, string message, object argument)
    {
        foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToList()) script.Send(message, argument);
    }

    // An exception in a script is written out and the game goes on.
    internal static void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Exception cause = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
            Console.WriteLine($"exception: {cause.GetType().Name}: {cause.Message}");
        }
    }
}
