/*
 * Turns into a crumble effect half a second after it is first stood on, playing a dust sound and
 * freeing itself.
 */
using Godot;

public partial class CrumblePlatform : Area2D {
    Sprite2D sprite;
    bool crumbling = false;
    float delay = 0.5f;
    public override void _Ready() {
        sprite = GetNode<Sprite2D>("Sprite");
    }
    public async void StoodOn() {
        // The flag ignores repeat calls during the delay, so only one crumble spawns.
        if (crumbling) return;
        crumbling = true;
        await ToSignal(GetTree().CreateTimer(delay), "timeout");
        Crumble crumble = new Crumble();
        GameManager.currentMap.AddChild(crumble);
        crumble.GlobalPosition = GlobalPosition;
        GameManager.PlayTempSound("dust.wav", GlobalPosition);
        crumble.CrumbleSprite(sprite.Texture, new Vector2I(8, 8), 0.5f, 0.016f);
        QueueFree();
    }
}
