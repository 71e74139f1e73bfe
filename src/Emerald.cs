/*
 * Enables homing and plays a sound only for a player, but the emerald is freed whatever area
 * touches it.
 */
using Godot;

public partial class Emerald : Collectable {
    public override void OnCollected(Area2D collectedBy) {
        if (collectedBy.GetOwner<Node>() is PlayerController plr) {
            GameManager.PlayTempSound("emerald.wav", GlobalPosition);
            plr.canHoming = true;
        }
        base.OnCollected(collectedBy);
    }
}
