// Stand-in for the Unity engine: the position, rotation and hierarchy of an object.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// World position and rotation are built up the parent chain from the local values; unlike Unity,
/// the parents' localScale is never applied, so a child of a scaled object sits at its unscaled
/// offset.
/// </summary>
public enum Space { World, Self }

public class Transform : Component, IEnumerable
{
    Transform _parent;
    readonly List<Transform> _children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = new(1, 1, 1);

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
        set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
    }

    public Quaternion rotation
    {
        get => _parent == null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    // Setting the parent keeps the world position and rotation.
    public Transform parent
    {
        get => _parent;
        set
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Attach(value);
            position = p;
            rotation = r;
        }
    }

    internal void Attach(Transform parent)
    {
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
    }

    public void Rotate(Vector3 axis, float angle, Space relativeTo)
    {
        if (relativeTo == Space.World) rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        else localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    // Moves along the object's own axes.
    public void Translate(Vector3 translation) => position += rotation * translation;

    // The direct children only.
    public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
}
