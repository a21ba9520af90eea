// Stand-in for the engine's smaller services: PlayerPrefs (a key=value text file), Resources
// (files copied next to the build), Application, audio, particles, renderers, assets, Debug
// and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

public static class PlayerPrefs {
    static Dictionary<string, string> d;
    static Dictionary<string, string> D { get { if (d == null) Load(); return d; } }
    static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is { Length: > 0 } p ? p
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "tile-puzzle", "playerprefs.txt");

    internal static void Load() {
        d = new();
        if (!File.Exists(FilePath)) return;
        foreach (var l in File.ReadAllLines(FilePath)) {
            int i = l.IndexOf('=');
            if (i > 0) d[l[..i]] = l[(i + 1)..];
        }
    }

    public static void SetInt(string key, int value) => D[key] = value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// This stub stores an int as text, so GetInt also parses a value set by SetString: "7" gives
    /// 7. Unity keeps ints and strings apart and gives defaultValue for a key of the other type.
    /// </summary>
    public static int GetInt(string key, int defaultValue = 0) =>
        D.TryGetValue(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
    public static void SetString(string key, string value) => D[key] = value;
    public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var s) ? s : defaultValue;
    public static bool HasKey(string key) => D.ContainsKey(key);

    /// <summary>
    /// In this stub nothing reaches the file until Save is called. Unity also writes the prefs when
    /// the application quits.
    /// </summary>
    public static void Save() {
        var f = Path.GetFullPath(FilePath);
        Directory.CreateDirectory(Path.GetDirectoryName(f));
        File.WriteAllLines(f, D.Select(p => p.Key + "=" + p.Value));
    }
}

public class TextAsset : Object {
    public string text { get; internal set; }
    public byte[] bytes { get; internal set; }
}

/// <summary>Every file under the build's Resources folder is a TextAsset; paths have no extension.</summary>
public static class Resources {
    static IEnumerable<(string path, string file)> Files() {
        var root = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (!Directory.Exists(root)) return Enumerable.Empty<(string, string)>();
        return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta"))
            .Select(f => (Path.ChangeExtension(Path.GetRelativePath(root, f), null).Replace('\\', '/'), f));
    }

    static TextAsset Asset(string f) => new TextAsset { name = Path.GetFileNameWithoutExtension(f), text = File.ReadAllText(f), bytes = File.ReadAllBytes(f) };

    public static Object Load(string path) {
        path = path.Trim('/');
        var f = Files().FirstOrDefault(x => x.path.Equals(path, StringComparison.OrdinalIgnoreCase)).file;
        return f == null ? null : Asset(f);
    }

    public static T Load<T>(string path) where T : Object => Load(path) as T;

    public static T[] LoadAll<T>(string path) where T : Object {
        path = path.Trim('/');
        return Files().Where(x => path == "" || x.path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
            .Select(x => Asset(x.file)).OrderBy(a => a.name, StringComparer.Ordinal).OfType<T>().ToArray();
    }
}

public enum SystemLanguage { English, German, French, Spanish, Portuguese, Italian, Slovak, Unknown }

public static class Application {
    public static int targetFrameRate = -1;

    /// <summary>From LANG, e.g. de_DE.UTF-8 gives German.</summary>
    public static SystemLanguage systemLanguage => (Environment.GetEnvironmentVariable("LANG") ?? "").Split('_', '.')[0] switch {
        "" or "C" or "POSIX" or "en" => SystemLanguage.English,
        "de" => SystemLanguage.German,
        "fr" => SystemLanguage.French,
        "es" => SystemLanguage.Spanish,
        "pt" => SystemLanguage.Portuguese,
        "it" => SystemLanguage.Italian,
        "sk" => SystemLanguage.Slovak,
        _ => SystemLanguage.Unknown
    };

    /// <summary>
    /// This stub only prints the URL to standard output. Unity opens it in the system's browser.
    /// </summary>
    public static void OpenURL(string url) => Console.Out.WriteLine("open URL " + url);
}

public class AndroidJavaObject {
    /// <summary>
    /// This stub returns default without calling anything. Unity calls the named Java method.
    /// </summary>
    public T Call<T>(string methodName, params object[] args) => default;
}

public class AndroidJavaClass : AndroidJavaObject {
    /// <summary>
    /// This stub always throws. On Android, Unity creates a handle to the named Java class.
    /// </summary>
    public AndroidJavaClass(string className) => throw new Exception("AndroidJavaClass(" + className + "): there is no Java VM off a phone");
    public T CallStatic<T>(string methodName, params object[] args) => default;
    public T GetStatic<T>(string fieldName) => default;
}

public class AudioClip : Object { }

/// <summary>Prints what it plays: "music NAME" and "sound NAME".</summary>
public class AudioSource : Behaviour {
    public AudioClip clip;
    public float volume = 1;
    public bool loop;
    public bool isPlaying { get; private set; }

    public void Play() {
        isPlaying = enabled && clip;
        if (isPlaying) Console.Out.WriteLine("music " + clip.name);
    }

    public void Stop() => isPlaying = false;

    public void PlayOneShot(AudioClip clip, float volume = 1) {
        if (enabled && clip) Console.Out.WriteLine("sound " + clip.name);
    }
}

public class ParticleSystem : Component {
    internal MinMaxCurve rate;
    internal float radius;
    public bool isPlaying { get; private set; }
    public EmissionModule emission => new EmissionModule { ps = this };
    public ShapeModule shape => new ShapeModule { ps = this };
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;

    public struct EmissionModule {
        internal ParticleSystem ps;
        public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value; }
    }

    public struct ShapeModule {
        internal ParticleSystem ps;
        public float radius { get => ps.radius; set => ps.radius = value; }
    }

    public struct MinMaxCurve {
        internal float min, max;
        public MinMaxCurve(float min, float max) { this.min = min; this.max = max; }
        public MinMaxCurve(float constant) : this(constant, constant) { }
    }
}

public class Renderer : Component {
    public bool enabled = true;
    Material m;
    /// <summary>Like the engine, reading gives this renderer its own copy of a shared material.</summary>
    public Material material {
        get => m is not null && !ReferenceEquals(m.owner, this) ? m = new Material { name = m.name + " (Instance)", color = m.color, mainTexture = m.mainTexture, owner = this } : m;
        set => m = value;
    }
}

public class MeshRenderer : Renderer {
    public Vector3 size;
    public Bounds bounds => new Bounds { center = transform.position, size = Vector3.Scale(size, transform.lossyScale) };
}

public class SpriteRenderer : Renderer {
    public Sprite sprite;
    public Color color = Color.white;
}

public class ParticleSystemRenderer : Renderer { }

public class Sprite : Object { }

public class Texture2D : Object { }

public class Material : Object {
    internal Renderer owner;
    public Color color = Color.white;
    public Texture2D mainTexture;
}

public static class Debug {
    public static void Log(object message) => Console.Error.WriteLine(message);
    public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) { }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class SpaceAttribute : Attribute {
    public SpaceAttribute() { }
    public SpaceAttribute(float height) { }
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute { }
