/*
 * Hands the shared camera a reference to this area while a player's area overlaps it, and takes it
 * back on exit; the four exported lock flags are stored here for the camera to read.
 */
using Godot;

public partial class CameraArea : Area2D
{	
	[Export] public bool lockLeft = false;
	[Export] public bool lockTop = false;
	[Export] public bool lockBottom = false;
	[Export] public bool lockRight = false;

	public override void _Ready()
	{
		// Only a player's area claims and releases the camera.
		AreaEntered += (area) => AttachCam(area);
		AreaExited += (area) => DetachCam(area);
	}

	public void AttachCam(Area2D area){
		if (area.GetParent() is not PlayerController) return;
		GameManager.camera.camArea = this;
	}

	public void DetachCam(Area2D area){
		if (area.GetParent() is not PlayerController) return;
		// The reference is cleared only if it is still this area, so leaving an old area after
		// entering a new one keeps the new one.
		if (GameManager.camera.camArea == this){
			GameManager.camera.camArea = null;
		}
	}

}
