// Stand-in for what Godot's source generator writes for the scripts' [Signal] delegates: a SignalName
// class with the signal's name and a C# event joined to the object's signal of that name.
using Godot;

public partial class BumpTile
{
    public class SignalName
    {
        public static readonly string BounceEnded = "BounceEnded";
    }

    public event BounceEndedEventHandler BounceEnded
    {
        add => Connect(SignalName.BounceEnded, Callable.From(value));
        remove => Disconnect(SignalName.BounceEnded, Callable.From(value));
    }
}

public partial class Crumble
{
    public class SignalName
    {
        public static readonly string CrumbleComplete = "CrumbleComplete";
    }

    public event CrumbleCompleteEventHandler CrumbleComplete
    {
        add => Connect(SignalName.CrumbleComplete, Callable.From(value));
        remove => Disconnect(SignalName.CrumbleComplete, Callable.From(value));
    }
}

public partial class Cutscene
{
    public class SignalName
    {
        public static readonly string SceneFinished = "SceneFinished";
    }

    public event SceneFinishedEventHandler SceneFinished
    {
        add => Connect(SignalName.SceneFinished, Callable.From(value));
        remove => Disconnect(SignalName.SceneFinished, Callable.From(value));
    }
}
