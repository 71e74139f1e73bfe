/*
 * Provides static access to one scene-loading node, a shared camera, the current map and its name.
 * Each Load method instances a packed scene as a child. LoadMap also frees the previous map and
 * moves the camera into the new one. Its physics step sets the frame-rate scale entities use.
 */
using Godot;

public partial class GameManager : Node
{
	public static GameManager instance;

	/// <summary>
	/// One camera is reused across maps by reparenting it.
	/// </summary>
	public static GameCamera camera = new GameCamera();
	public static Map currentMap;
	public static string mapName;

	public override void _Ready()
	{
		instance = this;
		LoadIntroVideo();
	}

	private void LoadIntroVideo()
	{
		PackedScene scene = GD.Load<PackedScene>("res://Scenes/Cutscenes/Intro.tscn");
		AddChild(scene.Instantiate());
	}

	public void LoadMenu()
	{
		currentMap = null;
		PackedScene scene = GD.Load<PackedScene>("res://Scenes/Menus/MainMenu.tscn");
		AddChild(scene.Instantiate());
	}

	public void LoadTutorial()
	{
		currentMap = null;
		PackedScene scene = GD.Load<PackedScene>("res://Scenes/Tutorial.tscn");
		AddChild(scene.Instantiate());
	}

	public void LoadCutscene(string scene)
	{
		currentMap = null;
		PackedScene packed = GD.Load<PackedScene>($"res://Scenes/Cutscenes/{scene}.tscn");
		AddChild(packed.Instantiate());
	}

	public void LoadCredits()
	{
		currentMap = null;
		PackedScene scene = GD.Load<PackedScene>("res://Scenes/Credits.tscn");
		AddChild(scene.Instantiate());
	}

	public void LoadMap(string name)
	{
		if (currentMap != null)
		{
			camera.GetParent().RemoveChild(camera); // Keep camera from being caught by QueueFree on current map
			// The old area belongs to the freed map.
			camera.camArea = null;
			currentMap.QueueFree();
			mapName = "";
			currentMap = null;
		}

		// An empty name only unloads.
		if (name == "")
		{
			return;
		}

		currentMap = GD.Load<PackedScene>($"res://Scenes/Maps/{name}.tscn").Instantiate<Map>();
		AddChild(currentMap);
		// SetTarget then centers the camera on the map's camTarget.
		currentMap.AddChild(camera);
		mapName = name;
		camera.SetTarget(currentMap.camTarget);
	}

	public override void _PhysicsProcess(double delta)
	{
		// Scales to 60 Hz frames: a 30 Hz step of about 0.033 gives 2.0.
		Entity.entDelta = (float)delta * 60;
	}

	public static void PlayTempSound(string file, Vector2 position)
	{
		var sound = new TempSound();
		sound.Stream = GD.Load<AudioStream>($"res://Audio/sounds/{file}");
		// Requires a loaded map, since the sound is parented to it.
		currentMap.AddChild(sound);
		sound.GlobalPosition = position;
	}
}
