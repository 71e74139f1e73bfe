// Stand-in for Godot's 2D physics: collision objects with rectangle shapes under their global
// transforms, raycasts, area overlaps and on-screen notifiers; written from Godot's documentation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Shape2D : Resource { }

public class RectangleShape2D : Shape2D
{
    public Vector2 Size { get; set; } = new(20, 20);
}

public class CollisionShape2D : Node2D
{
    public Shape2D Shape { get; set; }
    public bool Disabled { get; set; }
}

public class CollisionObject2D : Node2D
{
    public uint CollisionLayer { get; set; } = 1;
    public uint CollisionMask { get; set; } = 1;

    /// <summary>The global transform and half size of each enabled rectangle shape.</summary>
    internal IEnumerable<(Transform2D xf, Vector2 half)> Boxes() =>
        children.OfType<CollisionShape2D>().Where(s => !s.Disabled && s.Shape is RectangleShape2D)
            .Select(s => (s.GetGlobalTransform(), ((RectangleShape2D)s.Shape).Size / 2));

    internal bool Overlaps(CollisionObject2D other) =>
        Boxes().Any(a => other.Boxes().Any(b => Physics.Overlap(a, b)));
}

public class StaticBody2D : CollisionObject2D { }

public class Area2D : CollisionObject2D
{
    public class PropertyName
    {
        public static readonly string Monitorable = "monitorable";
    }

    internal List<CollisionObject2D> overlaps = new();
    public bool Monitoring { get; set; } = true;
    public bool Monitorable { get; set; } = true;
    public event Action<Area2D> AreaEntered { add => Connect("area_entered", new(value)); remove => Disconnect("area_entered", new(value)); }
    public event Action<Area2D> AreaExited { add => Connect("area_exited", new(value)); remove => Disconnect("area_exited", new(value)); }
    public Godot.Collections.Array<Area2D> GetOverlappingAreas() => new(overlaps.OfType<Area2D>());
    public Godot.Collections.Array<Node2D> GetOverlappingBodies() => new(overlaps.Where(o => o is not Area2D));
}

public class RayCast2D : Node2D
{
    private GodotObject collider;
    private Vector2 point, normal;
    public Vector2 TargetPosition { get; set; } = new(0, 50);
    public uint CollisionMask { get; set; } = 1;
    public bool CollideWithBodies { get; set; } = true;
    public bool CollideWithAreas { get; set; }
    public bool IsColliding() => collider != null;
    public GodotObject GetCollider() => collider;
    public Vector2 GetCollisionPoint() => point;
    public Vector2 GetCollisionNormal() => normal;

    /// <summary>Finds the nearest shape on the ray that the mask sees, leaving out the parent and shapes that hold the start.</summary>
    public void ForceRaycastUpdate()
    {
        collider = null;
        Vector2 from = GlobalPosition, to = ToGlobal(TargetPosition);
        float best = float.MaxValue;
        foreach (var obj in Physics.Objects(GetTree()))
        {
            // The parent is always left out here; in Godot this is the ExcludeParent setting,
            // which is on by default but can be turned off.
            if (obj == GetParent() || (obj.CollisionLayer & CollisionMask) == 0 || !(obj is Area2D ? CollideWithAreas : CollideWithBodies))
                continue;
            foreach (var box in obj.Boxes())
                if (Physics.Ray(box, from, to) is var (t, n) && t < best)
                {
                    best = t;
                    collider = obj;
                    point = from + (to - from) * t;
                    normal = n;
                }
        }
    }
}

public class VisibleOnScreenNotifier2D : Node2D
{
    private bool onScreen;
    public Rect2 Rect { get; set; } = new(-10, -10, 20, 20);
    public event Action ScreenEntered { add => Connect("screen_entered", new(value)); remove => Disconnect("screen_entered", new(value)); }
    public event Action ScreenExited { add => Connect("screen_exited", new(value)); remove => Disconnect("screen_exited", new(value)); }
    public bool IsOnScreen() => onScreen;

    /// <summary>Compares the rectangle's global bounds with the current camera's view.</summary>
    internal void Update()
    {
        var xf = GetGlobalTransform();
        var corners = new[] { Rect.Position, Rect.End, new(Rect.Position.X, Rect.End.Y), new(Rect.End.X, Rect.Position.Y) }.Select(c => xf * c).ToArray();
        var min = new Vector2(corners.Min(c => c.X), corners.Min(c => c.Y));
        var bounds = new Rect2(min, new Vector2(corners.Max(c => c.X), corners.Max(c => c.Y)) - min);
        var view = GetViewport().GetCamera2D()?.View ?? GetViewportRect();
        if (bounds.Intersects(view) == onScreen) return;
        onScreen = !onScreen;
        EmitSignal(onScreen ? "screen_entered" : "screen_exited");
    }
}

/// <summary>
/// This only notifies: Godot's VisibleOnScreenEnabler2D also disables its target node (the parent
/// by default) while off screen and enables it on screen, but this one changes no node.
/// </summary>
public class VisibleOnScreenEnabler2D : VisibleOnScreenNotifier2D { }

internal static class Physics
{
    /// <summary>The collision objects in the tree whose processing is on.</summary>
    internal static IEnumerable<CollisionObject2D> Objects(SceneTree tree) =>
        tree == null ? Enumerable.Empty<CollisionObject2D>() : tree.Root.Descendants().OfType<CollisionObject2D>().Where(o => o.CanProcess());

    /// <summary>Where a segment enters a box, as a fraction of the segment, with the entered face's outward normal.</summary>
    internal static (float t, Vector2 normal)? Ray((Transform2D xf, Vector2 half) box, Vector2 from, Vector2 to)
    {
        var inv = box.xf.AffineInverse();
        Vector2 a = inv * from, d = inv * to - a;
        if (MathF.Abs(a.X) < box.half.X && MathF.Abs(a.Y) < box.half.Y) return null;
        float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
        var face = Vector2.Zero;
        for (int axis = 0; axis < 2; axis++)
        {
            float p = axis == 0 ? a.X : a.Y, v = axis == 0 ? d.X : d.Y, h = axis == 0 ? box.half.X : box.half.Y;
            if (MathF.Abs(v) < 1e-9f)
            {
                if (MathF.Abs(p) > h) return null;
                continue;
            }
            float t1 = (-MathF.Sign(v) * h - p) / v, t2 = (MathF.Sign(v) * h - p) / v;
            if (t1 > enter)
            {
                enter = t1;
                face = axis == 0 ? new Vector2(-MathF.Sign(v), 0) : new Vector2(0, -MathF.Sign(v));
            }
            exit = MathF.Min(exit, t2);
        }
        if (face == Vector2.Zero || enter > exit || enter < 0 || enter > 1) return null;
        return (enter, box.xf.BasisXform(face).Normalized());
    }

    /// <summary>Separating-axis test of two rotated rectangles; touching edges do not overlap.</summary>
    internal static bool Overlap((Transform2D xf, Vector2 half) a, (Transform2D xf, Vector2 half) b)
    {
        Vector2[] Corners((Transform2D xf, Vector2 half) r) => new[] { new Vector2(-1, -1), new(1, -1), new(1, 1), new(-1, 1) }.Select(c => r.xf * (c * r.half)).ToArray();
        var ca = Corners(a);
        var cb = Corners(b);
        foreach (var axis in new[] { a.xf.X, a.xf.Y, b.xf.X, b.xf.Y }.Select(v => v.Normalized()))
        {
            float minA = ca.Min(axis.Dot), maxA = ca.Max(axis.Dot), minB = cb.Min(axis.Dot), maxB = cb.Max(axis.Dot);
            if (maxA <= minB + 1e-4f || maxB <= minA + 1e-4f) return false;
        }
        return true;
    }

    /// <summary>Recomputes what each monitoring area overlaps and emits area_entered and area_exited for the changes.</summary>
    internal static void UpdateAreas(SceneTree tree)
    {
        var objects = Objects(tree).ToList();
        foreach (var area in objects.OfType<Area2D>())
        {
            var now = !area.Monitoring ? new List<CollisionObject2D>() : objects.Where(o => o != area
                && (o.CollisionLayer & area.CollisionMask) != 0 && (o is not Area2D other || other.Monitorable) && area.Overlaps(o)).ToList();
            var before = area.overlaps;
            area.overlaps = now;
            // Only area_entered and area_exited are sent; bodies are kept in overlaps but never
            // get the body_entered and body_exited signals that Godot emits.
            foreach (var o in before.Except(now).OfType<Area2D>()) area.EmitSignal("area_exited", o);
            foreach (var o in now.Except(before).OfType<Area2D>()) area.EmitSignal("area_entered", o);
        }
    }
}
