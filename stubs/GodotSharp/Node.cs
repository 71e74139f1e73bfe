// Stand-in for Godot's Node, SceneTree, Viewport and Window: the node tree, owners and %unique names,
// enter/ready order, processing modes, timers and quitting; written from Godot's documentation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Node : GodotObject
{
    public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

    private static int nextId;
    internal readonly List<Node> children = new();
    internal SceneTree tree;
    private bool ready;

    public string Name { get; set; } = "";
    public Node Owner { get; set; }
    public bool UniqueNameInOwner { get; set; }
    public int ProcessPriority { get; set; }
    public int ProcessPhysicsPriority { get; set; }
    public ProcessModeEnum ProcessMode { get; set; }
    internal Node Parent { get; private set; }

    public virtual void _EnterTree() { }
    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _Input(InputEvent @event) { }
    internal virtual void Advance(double delta) { }
    internal virtual void OnReady() { }
    internal virtual void OnEnter() { }

    public Node GetParent() => Parent;
    public Node GetOwner() => Owner;
    public T GetOwner<T>() where T : class => (T)(object)Owner;
    public SceneTree GetTree() => tree;
    public bool IsInsideTree() => tree != null;
    /// <summary>
    /// This gives the tree's root even for a node under a nested Viewport; Godot returns the
    /// nearest Viewport ancestor.
    /// </summary>
    public Viewport GetViewport() => tree?.Root;
    public Godot.Collections.Array<Node> GetChildren() => new(children);
    public int GetChildCount() => children.Count;
    /// <summary>
    /// A negative index throws here, whereas Godot's GetChild counts a negative index from the end.
    /// </summary>
    public T GetChild<T>(int idx) where T : class => (T)(object)children[idx];
    public Tween CreateTween() => new(this);

    internal IEnumerable<Node> Descendants() => children.SelectMany(c => c.Descendants().Prepend(c));

    public void AddChild(Node node)
    {
        if (node.Name == "" || children.Any(c => c.Name == node.Name)) node.Name = $"@{node.GetType().Name}@{++nextId}";
        // A node that already has a parent is added anyway and stays in the old parent's list;
        // Godot refuses it with an error.
        node.Parent = this;
        children.Add(node);
        if (tree == null) return;
        node.Enter(tree);
        node.ReadyTree();
    }

    public void RemoveChild(Node node)
    {
        if (!children.Remove(node)) return;
        node.Parent = null;
        // There is no _ExitTree here: leaving the tree only clears tree down the subtree, where
        // Godot calls _ExitTree on each node.
        node.Exit();
    }

    public void QueueFree() => EngineHost.QueueFree(this);

    internal void Free()
    {
        Parent?.RemoveChild(this);
        foreach (var n in Descendants().Prepend(this)) n.freed = true;
    }

    private void Enter(SceneTree t)
    {
        tree = t;
        OnEnter();
        EngineHost.Guard(_EnterTree);
        foreach (var c in children.ToArray()) c.Enter(t);
    }

    private void ReadyTree()
    {
        foreach (var c in children.ToArray()) c.ReadyTree();
        if (ready || tree == null) return;
        ready = true;
        EngineHost.Guard(OnReady);
        EngineHost.Guard(_Ready);
    }

    private void Exit()
    {
        tree = null;
        foreach (var c in children) c.Exit();
    }

    /// <summary>True when this node is in the tree, not freed, and neither it nor the ancestor it inherits from is Disabled.</summary>
    internal bool CanProcess()
    {
        var n = this;
        while (n != null && n.ProcessMode == ProcessModeEnum.Inherit) n = n.Parent;
        // There is no pause state, so WhenPaused nodes process too; in Godot they process only
        // while the tree is paused.
        return tree != null && !freed && n?.ProcessMode != ProcessModeEnum.Disabled;
    }

    public Node GetNode(string path)
    {
        Node n = this;
        // An absolute path such as /root/Main splits into an empty first part, which is looked up
        // as a child name rather than resolved from the root as in Godot.
        foreach (var part in path.Split('/'))
        {
            if (n == null) break;
            n = part switch
            {
                "." => n,
                ".." => n.Parent,
                _ when part.StartsWith('%') => n.FindUnique(part[1..]),
                _ => n.children.FirstOrDefault(c => c.Name == part),
            };
        }
        if (n == null) GD.PrintErr($"ERROR: Node not found: \"{path}\" (relative to \"{Name}\").");
        return n;
    }

    public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

    // A %name is looked up among the nodes this node owns, then among those its owner owns.
    private Node FindUnique(string name) =>
        new[] { this, Owner }.Where(o => o != null)
            .SelectMany(o => o.Descendants().Where(d => d.Owner == o && d.UniqueNameInOwner && d.Name == name))
            .FirstOrDefault();
}

public class SceneTree : GodotObject
{
    public class SignalName
    {
        public static readonly string PhysicsFrame = "physics_frame", ProcessFrame = "process_frame";
    }

    internal readonly List<SceneTreeTimer> timers = new();
    internal readonly List<Tween> tweens = new();
    internal int? exitCode;
    public Window Root { get; } = new() { Name = "root" };

    internal SceneTree() { Root.tree = this; }

    public SceneTreeTimer CreateTimer(double timeSec)
    {
        var timer = new SceneTreeTimer { TimeLeft = timeSec };
        timers.Add(timer);
        return timer;
    }

    public void Quit(int exitCode = 0) => this.exitCode ??= exitCode;
}

public class SceneTreeTimer : RefCounted
{
    public double TimeLeft { get; set; }
    public event Action Timeout { add => Connect("timeout", new(value)); remove => Disconnect("timeout", new(value)); }
}

public class Viewport : Node
{
    internal Control focus;
    internal Camera2D camera;
    public Vector2I Size { get; set; } = new(1152, 648);
    public event Action SizeChanged { add => Connect("size_changed", new(value)); remove => Disconnect("size_changed", new(value)); }
    public Window GetWindow() => (Window)this;
    public Rect2 GetVisibleRect() => new(Vector2.Zero, Size);
    public Control GuiGetFocusOwner() => focus?.IsVisibleInTree() == true ? focus : null;
    public Camera2D GetCamera2D() => camera?.IsInsideTree() == true ? camera : null;
}

public class Window : Viewport
{
    public enum ModeEnum { Windowed, Minimized, Maximized, Fullscreen, ExclusiveFullscreen }
    public ModeEnum Mode { get; set; }
}

public class Timer : Node
{
    private double timeLeft;
    private bool running;
    public double WaitTime { get; set; } = 1;
    public bool OneShot { get; set; }
    public bool Autostart { get; set; }
    public event Action Timeout { add => Connect("timeout", new(value)); remove => Disconnect("timeout", new(value)); }

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        timeLeft = WaitTime;
        running = true;
    }

    public void Stop() => running = false;
    public bool IsStopped() => !running;

    internal override void OnReady()
    {
        if (Autostart) Start();
    }

    internal override void Advance(double delta)
    {
        if (!running || (timeLeft -= delta) > 1e-9) return;
        if (OneShot) running = false; else timeLeft += WaitTime;
        EmitSignal("timeout");
    }
}
