using Godot;

public partial class Coin : Collectable {
    public override void OnCollected(Area2D collectedBy) {
        // Anything that collects the coin frees it, but only a player gets the coin counted.
        if (collectedBy.GetOwner<Node>() is PlayerController plr) { //* This is an extra condition that means it runs because a player touched it.
            plr.CollectedCoin();
        }
        GameManager.PlayTempSound("2150_coin.mp3", GlobalPosition);
        base.OnCollected(collectedBy);
    }
}
