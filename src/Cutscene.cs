/*
 * Plays a video and emits SceneFinished when the video ends, or when the play_pause action is
 * pressed.
 */
using Godot;
using System;

public partial class Cutscene : Control
{
	[Signal]
	public delegate void SceneFinishedEventHandler();
	public override void _Ready()
	{
		GetNode<VideoStreamPlayer>("VideoStreamPlayer").Finished += () => CutsceneFinished();
	}

	public virtual void CutsceneFinished(){
		EmitSignal("SceneFinished");
	}

	public override async void _Input(InputEvent @event)
	{
		if (@event.IsActionPressed("play_pause")){
			// The finish is deferred to the next process frame rather than run inside the input
			// handler.
			await ToSignal(GetTree(), "process_frame");
			CutsceneFinished();
		}
	}

}
