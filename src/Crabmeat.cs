/*
 * Walks sideways and turns at walls; when stomped it loses its hit areas, ignores collisions,
 * spins away along deathVelocity and is freed once it leaves the screen.
 */
using Godot;

public partial class Crabmeat : Enemy
{
    /// The speed at which the Crabmeat will move
    [Export] float moveSpeed = 1;
    /// The speed at which the Crabmeat will spin when stomped
    [Export] float deathSpinSpeed = 1;
    [Export] Vector2 deathVelocity;
    bool dead = false;

    public override void EntReady()
    {
        GetNode<AnimatedSprite2D>("Sprite").Play();
    }

    public override void EntProcess()
    {
        if (dead)
        {
            Rotation += deathSpinSpeed * entDelta;
        }

        // Moves against Scale.X: Scale.X 1 gives velocity.X of -moveSpeed, leftwards.
        velocity.X = dead ? deathVelocity.X : -moveSpeed * Scale.X;
    }

    public override void JustHitWall()
    {
        // Turns only when the wall it hit lies in its walking direction.
        if (HitLeftWall() && Scale.X == 1 || HitRightWall() && Scale.X == -1)
            Scale = new Vector2(-Scale.X, Scale.Y);
    }

    public override void Stomped(Vector2 playerPos)
    {
        velocity = deathVelocity;
        dead = true;
        noclip = true;

        GetNode<Area2D>("BoundBox").QueueFree();
        GetNode<Area2D>("Hitbox").QueueFree();
        
        // Freeing waits for screen exit so the spinning fall stays visible.
        GetNode<VisibleOnScreenEnabler2D>("VisibleOnScreenEnabler2D").ScreenExited += () => QueueFree();
    }
}
