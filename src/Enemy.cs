using Godot;
using System;

/// <summary>
/// Used for all enemies that Sonic can jump on to defeat.
/// </summary>
public partial class Enemy : Entity
{
    /// Action performed when Sonic lands on the enemy. Defaults to QueueFree()
    public virtual void Stomped(Vector2 playerPos)
    {
        // Subclasses with other defeat behaviour override this entirely.
        QueueFree();
    }
}
