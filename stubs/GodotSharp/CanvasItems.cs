// Stand-in for Godot's 2D and GUI nodes and their resources: transforms, controls and focus, sprites
// and animations, the camera, curves, tweens, and audio and video players. Nothing is drawn or heard:
// textures, sounds and videos are blank placeholders with a size or a length.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// A node's global transform is its parent CanvasItem's global transform times its own local one.
/// The frame loop drives the time-based nodes through Advance: sprites step through frames, and
/// audio and video players track their length and emit finished. Each Tween on a node in the tree
/// is listed there and applies its PropertyTweeners step by step.
/// </summary>
public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;
    public int ZIndex { get; set; }
    internal virtual Transform2D LocalTransform => Transform2D.Identity;
    public Transform2D GetGlobalTransform() => (GetParent() is CanvasItem p ? p.GetGlobalTransform() : Transform2D.Identity) * LocalTransform;
    public bool IsVisibleInTree() => Visible && IsInsideTree() && (GetParent() is not CanvasItem p || p.IsVisibleInTree());
    public Rect2 GetViewportRect() => GetViewport().GetVisibleRect();
}

public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public float Rotation { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    internal override Transform2D LocalTransform => new(Rotation, Scale, Position);
    private Transform2D ParentTransform => GetParent() is CanvasItem p ? p.GetGlobalTransform() : Transform2D.Identity;

    public Vector2 GlobalPosition
    {
        get => GetGlobalTransform().Origin;
        set => Position = ParentTransform.AffineInverse() * value;
    }

    public Vector2 ToLocal(Vector2 globalPoint) => GetGlobalTransform().AffineInverse() * globalPoint;
    public Vector2 ToGlobal(Vector2 localPoint) => GetGlobalTransform() * localPoint;
}

public class Control : CanvasItem
{
    public Vector2 Position { get; set; }
    public Vector2 GlobalPosition => GetGlobalTransform().Origin;
    internal override Transform2D LocalTransform => new(0, Vector2.One, Position);
    public void GrabFocus() => GetViewport().focus = this;
    public bool HasFocus() => GetViewport()?.GuiGetFocusOwner() == this;
}

public class ColorRect : Control { }

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class Button : Control
{
    public string Text { get; set; } = "";
    public event Action Pressed { add => Connect("pressed", new(value)); remove => Disconnect("pressed", new(value)); }
}

public class Texture2D : Resource
{
    public virtual Vector2 GetSize() => Vector2.Zero;
}

public class PlaceholderTexture2D : Texture2D
{
    public Vector2 Size { get; set; } = Vector2.One;
    public override Vector2 GetSize() => Size;
}

public class Sprite2D : Node2D
{
    public Texture2D Texture { get; set; }
    public bool Centered { get; set; } = true;
    public bool RegionEnabled { get; set; }
    public Rect2 RegionRect { get; set; }
}

public class SpriteFrames : Resource
{
    private sealed class Animation { public List<Texture2D> Frames = new(); public double Speed = 5; public bool Loop = true; }
    private readonly Dictionary<string, Animation> animations = new() { ["default"] = new() };
    /// <summary>
    /// A repeated name replaces the animation here, where Godot refuses it. An unknown name throws
    /// below instead of giving an error and a default.
    /// </summary>
    public void AddAnimation(string anim) => animations[anim] = new();
    public void AddFrame(string anim, Texture2D texture) => animations[anim].Frames.Add(texture);
    public void SetAnimationLoop(string anim, bool loop) => animations[anim].Loop = loop;
    public bool GetAnimationLoop(string anim) => animations[anim].Loop;
    public double GetAnimationSpeed(string anim) => animations[anim].Speed;
    public int GetFrameCount(string anim) => animations[anim].Frames.Count;
    public Texture2D GetFrameTexture(string anim, int idx) => animations[anim].Frames[idx];
}

public class AnimatedSprite2D : Node2D
{
    private double progress;
    private bool playing;
    public SpriteFrames SpriteFrames { get; set; }
    public string Animation { get; set; } = "default";
    public int Frame { get; set; }
    public event Action AnimationFinished { add => Connect("animation_finished", new(value)); remove => Disconnect("animation_finished", new(value)); }
    public bool IsPlaying() => playing;

    /// <summary>Plays the named animation (the current one when empty) from its start, or goes on if it already plays.</summary>
    public void Play(string name = "", float customSpeed = 1, bool fromEnd = false)
    {
        // customSpeed and fromEnd are ignored here. Godot scales the speed by the first and starts
        // from the last frame with the second.
        if (name == "") name = Animation;
        if (playing && name == Animation) return;
        if (name != Animation) { Animation = name; Frame = 0; }
        progress = 0;
        playing = true;
    }

    public void Stop()
    {
        playing = false;
        Frame = 0;
    }

    internal override void Advance(double delta)
    {
        if (!playing || SpriteFrames == null) return;
        // Only the animation's speed sets the pace. Godot also weighs per-frame durations and
        // speed scales, and emits frame_changed, which this sprite never does.
        progress += delta * SpriteFrames.GetAnimationSpeed(Animation);
        for (; progress >= 1 - 1e-9; progress -= 1)
        {
            if (Frame + 1 < SpriteFrames.GetFrameCount(Animation)) Frame++;
            else if (SpriteFrames.GetAnimationLoop(Animation)) Frame = 0;
            else
            {
                playing = false;
                EmitSignal("animation_finished");
                return;
            }
        }
    }
}

public class Camera2D : Node2D
{
    public enum AnchorModeEnum { FixedTopLeft, DragCenter }
    public AnchorModeEnum AnchorMode { get; set; } = AnchorModeEnum.DragCenter;
    /// <summary>
    /// Each entering camera takes over the viewport here. Godot makes a camera current only when it
    /// is enabled and no other camera is current.
    /// </summary>
    internal override void OnEnter() => GetViewport().camera = this;

    /// <summary>The part of the world the camera shows.</summary>
    internal Rect2 View
    {
        get
        {
            var size = GetViewportRect().Size;
            return new(GlobalPosition - (AnchorMode == AnchorModeEnum.DragCenter ? size / 2 : Vector2.Zero), size);
        }
    }
}

/// <summary>A curve through its points; the stand-in interpolates linearly between them.</summary>
public class Curve : Resource
{
    private readonly List<Vector2> points = new();

    public int AddPoint(Vector2 position, float leftTangent = 0, float rightTangent = 0)
    {
        points.Add(position);
        points.Sort((a, b) => a.X.CompareTo(b.X));
        return points.IndexOf(position);
    }

    public float Sample(float offset)
    {
        if (points.Count == 0) return 0;
        if (offset <= points[0].X) return points[0].Y;
        for (int i = 1; i < points.Count; i++)
            if (offset <= points[i].X)
                return Mathf.Lerp(points[i - 1].Y, points[i].Y, (offset - points[i - 1].X) / (points[i].X - points[i - 1].X));
        return points[^1].Y;
    }
}

public class Tweener : RefCounted { }

public class PropertyTweener : Tweener
{
    private readonly GodotObject target;
    private readonly string property;
    private readonly object final;
    private object initial;
    internal double delay, duration;

    internal PropertyTweener(GodotObject target, string property, object final, double duration)
    {
        this.target = target; this.property = property; this.final = final; this.duration = duration;
    }

    public PropertyTweener SetDelay(double delay)
    {
        this.delay = delay;
        return this;
    }

    /// <summary>Sets the property for the time since its step started; the value moves linearly.</summary>
    internal void Apply(double elapsed)
    {
        if (elapsed < delay || target.freed) return;
        initial ??= target.Get(property);
        float t = (float)Math.Min(1, duration <= 0 ? 1 : (elapsed - delay) / duration);
        // Only Vector2 and float values move gradually. Other values keep their start until the
        // end and then jump, while Godot interpolates types such as colors.
        target.Set(property, final switch
        {
            Vector2 to => (Vector2)initial + (to - (Vector2)initial) * t,
            float to => Mathf.Lerp((float)initial, to, t),
            _ => t < 1 ? initial : final,
        });
    }
}

/// <summary>Runs its tweeners in steps: one after another, or together after SetParallel.</summary>
public class Tween : RefCounted
{
    public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }
    public enum EaseType { In, Out, InOut, OutIn }

    public class SignalName
    {
        public static readonly string Finished = "finished";
    }

    private readonly List<List<PropertyTweener>> steps = new();
    private bool parallel, running = true;
    private double elapsed;
    internal readonly Node bound;

    internal Tween(Node bound)
    {
        this.bound = bound;
        bound.GetTree()?.tweens.Add(this);
    }

    public event Action Finished { add => Connect("finished", new(value)); remove => Disconnect("finished", new(value)); }
    public Tween SetParallel(bool parallel = true) { this.parallel = parallel; return this; }
    /// <summary>
    /// Transition and ease are ignored, so tweens here stay linear.
    /// </summary>
    public Tween SetTrans(TransitionType trans) => this;
    public Tween SetEase(EaseType ease) => this;
    public bool IsRunning() => running;
    public void Kill() => running = false;

    public PropertyTweener TweenProperty(GodotObject @object, string property, object finalVal, double duration)
    {
        var tweener = new PropertyTweener(@object, property, finalVal, duration);
        if (!parallel || steps.Count == 0) steps.Add(new());
        steps[^1].Add(tweener);
        return tweener;
    }

    /// <summary>Advances the current step; false once the tween has finished or was killed.</summary>
    internal bool Step(double delta)
    {
        if (!running || bound.freed) return running = false;
        if (!bound.CanProcess()) return true;
        elapsed += delta;
        var step = steps[0];
        foreach (var t in step) t.Apply(elapsed);
        if (elapsed < step.Max(t => t.delay + t.duration) - 1e-9) return true;
        steps.RemoveAt(0);
        elapsed = 0;
        if (steps.Count > 0) return true;
        running = false;
        EmitSignal("finished");
        return false;
    }
}

/// <summary>A blank sound: only its length, in seconds.</summary>
public class AudioStream : Resource
{
    public double Length { get; set; }
    public double GetLength() => Length;
}

/// <summary>A blank video: only its length, in seconds.</summary>
public class VideoStream : Resource
{
    public double Length { get; set; }
}

public class AudioStreamPlayer2D : Node2D
{
    private double position;
    public AudioStream Stream { get; set; }
    public string Bus { get; set; } = "Master";
    public bool Playing { get; private set; }
    public event Action Finished { add => Connect("finished", new(value)); remove => Disconnect("finished", new(value)); }

    public void Play(float fromPosition = 0)
    {
        position = fromPosition;
        Playing = Stream != null;
    }

    public void Stop() => Playing = false;

    internal override void Advance(double delta)
    {
        if (!Playing || (position += delta) < Stream.Length - 1e-9) return;
        Playing = false;
        EmitSignal("finished");
    }
}

public class VideoStreamPlayer : Control
{
    private double position;
    private bool playing;
    public VideoStream Stream { get; set; }
    public bool Autoplay { get; set; }
    public event Action Finished { add => Connect("finished", new(value)); remove => Disconnect("finished", new(value)); }
    public bool IsPlaying() => playing;

    public void Play()
    {
        position = 0;
        playing = Stream != null;
    }

    public void Stop() => playing = false;

    internal override void OnReady()
    {
        if (Autoplay) Play();
    }

    internal override void Advance(double delta)
    {
        if (!playing || (position += delta) < Stream.Length - 1e-9) return;
        playing = false;
        EmitSignal("finished");
    }
}
