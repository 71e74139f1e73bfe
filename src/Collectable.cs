/*
 * Frees itself when any area enters; subclasses extend OnCollected, then call the base.
 */
using Godot;

public partial class Collectable : Area2D {
    public override void _Ready() {
        AreaEntered += area => OnCollected(area);
    }
    public virtual void OnCollected(Area2D collectedBy) {
        QueueFree();
    }
}
