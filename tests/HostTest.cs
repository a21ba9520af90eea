using System;
using System.IO;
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

    public void Dispose() {
        Console.SetOut(stdout);
        Console.SetError(stderr);
        File.Delete(prefsPath);
        Assert.DoesNotContain("Exception", errors.ToString());
    }
}
