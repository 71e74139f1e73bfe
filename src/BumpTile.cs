/*
 * Bounces the tile's Sprite2D child up and back with a tween, and releases its stored scenes one
 * at a time into the current map. Bump starts Bounce and waits for BounceEnded, which Bounce emits
 * once its tween finishes. ReleaseItem walks an index through the exported scenes.
 */
using Godot;
using System;

public partial class BumpTile : Area2D {
    static float bounceHeight = 3;
    static float bounceTime = 0.2f;
    [Signal] public delegate void BounceEndedEventHandler();
    Tween bounceTween;
    protected AudioHandler sounds;
    [Export] PackedScene[] contains;
    [Export] Vector2 releaseOffset = new Vector2();
    int currentItem = 0;
    public override void _Ready() {
        base._Ready();
        sounds = GetNode<AudioHandler>("Sounds");
    }
    public async virtual void Bump() {
        Bounce();
        await ToSignal(this, SignalName.BounceEnded);
    }
    public async void Bounce(bool stopHalfway = false) {
        bounceTween?.Kill();
        var sprite = GetNode<Sprite2D>("Sprite2D");
        sprite.Position = Vector2.Zero;
        bounceTween = CreateTween();
        bounceTween.SetTrans(Tween.TransitionType.Sine);
        bounceTween.SetEase(Tween.EaseType.Out);
        // The sprite rises 3 units over 0.1 s, and the optional return takes another 0.1 s.
        bounceTween.TweenProperty(sprite, "position", Vector2.Up * bounceHeight, bounceTime / 2);
        if (!stopHalfway) {
            bounceTween.SetEase(Tween.EaseType.In);
            bounceTween.TweenProperty(sprite, "position", Vector2.Zero, bounceTime / 2);
        }
        await ToSignal(bounceTween, Tween.SignalName.Finished);
        bounceTween = null;
        EmitSignal(SignalName.BounceEnded);
    }
    public bool ReleaseItem() {
        if (contains.Length == 0) return false;
        var item = contains[currentItem].Instantiate<Node2D>();
        GameManager.currentMap.AddChild(item);
        item.GlobalPosition = GlobalPosition + releaseOffset;
        currentItem++;
        // True while scenes remain: with two scenes, the first call returns true and the second
        // returns false.
        return currentItem < contains.Length;
    }
}
