// Stand-in for the engine's scene graph: Object, GameObject, components, behaviours and
// transforms (Euler-only rotation; world position = parent position + parent lossy scale * local).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    internal bool dead;
    public virtual string name { get; set; }
    /// <summary>A destroyed object tests false and equals null.</summary>
    public static implicit operator bool(Object o) => o is not null && !o.dead;
    public static bool operator ==(Object a, Object b) => a is null || b is null ? !a && !b : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
    public override int GetHashCode() => base.GetHashCode();

    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.all.Where(g => !g.dead && g.activeInHierarchy)
        .SelectMany(g => g.comps.Prepend<Object>(g)).OfType<T>().Where(o => !o.dead).ToArray();
    public static void Destroy(Object o) { if (o) Engine.doomed.Add(o); }
    public static void DestroyImmediate(Object o) => Engine.Kill(o);
    /// <summary>
    /// This stub walks up to the root and marks that root, whatever object is passed. Unity applies
    /// DontDestroyOnLoad only to root objects and logs a warning for a child.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) {
        var t = (o as GameObject ?? (o as Component)?.gameObject)?.transform;
        if (t is null) return;
        while (t.p is not null) t = t.p;
        t.gameObject.ddol = true;
    }
}

public sealed class GameObject : Object {
    internal List<Component> comps = new();
    internal bool ddol;
    public string tag = "Untagged";
    public Transform transform { get; private set; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.p is null || transform.p.gameObject.activeInHierarchy);

    public GameObject(string name) {
        this.name = name;
        transform = new Transform { gameObject = this };
        comps.Add(transform);
        Engine.all.Add(this);
    }

    public void SetActive(bool value) { activeSelf = value; Engine.SyncTree(this); }

    public T AddComponent<T>() where T : Component {
        if (typeof(T) == typeof(RectTransform)) { MakeRect(); return transform as T; }
        var c = (T)Activator.CreateInstance(typeof(T), true);
        Add(c);
        Engine.Sync(c);
        return c;
    }

    internal void Add(Component c) {
        c.gameObject = this;
        comps.Add(c);
        if (c is MonoBehaviour m) Engine.mbs.Add(m);
        if (c is TMPro.TextMeshPro) MakeRect();
    }

    // Swaps the Transform for a RectTransform, keeping parent, children, position and scale.
    internal void MakeRect() {
        var o = transform;
        if (o is RectTransform) return;
        var r = new RectTransform { gameObject = this, p = o.p, kids = o.kids, localPosition = o.localPosition, localScale = o.localScale, localEulerAngles = o.localEulerAngles };
        if (o.p is not null) o.p.kids[o.p.kids.IndexOf(o)] = r;
        foreach (var k in r.kids) k.p = r;
        comps[comps.IndexOf(o)] = r;
        transform = r;
        o.dead = true;
    }

    public T GetComponent<T>() {
        foreach (var c in comps) if (c is T t && !c.dead) return t;
        return default;
    }

    public T GetComponentInChildren<T>() {
        var r = GetComponent<T>();
        if (r != null) return r;
        // This stub also searches inactive children. Unity's GetComponentInChildren() returns only
        // components found on active objects.
        foreach (var k in transform.kids) if ((r = k.gameObject.GetComponentInChildren<T>()) != null) return r;
        return default;
    }

    public void SendMessage(string method, object arg = null) {
        // This stub does nothing when no component has the method. Unity's default SendMessage
        // logs an error when there is no receiver.
        foreach (var c in comps.ToArray()) Engine.Call(c, method, arg);
    }

    /// <summary>Active objects by name; "A/B" is an object B whose parent is named A.</summary>
    public static GameObject Find(string name) {
        var p = name.Split('/');
        return Engine.all.FirstOrDefault(g => !g.dead && g.activeInHierarchy && Match(g.transform, p, p.Length - 1));
    }

    static bool Match(Transform t, string[] p, int i) => t is not null && t.name == p[i] && (i == 0 || Match(t.p, p, i - 1));
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public void SendMessage(string method, object arg = null) => gameObject.SendMessage(method, arg);
}

public class Behaviour : Component {
    internal bool en = true;
    public bool enabled { get => en; set { en = value; Engine.Sync(this); } }
}

public class MonoBehaviour : Behaviour {
    internal bool awoken, live, started;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCo(this, routine);
    public void StopAllCoroutines() => Engine.StopCos(this);
}

public class Transform : Component {
    internal Transform p;
    internal List<Transform> kids = new();
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles { get; set; }
    public Transform parent { get => p; set => SetParent(value); }
    public Vector3 position {
        get => p is null ? localPosition : p.position + Vector3.Scale(p.lossyScale, localPosition);
        set => localPosition = p is null ? value : Vector3.Div(value - p.position, p.lossyScale);
    }
    public Vector3 lossyScale => p is null ? localScale : Vector3.Scale(p.lossyScale, localScale);
    public Vector3 eulerAngles {
        get => p is null ? localEulerAngles : p.eulerAngles + localEulerAngles;
        set => localEulerAngles = p is null ? value : value - p.eulerAngles;
    }
    public Quaternion localRotation { get => new Quaternion { eulerAngles = localEulerAngles }; set => localEulerAngles = value.eulerAngles; }
    public Quaternion rotation { get => new Quaternion { eulerAngles = eulerAngles }; set => eulerAngles = value.eulerAngles; }
    public int childCount => kids.Count;
    public Transform GetChild(int index) => kids[index];
    public void Translate(Vector3 v) => position += v;

    public void SetParent(Transform parent, bool worldPositionStays = true) {
        if (ReferenceEquals(parent, p)) return;
        Vector3 wp = position, ws = lossyScale, we = eulerAngles;
        p?.kids.Remove(this);
        p = parent;
        parent?.kids.Add(this);
        if (worldPositionStays) {
            position = wp;
            eulerAngles = we;
            localScale = p is null ? ws : Vector3.Div(ws, p.lossyScale);
        }
        Engine.SyncTree(gameObject);
    }
}

public class RectTransform : Transform { }

// Scene-graph side of the driver: object lists, engine messages, activation, destruction, cloning.
public static partial class Engine {
    internal static List<GameObject> all = new();
    internal static List<MonoBehaviour> mbs = new();
    // While above 0 (a scene builder or a clone being built), Awake/OnEnable wait.
    internal static int hold;
    const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<(Type, string), MethodInfo> methods = new();

    internal static void Err(Exception e) => Console.Error.WriteLine("Exception: " + e);

    // Calls a message method (public or not, 0 or 1 parameter) if the component has one.
    internal static void Call(Component c, string name, object arg = null) {
        if (c.dead) return;
        var key = (c.GetType(), name);
        if (!methods.TryGetValue(key, out var m)) {
            for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethods(F).FirstOrDefault(x => x.Name == name && x.GetParameters().Length < 2);
            methods[key] = m;
        }
        if (m == null) return;
        try {
            var r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
            // This stub starts a coroutine for any message that returns IEnumerator, Update and
            // Awake included. Unity runs only certain messages, such as Start, as coroutines.
            if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
        } catch (Exception e) { Err(e); }
    }

    // Brings a behaviour's Awake/OnEnable/OnDisable in line with its active and enabled state.
    internal static void Sync(Component c) {
        if (hold > 0 || c.dead || c is not MonoBehaviour m) return;
        if (!m.awoken && c.gameObject.activeInHierarchy) { m.awoken = true; Call(m, "Awake"); }
        if (m.dead) return;
        bool act = c.gameObject.activeInHierarchy, on = act && m.en;
        if (on != m.live) { m.live = on; Call(m, on ? "OnEnable" : "OnDisable"); }
        if (!act) StopCos(m);
    }

    internal static void SyncTree(GameObject g) {
        foreach (var c in g.comps.ToArray()) Sync(c);
        foreach (var k in g.transform.kids.ToArray()) SyncTree(k.gameObject);
    }

    // Ends a hold; the last one runs the held messages for g's tree, or for every object.
    internal static void Release(GameObject g) {
        if (--hold > 0) return;
        if (g != null) SyncTree(g);
        else foreach (var x in all.ToArray()) foreach (var c in x.comps.ToArray()) Sync(c);
    }

    internal static void Kill(Object o) {
        // This stub ignores a request to destroy a Transform without a word. Unity logs an error
        // saying that destroying the transform component is not permitted.
        if (!o || o is Transform) return;
        if (o is Component c) { Drop(c); c.gameObject.comps.Remove(c); return; }
        if (o is GameObject g) {
            g.transform.p?.kids.Remove(g.transform);
            g.transform.p = null;
            Bury(g);
        }
        o.dead = true;
    }

    static void Bury(GameObject g) {
        foreach (var c in g.comps.ToArray()) Drop(c);
        g.dead = true;
        foreach (var k in g.transform.kids.ToArray()) Bury(k.gameObject);
    }

    static void Drop(Component c) {
        if (c is MonoBehaviour m) {
            if (m.live) { m.live = false; Call(m, "OnDisable"); }
            if (m.awoken) Call(m, "OnDestroy");
            StopCos(m);
        }
        c.dead = true;
    }

    internal static Object Clone(Object orig, Transform parent) {
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        hold++;
        var root = Copy(orig as GameObject ?? ((Component)orig).gameObject, map);
        root.name += "(Clone)";
        foreach (var (o, n) in map) {
            if (o is not Component c || c is Transform) continue;
            // This stub copies every instance field declared below the engine base classes,
            // private and unserialized fields included. Unity's Instantiate copies only serialized
            // fields and leaves the others at their defaults.
            for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(F)) f.SetValue(n, Remap(f.GetValue(c), map));
            if (c is Behaviour b) ((Behaviour)n).en = b.en;
        }
        root.transform.p = parent;
        parent?.kids.Add(root.transform);
        Release(root);
        return (Object)map[orig];
    }

    static GameObject Copy(GameObject s, Dictionary<object, object> map) {
        var g = new GameObject(s.name) { tag = s.tag, activeSelf = s.activeSelf };
        if (s.transform is RectTransform) g.MakeRect();
        Transform st = s.transform, t = g.transform;
        t.localPosition = st.localPosition;
        t.localScale = st.localScale;
        t.localEulerAngles = st.localEulerAngles;
        map[s] = g;
        map[st] = t;
        foreach (var c in s.comps)
            if (c is not Transform && !c.dead) {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Add(n);
                map[c] = n;
            }
        foreach (var k in st.kids) {
            var kt = Copy(k.gameObject, map).transform;
            kt.p = t;
            t.kids.Add(kt);
        }
        return g;
    }

    // Points references into the original hierarchy at the clone; arrays and lists are copied.
    static object Remap(object v, Dictionary<object, object> map) {
        if (v is Object) return map.TryGetValue(v, out var n) ? n : v;
        if (v is Array { Rank: 1 } a) {
            a = (Array)a.Clone();
            for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
            return a;
        }
        if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
            var r = (IList)Activator.CreateInstance(v.GetType());
            foreach (var x in l) r.Add(Remap(x, map));
            return r;
        }
        // This stub returns any other reference unchanged, so a plain class object ends up shared
        // by the original and the clone. Unity deep-copies fields that hold serializable classes.
        return v;
    }
}
