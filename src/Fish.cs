/*
 * Holds a fish enemy at its spawn point until it comes on screen, then after a random delay
 * launches it with random velocity and gravity; going off screen puts it back at rest. The
 * enabler's screen signals drive Appear and Disappear, which share the appeared flag. Stomping
 * spawns a death effect on the current map before the base handling.
 */
using Godot;
using System;

public partial class Fish : Enemy
{
    private VisibleOnScreenEnabler2D enabler;

    [Export]
    private PackedScene deathEffect;

    [Export]
    private Vector2 minFishVelocity = new Vector2(-2, -4);
    [Export]
    private Vector2 maxFishVelocity = new Vector2(2, -6);

    [Export]
    private float minFishGrav = 0.1f;
    [Export]
    private float maxFishGrav = 0.15f;

    [Export]
    private float minFishDelay = 0.016f;
    [Export]
    private float maxFishDelay = 0.5f;

    private Vector2 spawnPos;
    private AudioHandler sounds;

    private bool appeared = false;

    public override void EntReady()
	{
        base.EntReady();

		sounds = GetNode<AudioHandler>("Sounds");

        spawnPos = GlobalPosition;

        noclip = true;

        enabler = GetNode<VisibleOnScreenEnabler2D>("Enabler");

		enabler.ScreenEntered += () => Appear();
        enabler.ScreenExited += () => Disappear();
    }

	public void Disappear()
	{
        appeared = false;
        GlobalPosition = spawnPos;
        gravity = 0;
        velocity = Vector2.Zero;
    }

    public async void Appear()
	{
        // Keeps a second screen entry from starting another jump while one is pending or under
        // way.
        if (appeared) return;

        appeared = true;
        await ToSignal(GetTree().CreateTimer(GD.RandRange(minFishDelay, maxFishDelay)), "timeout");
        // A Disappear during the delay cancels the jump.
        if (!appeared) return;

        float randX = (float)GD.RandRange(minFishVelocity.X, maxFishVelocity.X);
        float randY = (float)GD.RandRange(minFishVelocity.Y, maxFishVelocity.Y);

        velocity = new Vector2(randX, randY);
        gravity = (float)GD.RandRange(minFishGrav, maxFishGrav);

        // Faces the fish along its horizontal direction; a zero X velocity gives a zero sign, so
        // the next line restores a unit scale.
        Scale = new Vector2(Mathf.Sign(velocity.X), Scale.Y);
        if (Scale.X == 0) Scale = Vector2.One;

        sounds.PlaySound("Fish");
    }

    public override void Stomped(Vector2 playerPos)
    {
        Node2D death = deathEffect.Instantiate<Node2D>();
        GameManager.currentMap.AddChild(death);
        death.GlobalPosition = GlobalPosition;

        base.Stomped(playerPos);
    }
}
