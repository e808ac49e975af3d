// Stand-in for the Unity engine: objects, components, scripts, their messages and coroutines.
// Written from what the game's scripts call; it does the engine's work plainly, with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class Object
{
    public string name;
    internal bool destroyed;

    // A destroyed object compares equal to null; the ?? operator still sees the reference.
    public static bool operator ==(Object a, Object b) =>
        a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        T clone = Clone(original, null);
        Transform transform = (clone as GameObject ?? ((Component)(Object)clone).gameObject).transform;
        transform.position = position;
        transform.rotation = rotation;
        return clone;
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

    // Copies the whole hierarchy with its components and field values, then points every field
    // that referred into the original at the matching part of the clone.
    static T Clone<T>(T original, Transform parent) where T : Object
    {
        GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        source.CloneTree(parent, map).name = source.name + "(Clone)";
        foreach (Component component in map.Values.OfType<Component>())
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object inClone))
                    {
                        field.SetValue(component, inClone);
                    }
                }
            }
        }
        return (T)map[original];
    }

    // Takes effect at the end of the frame, or t seconds later.
    public static void Destroy(Object obj, float t = 0f)
    {
        if (obj is not null)
        {
            Engine.doomed.Add((obj, Engine.clock + t));
        }
    }

    internal virtual void Kill() => destroyed = true;
}

public class GameObject : Object
{
    // The live objects of the scene; prefabs are not among them.
    internal static readonly List<GameObject> scene = new();
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        scene.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// No Awake or OnEnable is sent as a script is added, unlike Unity, which sends them at once;
    /// the engine here sends Start before the first Update.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public void SetActive(bool value) => activeSelf = value;

    public static GameObject Find(string name) => scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
    {
        var clone = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
        map[this] = clone;
        map[transform] = clone.transform;
        clone.transform.Attach(parent);
        clone.transform.localPosition = transform.localPosition;
        clone.transform.localRotation = transform.localRotation;
        clone.transform.localScale = transform.localScale;
        foreach (Component component in components.Skip(1))
        {
            Component copy = component.Copy();
            copy.gameObject = clone;
            clone.components.Add(copy);
            map[component] = copy;
        }
        foreach (Transform child in transform)
        {
            child.gameObject.CloneTree(clone.transform, map);
        }
        return clone;
    }

    internal override void Kill()
    {
        if (destroyed) return;
        base.Kill();
        scene.Remove(this);
        components.ForEach(c => c.destroyed = true);
        foreach (Transform child in transform)
        {
            child.gameObject.Kill();
        }
        transform.Attach(null);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal virtual Component Copy() => (Component)MemberwiseClone();

    internal override void Kill()
    {
        base.Kill();
        gameObject.components.Remove(this);
    }
}

public class MonoBehaviour : Component
{
    internal bool started;
    List<(IEnumerator routine, double resume)> _routines = new();

    internal override Component Copy()
    {
        var copy = (MonoBehaviour)base.Copy();
        copy.started = false;
        copy._routines = new();
        return copy;
    }

    // Runs up to the first yield at once; WaitForSeconds counts game time.
    public void StartCoroutine(IEnumerator routine)
    {
        // Unlike Unity, this returns no Coroutine, and a routine started in Update that yields
        // null is resumed later in the same Engine.Frame, where Unity waits for the next frame.
        Engine.Guard(() =>
        {
            if (routine.MoveNext())
            {
                _routines.Add((routine, Engine.clock + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
            }
        });
    }

    /// <summary>
    /// Only scripts on active objects are resumed, so a deactivated object's routines wait and go
    /// on once it is active again; Unity stops them when the object is deactivated.
    /// </summary>
    internal void ResumeCoroutines()
    {
        foreach (var entry in _routines.ToList())
        {
            if (entry.resume <= Engine.clock + 1e-6)
            {
                _routines.Remove(entry);
                StartCoroutine(entry.routine);
            }
        }
    }

    // Messages such as Start, Update and OnTriggerEnter are private methods found by name.
    internal void Send(string message, params object[] args)
    {
        MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Engine.Guard(() => method?.Invoke(this, args));
    }
}
