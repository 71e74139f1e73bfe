// The engine's host side, which Godot's C++ core does and its C# API does not show: starting the game
// from project.godot, running frames in Godot's order, deferred calls, frees and error reporting.
// Used by the start (example/) and the tests; not part of Godot's API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Godot.NativeInterop;

namespace Godot;

public static class EngineHost
{
    public const double Delta = 1.0 / 60;
    private static bool initialized;
    private static readonly List<Action> deferred = new();
    private static readonly List<Node> freeQueue = new();
    private static readonly SynchronizationContext context = new Context();

    public static SceneTree Tree { get; private set; }
    public static int Errors { get; private set; }
    public static int? ExitCode => Tree?.exitCode;

    /// <summary>Async methods of the game post their exceptions here, where they are reported as the engine does.</summary>
    private sealed class Context : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Guard(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Guard(() => d(state));
    }

    /// <summary>Runs a callback of the game; an exception is printed and counted, and the engine goes on.</summary>
    public static void Guard(Action action)
    {
        try { action(); }
        catch (Exception e)
        {
            Errors++;
            Console.Error.WriteLine($"ERROR: {(e is TargetInvocationException { InnerException: { } inner } ? inner : e)}");
        }
    }

    internal static void Defer(Action action) => deferred.Add(action);

    internal static void QueueFree(Node node)
    {
        if (!node.freed && !freeQueue.Contains(node)) freeQueue.Add(node);
    }

    /// <summary>Calls the game's init entry point as the engine does: found by its name and called through a function pointer, once per process.</summary>
    private static unsafe void InitGame(Assembly game)
    {
        if (initialized) return;
        var entry = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Single(m => m.GetCustomAttribute<UnmanagedCallersOnlyAttribute>()?.EntryPoint == "godotsharp_game_main_init");
        var init = (delegate* unmanaged<IntPtr, IntPtr, IntPtr, int, godot_bool>)entry.MethodHandle.GetFunctionPointer();
        if (init(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0) != godot_bool.True) throw new InvalidOperationException("The game's init entry point failed.");
        initialized = true;
    }

    /// <summary>Starts the game: init entry point, input map and main scene from project.godot, main scene under Root.</summary>
    public static SceneTree Boot(string projectFile, Assembly game)
    {
        InitGame(game);
        string text = File.ReadAllText(projectFile), mainScene = Regex.Match(text, "run/main_scene=\"([^\"]+)\"").Groups[1].Value;
        foreach (var action in InputMap.GetActions()) InputMap.EraseAction(action);
        foreach (var (action, key) in new[] { ("ui_accept", Key.Enter), ("ui_up", Key.Up), ("ui_down", Key.Down) }
            .Concat(Regex.Matches(text.Split("[input]")[1], @"(\w+)=\{[^}]*?""physical_keycode"":(\d+)").Select(m => (m.Groups[1].Value, (Key)long.Parse(m.Groups[2].Value)))))
        {
            InputMap.AddAction(action);
            InputMap.ActionAddEvent(action, new InputEventKey { PhysicalKeycode = key });
        }
        Input.held.Clear();
        Input.queued.Clear();
        deferred.Clear();
        freeQueue.Clear();
        Errors = 0;
        Tree = new SceneTree();
        Run(() => Tree.Root.AddChild(GD.Load<PackedScene>(mainScene).Instantiate()));
        return Tree;
    }

    /// <summary>Holds exactly these keys from the next frame on: presses and releases become input events.</summary>
    public static void HoldKeys(params Key[] keys)
    {
        foreach (var key in Input.held.Except(keys).ToList()) Input.ParseInputEvent(new InputEventKey { PhysicalKeycode = key });
        foreach (var key in keys.Except(Input.held).Distinct()) Input.ParseInputEvent(new InputEventKey { PhysicalKeycode = key, Pressed = true });
    }

    /// <summary>Runs frames until the count is reached or the game quits.</summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count && ExitCode == null; i++) Run(Frame);
    }

    private static void Run(Action action)
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        try { Guard(action); }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    private static List<Node> Active() => Tree.Root.Descendants().Prepend(Tree.Root).Where(n => n.CanProcess()).ToList();

    private static void Each(IEnumerable<Node> nodes, Action<Node> call)
    {
        foreach (var n in nodes)
            if (n.CanProcess()) Guard(() => call(n));
    }

    /// <summary>One frame in Godot's order: input, physics, process, time-driven nodes, notifiers, deferred calls, frees.</summary>
    private static void Frame()
    {
        while (Input.queued.TryDequeue(out var ev))
        {
            var key = ((InputEventKey)ev).PhysicalKeycode;
            if (ev.IsPressed()) Input.held.Add(key); else Input.held.Remove(key);
            var nodes = Active();
            nodes.Reverse();
            Each(nodes, n => n._Input(ev));
            Gui(ev);
        }
        Tree.EmitSignal(SceneTree.SignalName.PhysicsFrame);
        Each(Active().OrderBy(n => n.ProcessPhysicsPriority), n => n._PhysicsProcess(Delta));
        Physics.UpdateAreas(Tree);
        Tree.EmitSignal(SceneTree.SignalName.ProcessFrame);
        Each(Active().OrderBy(n => n.ProcessPriority), n => n._Process(Delta));
        Each(Active(), n => n.Advance(Delta));
        foreach (var timer in Tree.timers.ToList())
            if ((timer.TimeLeft -= Delta) <= 1e-9)
            {
                Tree.timers.Remove(timer);
                timer.EmitSignal("timeout");
            }
        foreach (var tween in Tree.tweens.ToList())
            if (!tween.Step(Delta)) Tree.tweens.Remove(tween);
        foreach (var notifier in Active().OfType<VisibleOnScreenNotifier2D>()) Guard(notifier.Update);
        while (deferred.Count > 0)
        {
            var calls = deferred.ToList();
            deferred.Clear();
            calls.ForEach(Guard);
        }
        var frees = freeQueue.ToList();
        freeQueue.Clear();
        frees.ForEach(n => n.Free());
    }

    /// <summary>ui_accept presses the focused button; ui_up and ui_down move focus among the visible buttons in tree order.</summary>
    private static void Gui(InputEvent ev)
    {
        var focus = Tree.Root.GuiGetFocusOwner();
        if (ev.IsActionPressed("ui_accept") && focus is Button button) button.EmitSignal("pressed");
        if (!ev.IsActionPressed("ui_up") && !ev.IsActionPressed("ui_down")) return;
        var buttons = Tree.Root.Descendants().OfType<Button>().Where(b => b.IsVisibleInTree()).ToList();
        int next = buttons.IndexOf(focus as Button) + (ev.IsActionPressed("ui_up") ? -1 : 1);
        if (next >= 0 && next < buttons.Count) buttons[next].GrabFocus();
    }
}
