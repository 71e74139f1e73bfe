/*
 * When the intro cutscene ends, it loads the main menu and frees itself.
 */
using Godot;

public partial class IntroVideo : Cutscene
{
	public override void CutsceneFinished()
	{
		GameManager.instance.LoadMenu();
		QueueFree();
	}
}
