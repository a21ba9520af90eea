// Stand-in for the engine's scene manager: host/ registers one builder per build index; a load
// swaps scenes at the end of a frame, holding Awake/OnEnable back while the builder runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public struct Scene {
    public int buildIndex { get; }
    public string name { get; }
    internal Scene(int buildIndex, string name) {
        this.buildIndex = buildIndex;
        this.name = name;
    }
}

public static class SceneManager {
    static readonly Dictionary<int, (string name, Action build)> scenes = new();
    static Scene active = new Scene(-1, "");
    static AsyncOperation load;

    public static event Action<Scene, Scene> activeSceneChanged;

    /// <summary>Host side: the builder creates the scene's objects and sets their fields.</summary>
    public static void Register(int buildIndex, string name, Action builder) => scenes[buildIndex] = (name, builder);

    public static Scene GetActiveScene() => active;

    public static void LoadScene(int sceneBuildIndex) {
        var a = LoadSceneAsync(sceneBuildIndex);
        if (a != null) a.n = 9;
    }

    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) {
        if (!scenes.ContainsKey(sceneBuildIndex)) {
            Debug.LogError("Scene with build index " + sceneBuildIndex + " is not registered");
            return null;
        }
        return load = new AsyncOperation { scene = sceneBuildIndex };
    }

    internal static void Reset() {
        scenes.Clear();
        load = null;
        active = new Scene(-1, "");
        activeSceneChanged = null;
    }

    // End of frame: a pending load gains 0.1 progress up to 0.9, then swaps on the next frame.
    internal static void Tick() {
        if (load == null) return;
        if (load.n < 9) { load.n++; return; }
        var a = load;
        load = null;
        foreach (var g in Engine.all.ToArray())
            if (!g.dead && g.transform.p is null && !g.ddol) Engine.Kill(g);
        var old = active;
        var s = scenes[a.scene];
        active = new Scene(a.scene, s.name);
        Engine.hold++;
        try { s.build(); } catch (Exception e) { Engine.Err(e); }
        Engine.Release(null);
        a.isDone = true;
        try { activeSceneChanged?.Invoke(old, active); } catch (Exception e) { Engine.Err(e); }
    }
}
