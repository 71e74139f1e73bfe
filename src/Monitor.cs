/*
 * When bumped, bounces, then falls each physics frame until it overlaps a body, where it spawns an
 * explosion, releases its item and frees itself.
 */
using Godot;

public partial class Monitor : BumpTile
{
	[Export] private float fallSpeed = 3.5f;
	[Export] private PackedScene explosionScene;

    public override async void Bump()
    {
        Bounce(false);
        await ToSignal(this, SignalName.BounceEnded);
        // Overlap detection must be on, or the fall loop below never ends.
        Monitoring = true; CollisionLayer = 0;

        var tree = GetTree();
		sounds.PlaySound("Fall");
        while(GetOverlappingBodies().Count == 0) 
		{
			await ToSignal(tree, "physics_frame");
            Position += Vector2.Down * fallSpeed * Entity.entDelta;
		}

		var explosion = explosionScene.Instantiate<Node2D>();
		GameManager.currentMap.AddChild(explosion);
		explosion.GlobalPosition = GlobalPosition;
		ReleaseItem();
		QueueFree();
    }
}
