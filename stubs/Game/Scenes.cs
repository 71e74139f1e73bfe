// Stand-in for the game's scenes (.tscn), which are not written: small node trees built in code and
// registered under the res:// paths the scripts load, with the exports and signal connections a scene
// would carry, and blank placeholder textures and sounds. Layers follow Entity's defaults:
// 1 world, 2 ground only (one-way floors, enemies' stomp boxes), 32 the player's hurtbox, 64 enemies' hitboxes.
using System;
using System.Runtime.CompilerServices;
using Godot;

internal static class Scenes
{
    [ModuleInitializer]
    internal static void Register()
    {
        Scene("res://Scenes/Main.tscn", () => new GameManager { Name = "GameManager" });
        Scene("res://Scenes/Cutscenes/Intro.tscn", () => Node(new IntroVideo { Name = "Intro" }, Video(3)));
        Scene("res://Scenes/Cutscenes/Cutscene1.tscn", () => Cutscene("Cutscene1", "Tutorial"));
        Scene("res://Scenes/Cutscenes/Cutscene2.tscn", () => Cutscene("Cutscene2", "Credits"));
        Scene("res://Scenes/Menus/MainMenu.tscn", MainMenu);
        Scene("res://Scenes/Tutorial.tscn", () => Node(new Tutorial { Name = "Tutorial" }, new Button { Name = "Button", Text = "Got it" }));
        Scene("res://Scenes/Credits.tscn", () => Node(new Credits { Name = "Credits" }, new Label { Name = "Label", Text = "Thanks for playing" }));
        Scene("res://Scenes/Maps/Stage1.tscn", Stage1);
        Scene("res://Scenes/Player.tscn", Player);
        Scene("res://Scenes/Objects/Coin.tscn", () => Node(new Coin { Name = "Coin", CollisionLayer = 0, CollisionMask = 32 }, Box(12, 12)));
        Scene("res://Scenes/Objects/Emerald.tscn", () => Node(new Emerald { Name = "Emerald", CollisionLayer = 0, CollisionMask = 32 }, Box(12, 12)));
        Scene("res://Scenes/Objects/Brick.tscn", () => Node(new Brick { Name = "Brick", Monitoring = false }, Box(16, 16), Sprite("Sprite2D", 16, 16), new AudioHandler { Name = "Sounds" }));
        Scene("res://Scenes/Objects/Monitor.tscn", Monitor);
        Scene("res://Scenes/Objects/CrumblePlatform.tscn", () => Node(new CrumblePlatform { Name = "CrumblePlatform", Monitoring = false }, Box(32, 8), Sprite("Sprite", 32, 8)));
        Scene("res://Scenes/Enemies/Crabmeat.tscn", Crabmeat);
        Scene("res://Scenes/Enemies/Buzzbomber.tscn", Buzzbomber);
        Scene("res://Scenes/Enemies/Fish.tscn", Fish);
        Scene("res://Scenes/Effects/Explosion.tscn", () => new SpriteEffect { Name = "Explosion", SpriteFrames = Frames(false, "default") });
        Scene("res://Scenes/Effects/FishDeath.tscn", () => new SpriteEffect { Name = "FishDeath", SpriteFrames = Frames(false, "default") });
        foreach (var file in new[] { "2144_boing.mp3", "2150_coin.mp3", "SE_Qua_Pot_Break.wav", "dust.wav", "emerald.wav" })
            new AudioStream { Length = 0.5 }.TakeOverPath($"res://Audio/sounds/{file}");
    }

    private static void Scene(string path, Func<Node> build) => new PackedScene(build).TakeOverPath(path);
    private static Node2D Load(string path) => GD.Load<PackedScene>(path).Instantiate<Node2D>();

    private static T Node<T>(T node, params Node[] children) where T : Node
    {
        foreach (var child in children) node.AddChild(child);
        return node;
    }

    private static T At<T>(this T node, float x, float y) where T : Node2D
    {
        node.Position = new Vector2(x, y);
        return node;
    }

    private static T Export<T>(this T node, string name, object value) where T : GodotObject
    {
        node.Set(name, value);
        return node;
    }

    private static CollisionShape2D Box(float w, float h) => new() { Name = "CollisionShape2D", Shape = new RectangleShape2D { Size = new(w, h) } };
    private static StaticBody2D Solid(string name, float x, float y, float w, float h, uint layer = 1) => Node(new StaticBody2D { Name = name, CollisionLayer = layer }.At(x, y), Box(w, h));
    private static PlaceholderTexture2D Texture(float w, float h) => new() { Size = new(w, h) };
    private static Sprite2D Sprite(string name, float w, float h) => new() { Name = name, Texture = Texture(w, h) };
    private static AudioStreamPlayer2D Sound(string name) => new() { Name = name, Stream = new AudioStream { Length = 0.5 } };
    private static VideoStreamPlayer Video(double length) => new() { Name = "VideoStreamPlayer", Autoplay = true, Stream = new VideoStream { Length = length } };

    private static SpriteFrames Frames(bool loop, params string[] animations)
    {
        var frames = new SpriteFrames();
        foreach (var anim in animations)
        {
            if (anim != "default") frames.AddAnimation(anim);
            frames.SetAnimationLoop(anim, loop);
            frames.AddFrame(anim, Texture(16, 24));
            frames.AddFrame(anim, Texture(16, 24));
        }
        return frames;
    }

    private static Node2D Raycasts(float halfWidth, float halfHeight, bool areas = false)
    {
        RayCast2D Ray(string name, float x, float tx, float ty) =>
            new RayCast2D { Name = name, TargetPosition = new(tx, ty), CollideWithAreas = areas }.At(x, 0);
        return Node(new Node2D { Name = "Raycasts" },
            Ray("FloorL", -halfWidth + 2, 0, halfHeight), Ray("FloorR", halfWidth - 2, 0, halfHeight),
            Ray("CeilingL", -halfWidth + 2, 0, -halfHeight), Ray("CeilingR", halfWidth - 2, 0, -halfHeight),
            Ray("WallL", 0, -halfWidth - 1, 0), Ray("WallR", 0, halfWidth + 1, 0));
    }

    private static Cutscene Cutscene(string name, string nextMap) =>
        Node(new Cutscene { Name = name }, Video(2), new LoadMapOnSceneFinish { Name = "LoadMapOnSceneFinish" }.Export("nextMap", nextMap));

    private static MainMenu MainMenu()
    {
        var menu = new MainMenu { Name = "MainMenu" };
        var play = new Button { Name = "Play", Text = "Play", UniqueNameInOwner = true };
        var fullscreen = new Button { Name = "Fullscreen", Text = "Fullscreen" };
        var quit = new Button { Name = "Quit", Text = "Quit" };
        play.Pressed += menu.Start;
        fullscreen.Pressed += menu.ToggleFullscreen;
        quit.Pressed += menu.Quit;
        return Node(menu, play, fullscreen, quit);
    }

    private static PlayerController Player()
    {
        var curve = new Curve();
        curve.AddPoint(new Vector2(0, 0), 0, 1);
        curve.AddPoint(new Vector2(1, 1), 1, 0);
        var player = new PlayerController { Name = "Player", slopePhys = true }
            .Export("upGrav", 0.12f).Export("downGrav", 0.2f).Export("jumpSpeedCurve", curve);
        var hurtbox = Node(new Area2D { Name = "Hurtbox", CollisionLayer = 32, CollisionMask = 64 }, Box(12, 20));
        hurtbox.AreaEntered += area => player.Hurt(area);
        var hud = Node(new HUD { Name = "HUD", UniqueNameInOwner = true },
            new Label { Name = "Coins", UniqueNameInOwner = true }, new Label { Name = "Time", UniqueNameInOwner = true },
            new Timer { Name = "GameTimer", WaitTime = 1, Autostart = true });
        return Node(player, Raycasts(8, 12, true),
            new AnimatedSprite2D { Name = "Sprite", SpriteFrames = Frames(true, "Idle", "Run", "Jump"), Animation = "Idle" },
            Node(new AudioHandler { Name = "Sounds" }, Sound("Jump"), Sound("Homing"), Sound("LockOn"), Sound("Hurt"), Sound("Death"), Sound("Crumble")),
            Node(new Area2D { Name = "HomingArea", CollisionLayer = 0, CollisionMask = 2 }, Box(200, 200)),
            new AnimatedSprite2D { Name = "Reticle", SpriteFrames = Frames(false, "Lock On"), Visible = false },
            new Timer { Name = "IFrameTimer", OneShot = true }, hurtbox, hud);
    }

    private static Area2D StompBox(bool monitoring = false) => Node(new Area2D { Name = "BoundBox", CollisionLayer = 2, CollisionMask = 32, Monitoring = monitoring }, Box(20, 16));
    private static Area2D Hitbox() => Node(new Area2D { Name = "Hitbox", CollisionLayer = 64, CollisionMask = 0, Monitoring = false }, Box(14, 10));

    private static Crabmeat Crabmeat() =>
        Node(new Crabmeat { Name = "Crabmeat", gravity = 0.2f }.Export("deathVelocity", new Vector2(1, -4)), Raycasts(10, 8),
            new AnimatedSprite2D { Name = "Sprite", SpriteFrames = Frames(true, "default") }, StompBox(), Hitbox(),
            new VisibleOnScreenEnabler2D { Name = "VisibleOnScreenEnabler2D" });

    private static Buzzbomber Buzzbomber() =>
        Node(new Buzzbomber { Name = "Buzzbomber", gravity = 0.2f }, Raycasts(10, 8),
            new AnimatedSprite2D { Name = "Sprite", SpriteFrames = Frames(true, "Walk", "Shell") }, Hitbox(), StompBox(true),
            Node(new AudioHandler { Name = "Sounds" }, Sound("Engine")));

    private static Fish Fish() =>
        Node(new Fish { Name = "Fish" }.Export("deathEffect", GD.Load<PackedScene>("res://Scenes/Effects/FishDeath.tscn")),
            new Node2D { Name = "Raycasts" }, Node(new AudioHandler { Name = "Sounds" }, Sound("Fish")),
            new VisibleOnScreenEnabler2D { Name = "Enabler" }, StompBox(), Hitbox());

    private static Monitor Monitor() =>
        Node(new Monitor { Name = "Monitor", Monitoring = false }
                .Export("contains", new[] { GD.Load<PackedScene>("res://Scenes/Objects/Emerald.tscn") })
                .Export("explosionScene", GD.Load<PackedScene>("res://Scenes/Effects/Explosion.tscn")),
            Box(16, 16), Sprite("Sprite2D", 16, 16), Node(new AudioHandler { Name = "Sounds" }, Sound("Fall")));

    /// <summary>One small level: floor, walls and posts, a one-way floor, a ceiling, a slope up to a plateau with a pit, and one of each map piece.</summary>
    private static Map Stage1()
    {
        var player = Load("res://Scenes/Player.tscn").At(100, 88);
        var cameraArea = Node(new CameraArea { Name = "CameraArea", CollisionLayer = 0, CollisionMask = 32, lockLeft = true, lockBottom = true }.At(450, -50), Box(1100, 700));
        var slope = Solid("Slope", 1094.6f, 63.86f, 200, 32);
        slope.Rotation = -MathF.PI / 6;
        return Node(new Map { Name = "Stage1", camTarget = player }, new MidiPlayer { Name = "MidiPlayer" },
            Solid("Floor", 500, 116, 1000, 32), Solid("WallLeft", -8, -50, 16, 300), Solid("OneWayFloor", 300, 74, 80, 8, 2),
            Solid("Ceiling", 450, 37, 60, 16), Solid("Post1", 804, 92, 8, 16), Solid("Post2", 964, 92, 8, 16), slope,
            Solid("Plateau", 1365, 16, 390, 32), Solid("Post3", 1304, -8, 8, 16), Solid("Post4", 1464, -8, 8, 16),
            Solid("Plateau2", 1770, 16, 260, 32), Solid("WallRight", 1908, -150, 16, 300),
            Load("res://Scenes/Objects/Coin.tscn").At(160, 85), Load("res://Scenes/Objects/Coin.tscn").At(180, 85), Load("res://Scenes/Objects/Coin.tscn").At(200, 85),
            Load("res://Scenes/Objects/Brick.tscn").At(540, 40), Load("res://Scenes/Objects/Monitor.tscn").At(620, 40),
            Load("res://Scenes/Objects/CrumblePlatform.tscn").At(720, 72), Load("res://Scenes/Enemies/Crabmeat.tscn").At(880, 92),
            Load("res://Scenes/Enemies/Buzzbomber.tscn").At(1380, -8), Load("res://Scenes/Enemies/Fish.tscn").At(1600, 150),
            new SinMove { Name = "Cloud", Texture = Texture(32, 16) }.At(150, 20), cameraArea,
            Node(new LevelEndArea { Name = "LevelEndArea", CollisionLayer = 0, CollisionMask = 32 }.At(1850, -20), Box(20, 40)), player);
    }
}
