/*
 * A one-shot sound on the Sounds bus that frees itself after playing.
 */
using Godot;

public partial class TempSound : AudioStreamPlayer2D
{
	public override void _EnterTree()
	{
		Bus = "Sounds";
		Play();
		Finished += () => QueueFree();
	}
}
