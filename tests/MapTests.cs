/*
 * Checks Stage1's objects after LoadStage: homing lock-on, stomps and bounces, the Crabmeat,
 * Buzzbomber and Fish, bricks and monitors hit from below, crumbling platforms and the Crumble
 * helper, the level end and the bobbing cloud. Positions are Stage1 coordinates. Results are read
 * from nodes the game adds to the map, such as TempSound, SpriteEffect and Crumble.
 */
using System.Linq;
using Godot;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// Builds an 8 by 8 area on the given collision layer with Monitoring off, so it can only be
    /// detected by other areas. Here layer 2 is used as a homing target and layer 32 as a shell
    /// kicker.
    /// </summary>
    private static Area2D AreaAt(Vector2 at, uint layer)
    {
        var area = new Area2D { CollisionLayer = layer, Monitoring = false };
        area.AddChild(new CollisionShape2D { Shape = new RectangleShape2D { Size = new Vector2(8, 8) } });
        GameManager.currentMap.AddChild(area);
        area.GlobalPosition = at;
        return area;
    }

    /// <summary>
    /// Steps one frame per sample and keeps the closest distance seen, so a node that passes
    /// through the point counts even if it has moved on by the last frame.
    /// </summary>
    private static float MinDistance(Node2D node, Vector2 to, int frames) =>
        Enumerable.Range(0, frames).Min(_ => { Frames(1); return node.GlobalPosition.DistanceTo(to); });

    [Fact]
    public void HomingLocksOnTheNearestAreaAndAJumpInTheAirFliesThePlayerToIt()
    {
        var player = LoadStage();
        player.canHoming = true;
        // Two targets sit on layer 2, and the reticle must pick the one at (130, 70) and play the
        // lock-on sound.
        var near = AreaAt(new Vector2(130, 70), 2);
        AreaAt(new Vector2(40, 70), 2);
        Frames(2);
        var reticle = player.GetNode<AnimatedSprite2D>("Reticle");
        Assert.True(reticle.Visible);
        Assert.Equal(near.GlobalPosition, reticle.GlobalPosition);
        Assert.True(player.GetNode<AudioStreamPlayer2D>("Sounds/LockOn").Playing);
        // Three frames of Z jump and one frame releases it. The next Z press in the air starts
        // homing and hides the reticle. Within 62 frames the player must come within 0.01 of the
        // target.
        Frames(3, Key.Z);
        Frames(1);
        Frames(1, Key.Z);
        Assert.False(reticle.Visible);
        Assert.True(player.GetNode<AudioStreamPlayer2D>("Sounds/Homing").Playing);
        Assert.True(MinDistance(player, near.GlobalPosition, 62) < 0.01f);
    }

    [Fact]
    public void StompDefeatsTheEnemyAndBouncesAndHeldJumpReflectsTheFallWithinLimits()
    {
        var player = LoadStage();
        var crab = Map<Crabmeat>("Crabmeat");
        player.GlobalPosition = crab.GlobalPosition + new Vector2(0, -30);
        // Waits up to 20 frames for the stomp bounce to reach exactly -1 + 0.12, then asserts it
        // in case the loop ran out.
        for (int i = 0; i < 20 && !player.velocity.Y.Equals(-1 + 0.12f); i++) Frames(1);
        Assert.Equal(-1 + 0.12f, player.velocity.Y, 3);
        // A stomped Crabmeat turns noclip, loses its Hitbox child and leaves a TempSound on the
        // map. It spins within 30 frames and is freed within 90 more.
        Assert.True(crab.noclip);
        Assert.DoesNotContain(crab.GetChildren(), n => n.Name == "Hitbox");
        Assert.Contains(GameManager.currentMap.GetChildren(), n => n is TempSound);
        Frames(30);
        Assert.NotEqual(0, crab.Rotation);
        Frames(90);
        Assert.False(crab.IsInsideTree());
        var buzz = Map<Buzzbomber>("Buzzbomber");
        player.GlobalPosition = buzz.GlobalPosition + new Vector2(0, -100);
        // Holding Z through the fall onto the Buzzbomber gives -3 + 0.12 instead of -1 + 0.12. The
        // loop stops once the player moves upward.
        for (int i = 0; i < 60 && player.velocity.Y >= 0; i++) Frames(1, Key.Z);
        Assert.Equal(-3 + 0.12f, player.velocity.Y, 3);
    }

    [Fact]
    public void AStompedFishLeavesItsDeathEffectThatPlaysOnceAndFreesItself()
    {
        var player = LoadStage();
        var fish = Map<Fish>("Fish");
        player.GlobalPosition = fish.GlobalPosition + new Vector2(0, -40);
        Frames(20);
        Assert.False(fish.IsInsideTree());
        var effect = GameManager.currentMap.GetChildren().OfType<SpriteEffect>().Single();
        // The effect sits at (1600, 150), where the fish test also finds the fish at rest, and it
        // has freed itself 25 frames later.
        Assert.Equal(new Vector2(1600, 150), effect.GlobalPosition);
        Assert.True(effect.IsPlaying());
        Frames(25);
        Assert.False(effect.IsInsideTree());
    }

    [Fact]
    public void CrabmeatWalksAndTurnsOnlyWhenFacingTheWallItHit()
    {
        LoadStage();
        var crab = Map<Crabmeat>("Crabmeat");
        Frames(70);
        // After 70 frames the crab has Scale.X -1 while its velocity X is 1. Set back to Scale.X 1
        // and placed at (952, 92), where the right-wall check hits, it keeps its scale.
        Assert.Equal(-1, crab.Scale.X);
        Assert.Equal(1, crab.velocity.X);
        crab.Scale = Vector2.One;
        crab.GlobalPosition = new Vector2(952, 92);
        Frames(1);
        Assert.True(crab.HitRightWall());
        Assert.Equal(1, crab.Scale.X);
    }

    [Fact]
    public void BuzzbomberTurnsAtWallsAndItsShellIsKickedAwayFromTheKickerOnly()
    {
        LoadStage();
        var buzz = Map<Buzzbomber>("Buzzbomber");
        Frames(80);
        Assert.Equal(-1, buzz.velocity.X);
        // A layer-32 area touching a walking Buzzbomber does not change its velocity.
        var toucher = AreaAt(buzz.GlobalPosition + new Vector2(10, 0), 32);
        Frames(2);
        Assert.Equal(-1, buzz.velocity.X);
        toucher.QueueFree();
        // Stomped is called directly, and two frames later the Buzzbomber is a motionless Shell.
        buzz.Stomped(buzz.GlobalPosition);
        Frames(2);
        Assert.Equal(0, buzz.velocity.X);
        Assert.Equal("Shell", buzz.GetNode<AnimatedSprite2D>("Sprite").Animation);
        var x = buzz.GlobalPosition.X;
        // The kicker sits 10 px to the right, so the shell goes left at 4 per frame. It has moved
        // one 4 px step after two frames, and its Hitbox and engine sound are back.
        AreaAt(buzz.GlobalPosition + new Vector2(10, 0), 32);
        Frames(2);
        Assert.Equal(-4, buzz.velocity.X);
        Assert.Equal(x - 4, buzz.GlobalPosition.X, 3);
        Assert.True(buzz.GetNode<Area2D>("Hitbox").Monitorable);
        Assert.True(buzz.GetNode<AudioStreamPlayer2D>("Sounds/Engine").Playing);
    }

    [Fact]
    public void FishJumpsWhenOnScreenAndGoesBackWhenItLeaves()
    {
        var player = LoadStage();
        var fish = Map<Fish>("Fish");
        // This spot puts the fish on screen, and the loop waits up to 120 frames for it to jump
        // upward.
        player.GlobalPosition = new Vector2(1250, -12);
        for (int i = 0; i < 120 && fish.velocity.Y >= 0; i++) Frames(1);
        Assert.True(fish.velocity.Y < 0);
        Assert.True(fish.GetNode<AudioStreamPlayer2D>("Sounds/Fish").Playing);
        // Moving the player and camera far left takes the fish off screen. Within two frames it is
        // back at (1600, 150) at rest.
        player.GlobalPosition = new Vector2(100, 88);
        GameManager.camera.SetTarget(player);
        Frames(2);
        Assert.Equal(new Vector2(1600, 150), fish.GlobalPosition);
        Assert.Equal(Vector2.Zero, fish.velocity);
    }

    [Fact]
    public void ABrickHitFromBelowBreaksIntoFallingPieces()
    {
        var player = LoadStage();
        var brick = Map<Brick>("Brick");
        // From under the brick, twelve frames of Z jump into it from below. It is replaced by a
        // four-piece Crumble and a break sound, and the Crumble is gone 60 frames later.
        player.GlobalPosition = new Vector2(540, 88);
        Frames(12, Key.Z);
        Assert.False(brick.IsInsideTree());
        var crumble = GameManager.currentMap.GetChildren().OfType<Crumble>().Single();
        Assert.Equal(4, crumble.GetChildCount());
        Assert.Contains(GameManager.currentMap.GetChildren().OfType<TempSound>(), s => s.Stream.ResourcePath.EndsWith("SE_Qua_Pot_Break.wav"));
        Frames(60);
        Assert.False(crumble.IsInsideTree());
    }

    [Fact]
    public void AMonitorBouncesFallsUntilItLandsExplodesAndReleasesItsItem()
    {
        var player = LoadStage();
        var monitor = Map<Monitor>("Monitor");
        var sprite = monitor.GetNode<Sprite2D>("Sprite2D");
        player.GlobalPosition = new Vector2(620, 88);
        // The monitor is hit from below the same way, and a negative sprite Y shows its bounce.
        // Once it is freed it must have landed between Y 92 and 96 and left a SpriteEffect. Two
        // frames on, canHoming is true.
        Frames(12, Key.Z);
        Assert.True(sprite.Position.Y < 0);
        while (monitor.IsInsideTree()) Frames(1);
        Assert.InRange(monitor.GlobalPosition.Y, 92, 96);
        Assert.Contains(GameManager.currentMap.GetChildren(), n => n is SpriteEffect);
        Frames(2);
        Assert.True(player.canHoming);
    }

    [Fact]
    public void ReleaseItemReportsWhetherItemsRemain()
    {
        LoadStage();
        var monitor = Map<Monitor>("Monitor");
        var emerald = GD.Load<PackedScene>("res://Scenes/Objects/Emerald.tscn");
        // The contains property is set by name. With two items the first release returns true and
        // the second false, and an empty array returns false.
        monitor.Set("contains", new[] { emerald, emerald });
        Assert.True(monitor.ReleaseItem());
        Assert.False(monitor.ReleaseItem());
        monitor.Set("contains", new PackedScene[0]);
        Assert.False(monitor.ReleaseItem());
    }

    [Fact]
    public void ACrumblePlatformStoodOnCrumblesHalfASecondLater()
    {
        var player = LoadStage();
        var platform = Map<CrumblePlatform>("CrumblePlatform");
        // The player drops onto the platform and stands at Y 56 with the platform still present
        // after 25 frames. By 40 frames it is gone, and 30 more frames put the player on the floor
        // at Y 88.
        player.GlobalPosition = new Vector2(720, 60);
        Frames(25);
        Assert.True(platform.IsInsideTree());
        Assert.Equal(56, player.GlobalPosition.Y, 3);
        Frames(15);
        Assert.False(platform.IsInsideTree());
        Assert.Contains(GameManager.currentMap.GetChildren().OfType<TempSound>(), s => s.Stream.ResourcePath.EndsWith("dust.wav"));
        Assert.Single(GameManager.currentMap.GetChildren().OfType<Crumble>());
        Frames(30);
        Assert.Equal(88, player.GlobalPosition.Y, 3);
    }

    [Fact]
    public void TheLevelEndPlaysCutscene2ThenTheCreditsThenTheMenu()
    {
        var player = LoadStage();
        // Within two frames the level end unloads the map and starts Cutscene2. After 121 frames
        // come the credits, and after 660 more the menu.
        player.GlobalPosition = new Vector2(1850, -12);
        Frames(2);
        Assert.Null(GameManager.currentMap);
        Assert.Equal("Cutscene2", Child<Cutscene>().Name);
        Frames(121);
        Assert.NotNull(Child<Credits>());
        Frames(660);
        Assert.NotNull(Child<MainMenu>());
    }

    [Fact]
    public void CrumbleDropsTheBottomRowFirstThenSignalsAndFreesItself()
    {
        LoadStage();
        var crumble = new Crumble();
        GameManager.currentMap.AddChild(crumble);
        var completed = false;
        crumble.CrumbleComplete += () => completed = true;
        // A 16 by 16 texture in a 2 by 2 grid gives four 8 by 8 tiles. After 9 frames the bottom
        // row, cut from region Y 8, has fallen below Y 8 while the top row is still at 0. After 50
        // more frames the signal has fired and the node is freed.
        crumble.CrumbleSprite(new PlaceholderTexture2D { Size = new Vector2(16, 16) }, new Vector2I(2, 2), 0.5f, 0.1f);
        Frames(9);
        var tiles = crumble.GetChildren().OfType<Sprite2D>().ToList();
        Assert.True(tiles.Where(t => t.RegionRect.Position.Y == 8).All(t => t.Position.Y > 8));
        Assert.True(tiles.Where(t => t.RegionRect.Position.Y == 0).All(t => t.Position.Y == 0));
        Frames(50);
        Assert.True(completed);
        Assert.False(crumble.IsInsideTree());
    }

    [Fact]
    public void SinMoveBobsWithinItsHeight()
    {
        LoadStage();
        var cloud = Map<SinMove>("Cloud");
        // Over 380 samples the lowest and highest Y fall within 0.01 of 18 and 22.
        var heights = Enumerable.Range(0, 380).Select(_ => { Frames(1); return cloud.GlobalPosition.Y; }).ToList();
        Assert.InRange(heights.Min(), 18, 18.01f);
        Assert.InRange(heights.Max(), 21.99f, 22);
    }
}
