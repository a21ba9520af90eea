// Stand-in for the tween library: tweens, sequences and Transform shortcuts, advanced by
// Engine.Frame. Easing is linear except SetEase(AnimationCurve).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening;

public delegate void TweenCallback();
public delegate T DOGetter<out T>();
public delegate void DOSetter<in T>(T pNewValue);

public enum Ease { Linear, InCubic, InOutBack, InOutFlash, OutBack, OutQuart, OutQuad }

public enum PathType { Linear, CatmullRom }

public class Tween {
    internal const float E = 1e-4f;
    internal UnityEngine.Object target;
    internal float dur, delay;
    internal int n;
    internal int loops = 1;
    internal AnimationCurve curve;
    internal TweenCallback done;
    internal bool started, killed, nested;
    internal Action init;
    internal Action<float> apply;

    internal Tween() => DOTween.tweens.Add(this);

    /// <summary>Stops the tween where it is, without OnComplete.</summary>
    public void Kill() => killed = true;

    // Moves to time t after creation; true once finished (or its target is destroyed).
    internal virtual bool Goto(float t) {
        if (target is not null && !target) return true;
        if (t + E < delay) return false;
        if (!started) { started = true; init(); }
        float p = t - delay;
        int k = dur <= 0 ? 0 : (int)((p + E) / dur);
        bool end = dur <= 0 || loops >= 0 && k >= loops;
        float f = end ? 1 : Math.Clamp((p - k * dur) / dur, 0, 1);
        apply(curve != null ? curve.Evaluate(f) : f);
        if (end) done?.Invoke();
        return end;
    }
}

public sealed class Tweener : Tween {
    internal Tweener(UnityEngine.Object target, float duration, Action init, Action<float> apply) {
        this.target = target;
        dur = duration;
        this.init = init;
        this.apply = apply;
    }
}

public sealed class Sequence : Tween {
    readonly List<(Tween t, float at)> items = new();
    float last, end;

    /// <summary>Starts after everything already in the sequence.</summary>
    public Sequence Append(Tween t) {
        last = end;
        return Join(t);
    }

    /// <summary>Starts together with the last appended tween.</summary>
    public Sequence Join(Tween t) {
        t.nested = true;
        items.Add((t, last));
        end = Math.Max(end, last + t.delay + t.dur * Math.Max(1, t.loops));
        return this;
    }

    public Sequence Play() => this;

    internal override bool Goto(float t) {
        if (t + E < delay) return false;
        bool fin = true;
        foreach (var (x, at) in items) {
            if (x.killed) continue;
            float lt = t - delay - at;
            if (lt + E >= 0 && x.Goto(lt)) x.killed = true;
            else fin = false;
        }
        if (fin) done?.Invoke();
        return fin;
    }
}

public static class DOTween {
    internal static List<Tween> tweens = new();

    // Advances every free tween by one frame (n / 30f keeps the times exact, e.g. 0.1 after 3).
    internal static void Run() {
        foreach (var t in tweens.ToArray()) {
            if (t.killed || t.nested) continue;
            // Each call moves every tween by a fixed 1/30 s, while DOTween advances by the frame's
            // real time.
            try { t.killed = t.Goto(++t.n / 30f); } catch (Exception x) { Engine.Err(x); t.killed = true; }
        }
        tweens.RemoveAll(t => t.killed);
    }

    internal static float L(float a, float b, float f) => a + (b - a) * f;

    public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
        float a = 0;
        return new Tweener(null, duration, () => a = getter(), f => setter(L(a, endValue, f)));
    }

    public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
        int a = 0;
        return new Tweener(null, duration, () => a = getter(), f => setter((int)Math.Round(L(a, endValue, f))));
    }

    public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
        Color a = default, b = endValue;
        return new Tweener(null, duration, () => a = getter(), f => setter(new Color(L(a.r, b.r, f), L(a.g, b.g, f), L(a.b, b.b, f), L(a.a, b.a, f))));
    }

    public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) {
        float a = 0;
        return new Tweener(null, duration, () => a = getter().a, f => {
            var c = getter();
            c.a = L(a, endValue, f);
            setter(c);
        });
    }

    public static Sequence Sequence() => new Sequence();
}

public static class TweenSettingsExtensions {
    /// <summary>
    /// The Ease is ignored, so the tween stays linear; DOTween applies the named easing, and uses
    /// OutQuad when none is set.
    /// </summary>
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.curve = null; return t; }
    /// <summary>
    /// Amplitude and period are ignored as well; DOTween uses them for Elastic and Flash eases.
    /// </summary>
    public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { t.curve = null; return t; }
    public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
    /// <summary>-1 loops for ever; each loop restarts from the start value.</summary>
    public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.done = action; return t; }
}

public static class ShortcutExtensions {
    // Tweens the axes in mask (1 x, 2 y, 4 z) of a Vector3 property from its start value to end.
    static Tweener V(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d, int mask = 7) {
        Vector3 a = default;
        return new Tweener(t, d, () => a = get(), f => {
            Vector3 c = get(), v = a + (end - a) * f;
            set(new Vector3((mask & 1) != 0 ? v.x : c.x, (mask & 2) != 0 ? v.y : c.y, (mask & 4) != 0 ? v.z : c.z));
        });
    }

    static Tweener Move(Transform t, Vector3 end, float d, int mask) => V(t, () => t.position, v => t.position = v, end, d, mask);
    static Tweener LocalMove(Transform t, Vector3 end, float d, int mask) => V(t, () => t.localPosition, v => t.localPosition = v, end, d, mask);

    public static Tweener DOMoveX(this Transform t, float endValue, float duration) => Move(t, new Vector3(endValue, 0, 0), duration, 1);
    public static Tweener DOMoveY(this Transform t, float endValue, float duration) => Move(t, new Vector3(0, endValue, 0), duration, 2);
    public static Tweener DOMoveZ(this Transform t, float endValue, float duration) => Move(t, new Vector3(0, 0, endValue), duration, 4);
    public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) => LocalMove(t, endValue, duration, 7);
    public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) => LocalMove(t, new Vector3(endValue, 0, 0), duration, 1);
    public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) => LocalMove(t, new Vector3(0, endValue, 0), duration, 2);
    public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) => V(t, () => t.localScale, v => t.localScale = v, endValue, duration);
    public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(Vector3.one * endValue, duration);
    public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) => V(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration);
    public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration) => V(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration);

    /// <summary>World position from the start through the waypoints, straight segments.</summary>
    public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear) {
        // pathType is ignored, so CatmullRom also moves along straight segments, unlike DOTween,
        // which curves through the waypoints.
        var p = new Vector3[path.Length + 1];
        path.CopyTo(p, 1);
        return new Tweener(t, duration, () => p[0] = t.position, f => {
            float x = Math.Clamp(f, 0, 1) * path.Length;
            int i = Math.Min((int)x, path.Length - 1);
            t.position = p[i] + (p[i + 1] - p[i]) * (x - i);
        });
    }

    /// <summary>Scale swings out by punch and back to its start.</summary>
    public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration) {
        Vector3 a = default;
        // One sine swing out and back; DOTween's punch vibrates back and forth several times, set
        // by vibrato and elasticity.
        return new Tweener(t, duration, () => a = t.localScale, f => t.localScale = a + punch * (f >= 1 ? 0 : MathF.Sin(MathF.PI * f)));
    }

    /// <summary>Kills the tweens on this transform; returns how many.</summary>
    public static int DOKill(this Transform t) {
        int n = 0;
        foreach (var x in DOTween.tweens)
            if (!x.killed && ReferenceEquals(x.target, t)) { x.killed = true; n++; }
        return n;
    }
}
