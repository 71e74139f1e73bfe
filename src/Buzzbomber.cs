using Godot;
using System;

public partial class Buzzbomber : Enemy
{
    /// Speed at which the Buzzbomber moves while walking
    [Export] float walkSpeed = 1;
    /// Speed at which the Buzzbomber moves while expelled from its shell
    [Export] float kickSpeed = 4;
    AudioHandler sounds;
    AnimatedSprite2D sprite;
    Area2D hitBox;
    BuzzState state = BuzzState.Walk;

    private enum BuzzState
    {
        Walk,
        Shell,
        ShellKicked
    }

    public override void EntReady()
    {
        sprite = GetNode<AnimatedSprite2D>("Sprite");
        sprite.Play("Walk");

        hitBox = GetNode<Area2D>("Hitbox");

        sounds = GetNode<AudioHandler>("Sounds");

        GetNode<Area2D>("BoundBox").AreaEntered += (area) => PlayerTouched(area);
    }

    public override void EntProcess()
    {
        switch (state)
        {
            case BuzzState.Walk:
                // Scale.X doubles as facing, so flipping it in JustHitWall reverses movement.
                velocity.X = Scale.X * walkSpeed;
                break;
            case BuzzState.ShellKicked:
                velocity.X = Scale.X * kickSpeed;
                break;
            default:
                break;
        }   
    }

    private void PlayerTouched(Area2D area)
    {
        KickShell(area.GlobalPosition);
    }

    /// Kick the shell out of the Buzzbomber at a specific position
    public void KickShell(Vector2 pos)
    {
        // Only a resting shell can be kicked; walking or already sliding Buzzbombers ignore
        // touches.
        if (state == BuzzState.Shell)
        {
            sounds.PlaySound("Engine");

            // Deferred because this can run from an AreaEntered callback, where monitoring
            // properties cannot be changed directly.
            hitBox.SetDeferred(Area2D.PropertyName.Monitorable, true);
            state = BuzzState.ShellKicked;

            // Faces away from the kicker: a kick from the left (pos.X below GlobalPosition.X)
            // gives Scale.X 1, so it slides rightwards at kickSpeed.
            Scale = new Vector2(pos.X < GlobalPosition.X ? 1 : -1, Scale.Y);
            velocity.X = Scale.X * kickSpeed;
        }
    }

    public override async void Stomped(Vector2 playerPos)
    {
        switch (state)
        {
            default:
                sounds.StopSound("Engine");

                hitBox.Monitorable = false;
                sprite.Play("Shell");
                // Waits one physics frame before stopping and entering Shell, so the same stomp
                // cannot also kick the shell.
                await ToSignal(GetTree(), "physics_frame");
                velocity.X = 0;
                state = BuzzState.Shell;
                break;
            case BuzzState.Shell:
                KickShell(playerPos);
                break;
        }
    }

    public override void JustHitWall()
    {
        Scale = new Vector2(-Scale.X, Scale.Y);
    }
}
