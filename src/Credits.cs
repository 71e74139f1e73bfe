/*
 * Scrolls the credits label upward each frame, then returns to the menu and removes itself once
 * the label passes the end position.
 */
using Godot;

public partial class Credits : Control
{
	private Label credText; 
	[Export] private float endPosition = -650;
	[Export] private float scrollSpeed = 1;
	
	public override void _Ready()
	{
		credText = GetNode<Label>("Label");
	}

	public override void _Process(double delta)
	{
		// With the default speed of 1, one frame of 1/60 second moves the label 1 pixel.
		credText.Position += Vector2.Up * (scrollSpeed* (float)delta * 60);
		if (credText.Position.Y < endPosition){
			GameManager.instance.LoadMenu();
			QueueFree();
		}
	}

}
