/*
 * Checks the player in Stage1: walking, running and slopes, gravity, walls, ceilings and one-way
 * floors, jumps, coins and the emerald, hurt and death with the map reload, the camera, the HUD,
 * sounds and ChangeParent. Each test starts from LoadStage and moves the player by setting
 * GlobalPosition to spots in the map, where the starting floor is at Y 88.
 */
using System.Linq;
using Godot;
using Xunit;

public class PlayerTests : GameTest
{
    [Fact]
    public void PlayerWalksRunsDeceleratesAndFacesItsWay()
    {
        var player = LoadStage();
        var sprite = player.GetNode<AnimatedSprite2D>("Sprite");
        Frames(2, Key.Right);
        // Walking reaches 0.4 after two frames and caps at 3 by twelve. Shift raises the cap to 6
        // and plays Run.
        Assert.Equal(0.4f, player.groundSpeed, 3);
        Frames(10, Key.Right);
        Assert.Equal(3, player.groundSpeed);
        Frames(2, Key.Right, Key.Shift);
        Assert.Equal(6, player.groundSpeed);
        Assert.Equal("Run", sprite.Animation);
        // Two frames of Left flip Scale.X to -1. Two frames with only Shift held bring speed to 0
        // and Idle.
        Frames(2, Key.Left, Key.Shift);
        Assert.Equal(-1, player.Scale.X);
        Frames(2, Key.Shift);
        Assert.Equal(0, player.groundSpeed);
        Assert.Equal("Idle", sprite.Animation);
        Assert.Equal(88, player.GlobalPosition.Y, 3);
    }

    [Fact]
    public void GravityCapsTheFallUntilTheFloor()
    {
        var player = LoadStage();
        // Dropped from Y -400, the player shows Jump, falls at a capped 12 after 70 frames and
        // lands at Y 88.
        player.GlobalPosition = new Vector2(100, -400);
        Frames(1);
        Assert.Equal("Jump", player.GetNode<AnimatedSprite2D>("Sprite").Animation);
        Frames(70);
        Assert.Equal(12, player.velocity.Y);
        Frames(60);
        Assert.True(player.HitGround());
        Assert.Equal(88, player.GlobalPosition.Y, 3);
    }

    [Fact]
    public void WallsStopThePlayerAndClearGroundSpeed()
    {
        var player = LoadStage();
        // TargetPosition is relative to the ray, so subtracting the 2 px offset keeps each end
        // point where it was.
        foreach (var (name, x) in new[] { ("WallL", -2f), ("WallR", 2f) })
        {
            var ray = player.GetNode<RayCast2D>("Raycasts/" + name);
            ray.Position = new Vector2(x, 0);
            ray.TargetPosition -= ray.Position;
        }
        // Walking left stops at X 9 against the wall, and two frames later speed is cleared
        // without further movement.
        Frames(40, Key.Left);
        Assert.Equal(9, player.GlobalPosition.X, 3);
        Assert.True(player.HitLeftWall());
        Frames(2);
        Assert.Equal(0, player.groundSpeed);
        Assert.Equal(9, player.GlobalPosition.X, 3);
        player.GlobalPosition = new Vector2(780, 88);
        // Running right from X 780 stops at 791, and jumping there leaves the right-wall check
        // clear.
        Frames(10, Key.Right, Key.Shift);
        Assert.Equal(791, player.GlobalPosition.X, 3);
        Frames(1, Key.Right, Key.Shift, Key.Z);
        Assert.False(player.HitRightWall());
    }

    [Fact]
    public void JumpOnlyFromTheGroundWithForceFromSpeedAndAShortTapCutsTheRise()
    {
        var player = LoadStage();
        // A ground jump starts at -3 + 0.12, and one frame without Z cuts the rise to 0.12. Z held
        // in the air gives no second jump.
        Frames(1, Key.Z);
        Assert.Equal(-3 + 0.12f, player.velocity.Y, 3);
        Frames(5, Key.Z);
        Assert.True(player.velocity.Y < 0);
        Frames(1);
        Assert.Equal(0.12f, player.velocity.Y, 3);
        Frames(3, Key.Z);
        Assert.False(player.HitGround());
        Assert.True(player.velocity.Y > 0);
        Frames(60);
        player.GlobalPosition = new Vector2(600, 88);
        // After three frames of running, the jump starts at -4.5 + 0.12, so ground speed adds to
        // the force.
        Frames(3, Key.Right, Key.Shift);
        Frames(1, Key.Right, Key.Shift, Key.Z);
        Assert.Equal(-4.5f + 0.12f, player.velocity.Y, 3);
    }

    [Fact]
    public void CeilingsStopTheRiseAndOneWayFloorsHoldOnlyAFallingPlayer()
    {
        var player = LoadStage();
        player.GlobalPosition = new Vector2(450, 88);
        Frames(1, Key.Z);
        // Under the ceiling at X 450 the highest point reached is Y 57.
        Assert.Equal(57, Enumerable.Range(0, 20).Min(_ => { Frames(1, Key.Z); return player.GlobalPosition.Y; }), 3);
        player.GlobalPosition = new Vector2(300, 88);
        Frames(60);
        // At X 300, holding Z carries the player up through the one-way floor, which then holds
        // them at Y 58.
        Frames(60, Key.Z);
        Assert.True(player.HitGround());
        Assert.Equal(58, player.GlobalPosition.Y, 3);
    }

    [Fact]
    public void RunningSlowsUphillAndSpeedsDownhillWhileWalkingIgnoresSlopes()
    {
        var player = LoadStage();
        player.GlobalPosition = new Vector2(1080, 40);
        Frames(30);
        // On the slope, running right gives 5.5 and running left -7.5 against 6 on flat ground,
        // while walking still caps at 3.
        Assert.Equal(2.618f, player.groundAngle, 3);
        Frames(2, Key.Right, Key.Shift);
        Assert.Equal(5.5f, player.groundSpeed, 3);
        Frames(4, Key.Left, Key.Shift);
        Assert.Equal(-7.5f, player.groundSpeed, 3);
        Frames(14, Key.Right);
        Assert.Equal(3, player.groundSpeed, 3);
    }

    [Fact]
    public void CoinsCountOnTheHudAndTheEmeraldGivesHoming()
    {
        var player = LoadStage();
        var counter = player.GetNode<Label>("%Coins");
        // The coin label holds the name and the count on two lines, and the count is read from the
        // second.
        var before = int.Parse(counter.Text.Split('\n')[1]);
        // Thirty frames of running collect three coins and play a TempSound. An emerald placed on
        // the player then grants homing and frees itself.
        Frames(30, Key.Right, Key.Shift);
        Assert.Equal(before + 3, int.Parse(counter.Text.Split('\n')[1]));
        Assert.Empty(GameManager.currentMap.GetChildren().OfType<Coin>());
        Assert.NotEmpty(GameManager.currentMap.GetChildren().OfType<TempSound>());
        var emerald = GD.Load<PackedScene>("res://Scenes/Objects/Emerald.tscn").Instantiate<Emerald>();
        GameManager.currentMap.AddChild(emerald);
        emerald.GlobalPosition = player.GlobalPosition;
        Frames(2);
        Assert.True(player.canHoming);
        Assert.False(emerald.IsInsideTree());
    }

    [Fact]
    public void AHitTakesHomingAwayThenASecondHitKillsAndReloadsTheMap()
    {
        var player = LoadStage();
        var map = GameManager.currentMap;
        var crab = Map<Crabmeat>("Crabmeat");
        player.canHoming = true;
        player.GlobalPosition = crab.GlobalPosition + new Vector2(-8, -4);
        // With homing, the first hit only removes it and plays Hurt, and four frames of blinking
        // show both visibilities.
        Frames(2);
        Assert.False(player.canHoming);
        Assert.True(player.GetNode<AudioStreamPlayer2D>("Sounds/Hurt").Playing);
        var sprite = player.GetNode<AnimatedSprite2D>("Sprite");
        var blink = Enumerable.Range(0, 4).Select(_ => { Frames(1); return sprite.Visible; }).Distinct().Count();
        Assert.Equal(2, blink);
        Frames(45);
        // After 45 frames the Hurtbox monitors again, so the second hit hides the player and stops
        // the music. 120 frames later a new map is loaded with the coin count back at 0.
        Assert.True(player.GetNode<Area2D>("Hurtbox").Monitoring);
        player.GlobalPosition = crab.GlobalPosition + new Vector2(-8, -4);
        Frames(3);
        Assert.False(player.Visible);
        Assert.False(((MidiPlayer)map.music).Playing);
        Frames(120);
        Assert.NotSame(map, GameManager.currentMap);
        Assert.EndsWith("\n0", Map<Label>("Player/%Coins").Text);
    }

    [Fact]
    public void FallingBelowY200Kills()
    {
        var player = LoadStage();
        var map = GameManager.currentMap;
        player.GlobalPosition = new Vector2(1600, 150);
        // From (1600, 150), 30 frames of falling kill the player and 120 more reload the map.
        Frames(30);
        Assert.False(player.Visible);
        Frames(120);
        Assert.NotSame(map, GameManager.currentMap);
    }

    [Fact]
    public void CameraFollowsAtACappedSpeedAreasLockItsEdgesAndFreezePausesIt()
    {
        var player = LoadStage();
        var camera = GameManager.camera;
        Frames(30);
        Assert.Equal(new Vector2(-100, -348), camera.GlobalPosition);
        player.GlobalPosition = new Vector2(1700, -12);
        Frames(2);
        Assert.Null(camera.camArea);
        // Entering with the Crabmeat's BoundBox leaves camArea unset.
        Map<CameraArea>("CameraArea").EmitSignal("area_entered", Map<Area2D>("Crabmeat/BoundBox"));
        Assert.Null(camera.camArea);
        var x = camera.GlobalPosition.X;
        Frames(1);
        // The far-off player pulls the camera 16 px in one frame. Freeze(0.5) holds it for at
        // least 20 frames, and 200 frames later the player is back near camera-local X 576.
        Assert.Equal(x + 16, camera.GlobalPosition.X, 3);
        camera.Freeze(0.5f);
        Frames(20);
        Assert.Equal(x + 16, camera.GlobalPosition.X, 3);
        Frames(200);
        Assert.InRange(camera.ToLocal(player.GlobalPosition).X, 576 - 5, 576 + 5);
    }

    [Fact]
    public void HudNamesTheCoinsAndCountsTheTime()
    {
        var player = LoadStage();
        // The first HUD line is one of five coin names, and Time goes up by 1 every 60 frames.
        Assert.Contains(player.GetNode<Label>("%Coins").Text.Split('\n')[0], new[] { "Coins", "Rings", "Stuff", "Coings", "Not Score" });
        Frames(60);
        Assert.Equal("Time\n1", player.GetNode<Label>("%Time").Text);
        Frames(60);
        Assert.Equal("Time\n2", player.GetNode<Label>("%Time").Text);
    }

    [Fact]
    public void SoundsPlayByNameOnTheSoundsBusAndTempSoundsFreeThemselves()
    {
        var player = LoadStage();
        var handler = player.GetNode<AudioHandler>("Sounds");
        var jump = handler.GetNode<AudioStreamPlayer2D>("Jump");
        // Sounds play and stop by child name on the Sounds bus. PlayTempSound adds a self-freeing
        // TempSound to the current map at the given position.
        handler.PlaySound("Jump");
        Assert.True(jump.Playing);
        Assert.Equal("Sounds", jump.Bus);
        handler.StopSound("Jump");
        Assert.False(jump.Playing);
        GameManager.PlayTempSound("dust.wav", new Vector2(5, 6));
        var sound = GameManager.currentMap.GetChildren().OfType<TempSound>().Single();
        Assert.True(sound.Playing);
        Assert.Equal(new Vector2(5, 6), sound.GlobalPosition);
        Frames(31);
        Assert.False(sound.IsInsideTree());
    }

    [Fact]
    public void ChangeParentMovesAnEntityUnderANewParentAtAGlobalPosition()
    {
        var player = LoadStage();
        var holder = new Node2D { Position = new Vector2(50, 50) };
        GameManager.currentMap.AddChild(holder);
        // A holder at (50, 50) gives local (-40, -30) for global (10, 20). A second call to the
        // same parent leaves the player where it was.
        player.ChangeParent(holder, new Vector2(10, 20));
        Assert.Same(holder, player.GetParent());
        Assert.Equal(new Vector2(10, 20), player.GlobalPosition);
        Assert.Equal(new Vector2(-40, -30), player.Position);
        player.ChangeParent(holder, new Vector2(99, 99));
        Assert.Equal(new Vector2(10, 20), player.GlobalPosition);
    }
}
