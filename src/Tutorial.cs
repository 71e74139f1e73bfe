using Godot;

public partial class Tutorial : ColorRect
{
    // Called when the node is entered into the scene tree.
    public override void _Ready()
    {
        Button tutorialButton = GetNode<Button>("Button");
        // Focus lets the button be pressed from keyboard or gamepad without the mouse.
        tutorialButton.GrabFocus();
        tutorialButton.Pressed += () =>
        {
            // QueueFree defers removal to frame end, so the following LoadMap call still runs.
            QueueFree();
            GameManager.instance.LoadMap("Stage1");
        };
    }
}
