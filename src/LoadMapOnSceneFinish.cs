/*
 * Waits for the owning cutscene to finish, then loads the exported target (tutorial, credits or a
 * named map) and frees the cutscene.
 */
using Godot;

public partial class LoadMapOnSceneFinish : Control
{
	[Export] 
	string nextMap = "Stage1";

	public override void _Ready()
	{
		Cutscene scene = GetOwner<Cutscene>();
		scene.SceneFinished += () =>
		{
			// Load tutorial map if Tutorial
			switch (nextMap)
			{
				case ("Tutorial"):
					GameManager.instance.LoadTutorial();
					break;
				case ("Credits"):
					GameManager.instance.LoadCredits();
					break;
				default:
					// Any other name, such as the default Stage1, is passed straight to LoadMap.
					GameManager.instance.LoadMap(nextMap);
					break;
			}

			scene.QueueFree();
		};
	}
}
