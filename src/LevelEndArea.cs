/*
 * Any entering area loads an empty map name, starts the exported cutscene and frees the owner.
 */
using Godot;

public partial class LevelEndArea : Area2D {
	[Export] private string cutscene = "Cutscene2";
	public override void _Ready() {
		AreaEntered += (area) => {
			GameManager.instance.LoadMap("");
			GameManager.instance.LoadCutscene(cutscene);
			GetOwner<Node>().QueueFree();
		};
	}
}
