// Stand-in for the engine's frame loop: the Engine driver that host/ and tests call (Reset,
// Frame, Focus), Time, coroutines with their yield instructions, and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static partial class Engine {
    internal const float Dt = 1f / 30;
    const float E = 1e-4f;
    internal static int frame;
    internal static List<Coroutine> cos = new();
    internal static List<Object> doomed = new();

    /// <summary>Drops every object (no messages), coroutine, tween, scene and pending load.</summary>
    public static void Reset() {
        foreach (var g in all) {
            g.dead = true;
            foreach (var c in g.comps) c.dead = true;
        }
        all.Clear();
        mbs.Clear();
        cos.Clear();
        doomed.Clear();
        DOTween.tweens.Clear();
        SceneManager.Reset();
        hold = frame = 0;
        Time.time = 0;
        Input.Clear();
        Input.mousePosition = default;
        Screen.SetResolution(1920, 1080, true);
        PlayerPrefs.Load();
    }

    /// <summary>Runs one frame of 1/30 s.</summary>
    public static void Frame() {
        Time.time = ++frame / 30f;
        foreach (var m in mbs.ToArray())
            if (m.live && !m.started) { m.started = true; Call(m, "Start"); }
        // This stub runs FixedUpdate exactly once per frame. Unity runs it zero or more times per
        // frame, in steps of fixedDeltaTime.
        Send("FixedUpdate");
        Send("Update");
        foreach (var c in cos.ToArray()) if (!c.done && c.f < frame && Ready(c)) Step(c);
        DOTween.Run();
        Send("LateUpdate");
        foreach (var c in cos.ToArray()) if (!c.done && c.w is WaitForEndOfFrame) Step(c);
        var d = doomed.ToArray();
        doomed.Clear();
        foreach (var o in d) Kill(o);
        cos.RemoveAll(c => c.done);
        all.RemoveAll(g => g.dead);
        mbs.RemoveAll(m => m.dead);
        Input.Clear();
        SceneManager.Tick();
    }

    /// <summary>OnApplicationFocus(focus) on every active, enabled behaviour.</summary>
    public static void Focus(bool focus) {
        foreach (var m in mbs.ToArray()) if (m.live) Call(m, "OnApplicationFocus", focus);
    }

    static void Send(string msg) {
        foreach (var m in mbs.ToArray()) if (m.live && m.started) Call(m, msg);
    }

    static bool Ready(Coroutine c) => c.w switch {
        WaitForSeconds => Time.time + E >= c.until,
        WaitForEndOfFrame => false,
        Coroutine k => k.done,
        AsyncOperation a => a.isDone,
        _ => true
    };

    internal static Coroutine StartCo(MonoBehaviour m, IEnumerator e) {
        if (!m.gameObject.activeInHierarchy) {
            Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { o = m, e = e };
        cos.Add(c);
        Step(c);
        return c;
    }

    internal static void StopCos(MonoBehaviour m) {
        foreach (var c in cos) if (ReferenceEquals(c.o, m)) c.done = true;
    }

    static void Step(Coroutine c) {
        bool more;
        try { more = c.e.MoveNext(); } catch (Exception x) { Err(x); more = false; }
        if (!more) c.done = true;
        if (c.done) return;
        c.w = c.e.Current;
        c.f = frame;
        if (c.w is WaitForSeconds s) c.until = Time.time + s.t;
    }
}

public static class Time {
    public static float time { get; internal set; }
    /// <summary>
    /// This stub fixes every delta at 1/30 s. In Unity, deltaTime changes from frame to frame, and
    /// fixedDeltaTime is a separate setting that is 0.02 s unless changed.
    /// </summary>
    public static float deltaTime => Engine.Dt;
    public static float smoothDeltaTime => Engine.Dt;
    public static float fixedDeltaTime => Engine.Dt;
    public static float unscaledDeltaTime => Engine.Dt;
}

public sealed class Coroutine {
    internal MonoBehaviour o;
    internal IEnumerator e;
    internal object w;
    internal float until;
    internal int f;
    internal bool done;
}

public class WaitForSeconds {
    internal float t;
    public WaitForSeconds(float seconds) => t = seconds;
}

// No time scale here, so real time and game time are the same.
public class WaitForSecondsRealtime : WaitForSeconds {
    public WaitForSecondsRealtime(float time) : base(time) { }
}

public sealed class WaitForEndOfFrame { }

public class AsyncOperation {
    internal int n, scene;
    public bool isDone { get; internal set; }
    public float progress => isDone ? 1 : n / 10f;
}
