/*
 * Plays and stops the child 2D sound players by node name, after routing each one to the "Sounds"
 * bus when the node is ready.
 */
using Godot;
using System.Collections.Generic;

public partial class AudioHandler : Node2D
{

	public override void _Ready()
	{
		foreach (Node child in GetChildren()){
			if (child is AudioStreamPlayer2D sound){
				// Add throws if two child players share a name, and PlaySound or StopSound throw
				// for a name that is not stored.
				sounds.Add(sound.Name, sound);
				sound.Bus = "Sounds";
			}
		}
	}

	private Dictionary<string,AudioStreamPlayer2D> sounds = new();

	public void PlaySound(string name){
		sounds[name].Play();
	}

	public void StopSound(string name){
		sounds[name].Stop();
	}



}
