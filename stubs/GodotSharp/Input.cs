// Stand-in for Godot's input: the input map, held keys and key events, written from Godot's documentation.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public enum Key : long
{
    None = 0, Z = 90, Escape = 4194305, Enter = 4194309, Left = 4194319, Up = 4194320, Right = 4194321, Down = 4194322,
    Shift = 4194325,
}

public class InputEvent : RefCounted
{
    public virtual bool IsPressed() => false;
    internal virtual bool Matches(string action) => false;
    /// <summary>
    /// allowEcho and exactMatch are ignored; Godot uses them to filter out echo events and to
    /// require matching modifier keys.
    /// </summary>
    public bool IsActionPressed(string action, bool allowEcho = false, bool exactMatch = false) => IsPressed() && Matches(action);
    public bool IsActionReleased(string action, bool exactMatch = false) => !IsPressed() && Matches(action);
}

public class InputEventKey : InputEvent
{
    public Key PhysicalKeycode { get; set; }
    public bool Pressed { get; set; }
    public override bool IsPressed() => Pressed;
    internal override bool Matches(string action) => InputMap.Keys(action).Contains(PhysicalKeycode);
}

public static class InputMap
{
    private static readonly Dictionary<string, List<Key>> actions = new();
    public static void AddAction(string action) => actions[action] = new();
    /// <summary>
    /// Any event other than InputEventKey makes this cast throw, whereas Godot accepts every event
    /// type.
    /// </summary>
    public static void ActionAddEvent(string action, InputEvent @event) => actions[action].Add(((InputEventKey)@event).PhysicalKeycode);
    public static void EraseAction(string action) => actions.Remove(action);
    internal static IEnumerable<string> GetActions() => actions.Keys.ToList();
    internal static List<Key> Keys(string action) => actions.TryGetValue(action, out var keys) ? keys : new();
}

public static class Input
{
    internal static readonly HashSet<Key> held = new();
    internal static readonly Queue<InputEvent> queued = new();

    /// <summary>Queues the event; the engine handles it at the start of the next frame.</summary>
    public static void ParseInputEvent(InputEvent @event) => queued.Enqueue(@event);
    public static bool IsActionPressed(string action, bool exactMatch = false) => InputMap.Keys(action).Any(held.Contains);
    public static float GetAxis(string negativeAction, string positiveAction) =>
        (IsActionPressed(positiveAction) ? 1 : 0) - (IsActionPressed(negativeAction) ? 1 : 0);
}
