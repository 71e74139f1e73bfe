using Godot;

public partial class CameraArea : Area2D
{	
	[Export] public bool lockLeft = false;
	[Export] public bool lockTop = false;
	[Export] public bool lockBottom = false;
	[Export] public bool lockRight = false;

	public override void _Ready()
	{
		// Any area entering claims the camera; DetachCam is not subscribed here.
		AreaEntered += (area) => AttachCam(area);
	}

	public void AttachCam(Area2D area){
		GameManager.camera.camArea = this;
	}

	public void DetachCam(Area2D area){
		// Only a player's area can release the camera, and only if this region still holds it.
		if (area.GetParent() is not PlayerController) return;
		if (GameManager.camera.camArea == this){
			GameManager.camera.camArea = null;
		}
	}

}
