// Stand-in for GodotObject, Callable, signals and awaiters, members by name, resources and GD:
// one signal mechanism per object, by name; written from Godot's documentation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    public readonly struct Callable : IEquatable<Callable>
    {
        public readonly Delegate Delegate;
        public Callable(Delegate d) { Delegate = d; }
        public static Callable From(Delegate d) => new(d);
        public bool Equals(Callable other) => Equals(Delegate, other.Delegate);
        public override bool Equals(object obj) => obj is Callable c && Equals(c);
        public override int GetHashCode() => Delegate?.GetHashCode() ?? 0;
    }

    public class GodotObject
    {
        /// <summary>A connection: a handler, or an awaiter of its owner that resumes once.</summary>
        private sealed record Connection(Callable Handler, Action<object[]> Resume, GodotObject Owner);

        private readonly Dictionary<string, List<Connection>> signals = new();
        internal bool freed;

        private List<Connection> Connections(string signal) =>
            signals.TryGetValue(signal, out var list) ? list : signals[signal] = new List<Connection>();

        /// <summary>
        /// Connecting the same callable twice adds a second entry, so it runs twice per emission;
        /// Godot rejects the duplicate with an error.
        /// </summary>
        public void Connect(string signal, Callable callable) => Connections(signal).Add(new(callable, null, null));

        /// <summary>
        /// Disconnecting a callable that is not connected does nothing here; Godot reports an
        /// error.
        /// </summary>
        public void Disconnect(string signal, Callable callable) =>
            Connections(signal).RemoveAll(c => c.Resume == null && c.Handler.Equals(callable));

        public void EmitSignal(string signal, params object[] args)
        {
            if (freed) return;
            // An unknown signal name just gets an empty list; Godot reports an error when a signal
            // that does not exist is emitted.
            var list = Connections(signal);
            foreach (var c in list.ToArray())
            {
                if (c.Resume != null)
                {
                    list.Remove(c);
                    if (!c.Owner.freed) EngineHost.Guard(() => c.Resume(args));
                }
                else if (c.Handler.Delegate.Target is not GodotObject { freed: true })
                    EngineHost.Guard(() => c.Handler.Delegate.DynamicInvoke(args));
            }
        }

        /// <summary>Resumes the awaiting method at the next emission of the signal, unless this object is freed by then.</summary>
        public SignalAwaiter ToSignal(GodotObject source, string signal) => new(source, signal, this);

        public class SignalAwaiter : INotifyCompletion
        {
            private readonly GodotObject source, owner;
            private readonly string signal;
            private object[] result;
            internal SignalAwaiter(GodotObject source, string signal, GodotObject owner) { this.source = source; this.signal = signal; this.owner = owner; }
            public SignalAwaiter GetAwaiter() => this;
            public bool IsCompleted => false;
            public object[] GetResult() => result;
            public void OnCompleted(Action continuation) =>
                source.Connections(signal).Add(new(default, args => { result = args; continuation(); }, owner));
        }

        // Members by name: a script's by its C# name, an engine class's by its snake_case name.
        private static string Pascal(string name) =>
            string.Concat(name.Split('_').Select(p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p[1..]));

        private MemberInfo Member(string name, MemberTypes types)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null; t = t.BaseType)
                foreach (var n in new[] { name, Pascal(name) })
                    if (t.GetMember(n, types, flags).FirstOrDefault() is { } m) return m;
            // Here Set, Get and Call all throw for an unknown name, whereas Godot's Set ignores an
            // unknown property, Get returns null and Call reports an error.
            throw new MissingMemberException(GetType().Name, name);
        }

        public void Set(string property, object value)
        {
            var m = Member(property, MemberTypes.Field | MemberTypes.Property);
            var type = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
            if (value is IConvertible && !type.IsInstanceOfType(value)) value = Convert.ChangeType(value, type);
            if (m is FieldInfo field) field.SetValue(this, value); else ((PropertyInfo)m).SetValue(this, value);
        }

        public object Get(string property)
        {
            var m = Member(property, MemberTypes.Field | MemberTypes.Property);
            return m is FieldInfo f ? f.GetValue(this) : ((PropertyInfo)m).GetValue(this);
        }

        public object Call(string method, params object[] args) =>
            ((MethodInfo)Member(method, MemberTypes.Method)).Invoke(this, args);

        public void SetDeferred(string property, object value) => EngineHost.Defer(() => Set(property, value));

        public void CallDeferred(string method, params object[] args) => EngineHost.Defer(() => Call(method, args));
    }

    public class RefCounted : GodotObject { }

    public class Resource : RefCounted
    {
        internal static readonly Dictionary<string, Resource> Cache = new();
        public string ResourcePath { get; private set; } = "";

        /// <summary>Registers this resource under path, so GD.Load of that path gives it.</summary>
        public void TakeOverPath(string path)
        {
            ResourcePath = path;
            Cache[path] = this;
        }
    }

    /// <summary>A scene; the stand-in builds its node tree with a function instead of reading packed data.</summary>
    public class PackedScene : Resource
    {
        private readonly Func<Node> build;
        public PackedScene(Func<Node> build) { this.build = build; }

        public Node Instantiate()
        {
            var root = build();
            foreach (var n in root.Descendants().Where(n => n.Owner == null)) n.Owner = root;
            return root;
        }

        public T Instantiate<T>() where T : class => (T)(object)Instantiate();
    }

    public static class GD
    {
        private static readonly Random random = new();
        public static int RandRange(int from, int to) => random.Next(from, to + 1);
        public static double RandRange(double from, double to) => from + random.NextDouble() * (to - from);
        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));

        public static T Load<T>(string path) where T : class
        {
            // Nothing is read from disk: only paths registered through TakeOverPath load, unlike
            // Godot's loader.
            if (Resource.Cache.TryGetValue(path, out var res)) return (T)(object)res;
            PrintErr($"ERROR: Cannot open file '{path}'.");
            return null;
        }
    }
}

namespace Godot.Collections
{
    public class Array<T> : System.Collections.Generic.List<T>
    {
        public Array(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }
}

namespace Godot
{
    public enum PropertyHint { None, Range, Enum, Layers2DPhysics = 11 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute { }
}
