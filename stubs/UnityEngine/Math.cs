// Stand-in for the engine's value types and math helpers: vectors, colours, Euler-only
// quaternions, Mathf, Random, piecewise-linear AnimationCurve and Bounds.
using System;

namespace UnityEngine;

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 right => new Vector2(1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    public static Vector2 operator *(float f, Vector2 a) => a * f;
    public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y) : this(x, y, 0) { }
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator *(float f, Vector3 a) => a * f;
    public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
    // Component-wise a / b, with 0 where b is 0 (a zero parent scale).
    internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));
    static float D(float a, float b) => b == 0 ? 0 : a / b;
}

public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b) : this(r, g, b, 1) { }
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1);
    public static Color grey => new Color(.5f, .5f, .5f);
}

/// <summary>Keeps only Euler angles; nothing rotates positions.</summary>
public struct Quaternion {
    public Vector3 eulerAngles;
    public static Quaternion identity => default;
}

public static class Mathf {
    public const float PI = MathF.PI;
    public static float Abs(float f) => Math.Abs(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Sin(float f) => MathF.Sin(f);
    public static float SmoothStep(float from, float to, float t) {
        t = Clamp01(t);
        t = -2 * t * t * t + 3 * t * t;
        return to * t + from * (1 - t);
    }
}

public static class Random {
    static readonly System.Random r = new System.Random();
    /// <summary>
    /// NextDouble never returns 1, so this stub gives values in [0, 1), and Range(float) also never
    /// reaches max. Unity's Random.value and float Range can both return their upper end.
    /// </summary>
    public static float value => (float)r.NextDouble();
    public static int Range(int min, int max) => max <= min ? min : r.Next(min, max);
    public static float Range(float min, float max) => min + (max - min) * value;
}

public struct Keyframe {
    internal float time, value;
    public Keyframe(float time, float value) { this.time = time; this.value = value; }
}

public class AnimationCurve {
    readonly Keyframe[] k;
    public AnimationCurve(params Keyframe[] keys) {
        k = (Keyframe[])keys.Clone();
        Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
    }
    /// <summary>
    /// This stub joins keys with straight lines and has no tangents. Unity interpolates between
    /// keys with Hermite curves, so a value read between two keys can differ.
    /// </summary>
    public float Evaluate(float t) {
        if (k.Length == 0) return 0;
        if (t <= k[0].time) return k[0].value;
        for (int i = 1; i < k.Length; i++)
            if (t <= k[i].time) {
                float d = k[i].time - k[i - 1].time;
                return d <= 0 ? k[i].value : k[i - 1].value + (k[i].value - k[i - 1].value) * (t - k[i - 1].time) / d;
            }
        return k[^1].value;
    }
}

public struct Bounds {
    public Vector3 center, size;
}
