using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, on a preferences file of its own, and keeps what it prints.
/// A test fails when the engine caught an exception on the way.
/// </summary>
public abstract class HostTest : IDisposable {
    protected readonly StringWriter output = new StringWriter();
    readonly StringWriter errors = new StringWriter();
    readonly TextWriter stdout = Console.Out;
    readonly TextWriter stderr = Console.Error;
    readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

    protected HostTest() {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefsPath);
        Console.SetOut(output);
        Console.SetError(errors);
        Program.Boot();
    }

    protected void Run(params string[] lines) {
        foreach(string line in lines) {
            Program.Run(line);
        }
    }

    /// <summary>
    /// Closes the app, which saves the preferences, and launches it again.
    /// </summary>
    protected void Restart() {
        PlayerPrefs.Save();
        Program.Boot();
    }

    protected GameManager Game {
        get { return GameObject.Find("GameManager").GetComponent<GameManager>(); }
    }

    /// <summary>
    /// Opens a level from the map, as its button does, unlocked up to it, and waits until the
    /// board has landed.
    /// </summary>
    protected void OpenLevel(int level) {
        Run("wait 3");
        Save save = X.i.GetSave();
        save.lastUnlockedLevel = Math.Max(save.lastUnlockedLevel, level);
        X.i.SaveFull();
        Run("press X LoadLevel " + level, "wait 6");
    }

    protected List<PuzzleTileView> Board() {
        return Program.BoardTiles();
    }

    /// <summary>
    /// Two free tiles that match by the game's rules, or null.
    /// </summary>
    protected PuzzleTileView[] FreePair() {
        List<PuzzleTileView> free = Board().Where(t => t.selectable && t.tileData.tileValue != "").ToList();
        foreach(PuzzleTileView a in free) {
            foreach(PuzzleTileView b in free) {
                if(a != b && (a.tileData.tileValue == b.tileData.tileValue || "SF".Contains(a.tileData.tileValue[0]) && a.tileData.tileValue[0] == b.tileData.tileValue[0])) {
                    return new[] { a, b };
                }
            }
        }
        return null;
    }

    protected void Tap(PuzzleTileView tile) {
        Run("tap " + tile.tileData.row + " " + tile.tileData.column + " " + tile.tileData.layer);
    }

    public void Dispose() {
        Console.SetOut(stdout);
        Console.SetError(stderr);
        File.Delete(prefsPath);
        Assert.DoesNotContain("Exception", errors.ToString());
    }
}
