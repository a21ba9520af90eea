using UnityEngine;

/// <summary>
/// Console output by kind; each line starts with its kind, e.g. "State: Game ready". Warnings and
/// errors get theirs from Debug.
/// </summary>
public static class Log {
    public static void State(string message) {
        Debug.Log("State: " + message);
    }

    public static void Var(string message) {
        Debug.Log("Var: " + message);
    }

    public static void Game(string message) {
        Debug.Log("Game: " + message);
    }

    public static void Warning(string message) {
        Debug.LogWarning(message);
    }

    public static void Error(string message) {
        Debug.LogError(message);
    }
}
