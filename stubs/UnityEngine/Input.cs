// Stand-in for the engine's input and screen: key, mouse and touch input that the host sets for
// the next frame only, and a settable screen size.
using System.Collections.Generic;

namespace UnityEngine;

public enum KeyCode { Escape = 27, Mouse0 = 323 }

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public struct Touch {
    public Vector2 position, deltaPosition;
    public TouchPhase phase;
    public int fingerId;
}

public static class Input {
    static readonly HashSet<KeyCode> down = new();
    static Touch[] touches = new Touch[0];
    public static Vector3 mousePosition;
    public static bool multiTouchEnabled;
    public static int touchCount => touches.Length;
    public static Touch GetTouch(int index) => touches[index];
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButtonDown(int button) => button == 0 && down.Contains(KeyCode.Mouse0);

    /// <summary>Host side: GetKeyDown(key) is true for the next frame (Mouse0: mouse button 0).</summary>
    public static void Press(KeyCode key) => down.Add(key);

    /// <summary>Host side: the touches the next frame sees.</summary>
    public static void SetTouches(params Touch[] t) => touches = t;

    internal static void Clear() {
        down.Clear();
        touches = new Touch[0];
    }
}

public static class Screen {
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;
    public static void SetResolution(int width, int height, bool fullscreen) {
        Screen.width = width;
        Screen.height = height;
    }
}
