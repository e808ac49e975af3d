// Stand-in for the Unity engine: vectors, rotations and the maths helpers that the scripts call.
using System;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 up => new(0, 1, 0);
    public static Vector3 right => new(1, 0, 0);
    internal static Vector3 forward => new(0, 0, 1);

    internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => Normalize(this);

    public static Vector3 Normalize(Vector3 value)
    {
        float length = value.magnitude;
        return length > 1e-5f ? value * (1f / length) : default;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;

    internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    // Turns current toward target by at most maxRadiansDelta, and its length by at most
    // maxMagnitudeDelta.
    public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
    {
        Vector3 from = current.normalized, to = target.normalized;
        float cos = Math.Clamp(Dot(from, to), -1f, 1f);
        Vector3 direction = to;
        if (MathF.Acos(cos) > maxRadiansDelta)
        {
            // The unit vector at right angles to from, in the plane toward to; around up when
            // the two are opposite.
            Vector3 side = (to - from * cos).normalized;
            if (side.sqrMagnitude == 0f) side = Cross(up, from).normalized;
            direction = from * MathF.Cos(maxRadiansDelta) + side * MathF.Sin(maxRadiansDelta);
        }
        float length = current.magnitude;
        return direction * (length + Math.Clamp(target.magnitude - length, -maxMagnitudeDelta, maxMagnitudeDelta));
    }

    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 operator *(float d, Vector2 a) => new(a.x * d, a.y * d);
}

public struct Quaternion
{
    internal float x, y, z, w;

    internal Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new(0, 0, 0, 1);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        float half = angle * Mathf.Deg2Rad / 2;
        Vector3 v = axis.normalized * MathF.Sin(half);
        return new(v.x, v.y, v.z, MathF.Cos(half));
    }

    // Degrees, applied around z, then x, then y.
    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion LookRotation(Vector3 forward)
    {
        Vector3 f = forward.normalized;
        return Euler(-MathF.Asin(f.y) / Mathf.Deg2Rad, MathF.Atan2(f.x, f.z) / Mathf.Deg2Rad, 0);
    }

    internal static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public struct Color
{
    internal float r, g, b, a;

    public static Color red => new() { r = 1, a = 1 };
}

public static class Mathf
{
    internal const float Deg2Rad = MathF.PI / 180;

    /// <summary>
    /// Math.Clamp throws when min is above max; Unity's Mathf.Clamp never throws and returns min
    /// for a value below min, else max for a value above max.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Sin(float f) => MathF.Sin(f);
}

public static class Random
{
    static readonly System.Random _source = new();

    // Both bounds can come out.
    public static float Range(float minInclusive, float maxInclusive) =>
        minInclusive + (maxInclusive - minInclusive) * _source.Next((1 << 24) + 1) / (1 << 24);

    // The upper bound never comes out.
    public static int Range(int minInclusive, int maxExclusive) => _source.Next(minInclusive, maxExclusive);
}
