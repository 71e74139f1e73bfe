/*
 * When bumped, the brick frees itself, plays a break sound and spawns a crumble effect from its
 * own texture.
 */
using Godot;

public partial class Brick : BumpTile
{
	Sprite2D sprite;

	public override void _Ready()
	{
		base._Ready();
		sprite = GetNode<Sprite2D>("Sprite2D");
	}

	public override void Bump()
	{
		// Freeing is deferred to the end of the frame, so the position and sprite used below stay
		// valid.
		QueueFree();

		GameManager.PlayTempSound("SE_Qua_Pot_Break.wav", GlobalPosition);

		var crumble = new Crumble();
		GameManager.currentMap.AddChild(crumble);
		crumble.GlobalPosition = GlobalPosition;
		crumble.CrumbleSprite(sprite.Texture, new Vector2I(2, 2), 0.7f, 0.016f);
	}
}
