using Godot;

public partial class SpriteEffect : AnimatedSprite2D
{
    // Called when the node is entered into the scene tree.
    public override void _Ready()
    {
        Play();
        // Subscribed after Play; a looping animation never raises AnimationFinished.
        AnimationFinished += () => QueueFree();
    }
}
