using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the engine's part. It registers the scenes, runs the frame loop and turns one
/// typed command a line into taps, drags, pinches, keys and button clicks.
/// </summary>
public static class Program {
    const float frameTime = 1f / 30f;

    public static void Main() {
        Boot();
        string line;
        bool typed = false;
        while((line = Console.ReadLine()) != null) {
            typed = true;
            try {
                if(!Run(line)) {
                    break;
                }
            } catch(Exception e) when(e is FormatException || e is IndexOutOfRangeException) {
                Console.WriteLine("usage: wait S | press OBJECT METHOD [ARG] | tap R C L | drag X0 Y0 X1 Y1 | pinch D | key escape | focus 0|1 | look | quit");
            }
        }
        if(!typed) {
            Run("wait 3");
            Run("look");
        }
        // The engine saves the preferences when the app closes.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Starts the game afresh on the loading screen, as a launch of the app does.
    /// </summary>
    public static void Boot() {
        Engine.Reset();
        Scenes.Register();
        SceneManager.activeSceneChanged += (oldScene, newScene) => Console.WriteLine("scene " + newScene.name);
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    /// <summary>
    /// Carries out one command; false for quit.
    /// </summary>
    public static bool Run(string line) {
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if(a.Length == 0) {
            return true;
        }
        switch(a[0]) {
            case "wait":
                for(int i = 0; i < Mathf.RoundToInt(Number(a[1]) / frameTime); i++) {
                    Engine.Frame();
                }
                break;
            case "press":
                Press(a[1], a[2], a.Length > 3 ? a[3] : null);
                break;
            case "tap":
                Tap(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]));
                break;
            case "drag":
                Drag(new Vector2(Number(a[1]), Number(a[2])), new Vector2(Number(a[3]), Number(a[4])));
                break;
            case "pinch":
                Pinch(Number(a[1]));
                break;
            case "key":
                if(a[1] != "escape") {
                    throw new FormatException();
                }
                Input.Press(KeyCode.Escape);
                Engine.Frame();
                break;
            case "focus":
                Engine.Focus(a[1] == "1");
                Engine.Frame();
                break;
            case "look":
                Look();
                break;
            case "quit":
                return false;
            default:
                throw new FormatException();
        }
        return true;
    }

    static float Number(string text) {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A click on a UI button wired to METHOD of OBJECT; a number argument goes as int or float.
    /// </summary>
    static void Press(string name, string method, string arg) {
        GameObject target = GameObject.Find(name);
        if(target == null) {
            Console.WriteLine("no object " + name);
            return;
        }
        int whole;
        if(arg == null) {
            target.SendMessage(method);
        } else if(int.TryParse(arg, out whole)) {
            target.SendMessage(method, whole);
        } else {
            target.SendMessage(method, Number(arg));
        }
        Engine.Frame();
    }

    /// <summary>
    /// The tiles on the board, none outside the game scene.
    /// </summary>
    public static List<PuzzleTileView> BoardTiles() {
        List<PuzzleTileView> tiles = new List<PuzzleTileView>();
        GameObject manager = GameObject.Find("GameManager");
        if(manager != null) {
            Transform area = manager.GetComponent<GameManager>().tileArea;
            for(int i = 0; i < area.childCount; i++) {
                tiles.Add(area.GetChild(i).GetComponent<PuzzleTileView>());
            }
        }
        return tiles;
    }

    /// <summary>
    /// A finger on the tile: at the first point of its face that no other tile covers, or at its
    /// centre when it is covered all over, as a finger would land.
    /// </summary>
    static void Tap(int row, int column, int layer) {
        PuzzleTileView tile = BoardTiles().Find(t => t.tileData.row == row && t.tileData.column == column && t.tileData.layer == layer);
        if(tile == null) {
            Console.WriteLine("no tile " + row + " " + column + " " + layer);
            return;
        }
        Camera camera = X.i.gameCamera;
        BoxCollider box = tile.GetComponent<BoxCollider>();
        Vector3 size = Vector3.Scale(box.size, tile.transform.lossyScale);
        Vector3 point = camera.WorldToScreenPoint(tile.transform.position);
        for(int i = 0; i < 25; i++) {
            Vector3 world = tile.transform.position + new Vector3((i % 5 - 2) * 0.2f * size.x, (i / 5 - 2) * 0.2f * size.y, 0);
            Vector3 screen = camera.WorldToScreenPoint(world);
            RaycastHit hit;
            if(Physics.Raycast(camera.ScreenPointToRay(screen), out hit) && hit.transform == tile.transform) {
                point = screen;
                break;
            }
        }
        Input.mousePosition = point;
        Input.Press(KeyCode.Mouse0);
        Finger(point, Vector2.zero, TouchPhase.Began);
        Finger(point, Vector2.zero, TouchPhase.Ended);
    }

    /// <summary>
    /// One finger moving from one screen point to another over ten frames; it lifts while still
    /// moving, so what it slides keeps its speed.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to) {
        Vector2 step = (to - from) / 10;
        Input.mousePosition = from;
        Input.Press(KeyCode.Mouse0);
        Finger(from, Vector2.zero, TouchPhase.Began);
        for(int i = 1; i <= 10; i++) {
            Finger(from + step * i, step, i < 10 ? TouchPhase.Moved : TouchPhase.Ended);
        }
    }

    static void Finger(Vector2 position, Vector2 delta, TouchPhase phase) {
        Input.mousePosition = position;
        Input.SetTouches(new Touch { position = position, deltaPosition = delta, phase = phase });
        Engine.Frame();
    }

    /// <summary>
    /// Two fingers about the screen centre, 400 pixels apart, spreading by the distance over ten
    /// frames; a negative distance closes them.
    /// </summary>
    static void Pinch(float distance) {
        Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
        Vector2 step = Vector2.right * distance / 20;
        for(int i = 0; i <= 11; i++) {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i <= 10 ? TouchPhase.Moved : TouchPhase.Ended;
            Vector2 delta = i == 0 || i > 10 ? Vector2.zero : step;
            Vector2 offset = Vector2.right * 200 + step * Mathf.Min(i, 10);
            Input.SetTouches(new Touch { position = center - offset, deltaPosition = -delta, phase = phase, fingerId = 0 },
                new Touch { position = center + offset, deltaPosition = delta, phase = phase, fingerId = 1 });
            Engine.Frame();
        }
    }

    /// <summary>
    /// What the screen shows: the scene, the active texts, and each tile on the board.
    /// </summary>
    static void Look() {
        Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
        foreach(TMPro.TextMeshPro text in UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>()) {
            if(!string.IsNullOrEmpty(text.text)) {
                Console.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " "));
            }
        }
        foreach(PuzzleTileView tile in BoardTiles()) {
            PuzzleTile data = tile.tileData;
            Console.WriteLine("tile " + (data.tileValue == "" ? "-" : data.tileValue) + " " + data.type + " " + data.row + " " + data.column + " " + data.layer + (tile.selectable ? " selectable" : ""));
        }
    }
}
