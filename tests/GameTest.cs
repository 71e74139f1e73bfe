/*
 * Base for all game tests: the constructor boots the project found by walking up from the test
 * binaries, helpers step frames with held keys and fetch nodes, and Dispose fails the test if the
 * engine logged any error. Tests run one at a time because they share static state on GameManager
 * and EngineHost.
 */
using System;
using System.IO;
using System.Linq;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game from project.godot on the stand-in engine, as the start does, for each test.</summary>
public abstract class GameTest : IDisposable
{
    private static readonly string Project = FindProject(AppContext.BaseDirectory);

    protected GameTest() => EngineHost.Boot(Project, typeof(GameManager).Assembly);

    /// <summary>
    /// If no folder up to the root holds project.godot, GetDirectoryName returns null and
    /// Path.Combine throws.
    /// </summary>
    private static string FindProject(string dir) =>
        File.Exists(Path.Combine(dir, "project.godot")) ? Path.Combine(dir, "project.godot") : FindProject(Path.GetDirectoryName(dir));

    protected static void Frames(int count, params Key[] keys)
    {
        EngineHost.HoldKeys(keys);
        EngineHost.Frames(count);
    }

    /// <summary>
    /// LastOrDefault picks the newest child of that type, or null when there is none.
    /// </summary>
    protected static T Child<T>() where T : Node => GameManager.instance.GetChildren().OfType<T>().LastOrDefault();

    /// <summary>Leaves the intro and loads Stage1 through GameManager.LoadMap.</summary>
    protected static PlayerController LoadStage()
    {
        // Clearing whatever the boot added, such as the intro, lets the map load onto an otherwise
        // empty game manager.
        foreach (var child in GameManager.instance.GetChildren()) child.QueueFree();
        GameManager.instance.LoadMap("Stage1");
        Frames(1);
        return Map<PlayerController>("Player");
    }

    protected static T Map<T>(string path) where T : class => GameManager.currentMap.GetNode<T>(path);

    public void Dispose() => Assert.Equal(0, EngineHost.Errors);
}
