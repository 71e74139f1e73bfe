/*
 * Exposes a camera target and sets the MidiPlayer's key_shift to a random value from -3 to 3.
 */
using Godot;

public partial class Map : Node2D
{
	[Export]
	public Node2D camTarget;
	
	public Node music;
	public override void _Ready()
	{
		music = GetNode("MidiPlayer");
		music.Set("key_shift", GD.RandRange(-3, 3));
	}
}
