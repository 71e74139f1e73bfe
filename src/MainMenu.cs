/*
 * The menu's actions start the first cutscene, toggle exclusive fullscreen or quit.
 */
using Godot;

public partial class MainMenu : Control
{
	public override void _Ready()
	{
		// Focusing Play at once lets the keyboard or a gamepad navigate the menu.
		GetNode<Control>("%Play").GrabFocus();
	}

	public void Start()
	{
		QueueFree();
		GameManager.instance.LoadCutscene("Cutscene1");
	}

	public void ToggleFullscreen()
	{
		Window window = GetViewport().GetWindow();
		window.Mode = window.Mode == Window.ModeEnum.ExclusiveFullscreen ? Window.ModeEnum.Windowed : Window.ModeEnum.ExclusiveFullscreen;
	}

	public void Quit()
	{
		GetTree().Quit(0);
	}
}
