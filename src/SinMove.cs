/*
 * Bobs the sprite up and down around its starting Y on a sine wave, scaled by height and speed.
 */
using Godot;

public partial class SinMove : Sprite2D
{
	[Export] private float height = 2, speed = 1;
	private float startPos, time;

	public override void _Ready()
	{
		startPos = GlobalPosition.Y;
	}

	public override void _Process(double delta)
	{
		time += (float)delta;
		var value = Mathf.Sin(time * speed) * height;
		GlobalPosition = new Vector2(GlobalPosition.X, startPos + value);
	}
}
