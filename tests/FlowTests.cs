/*
 * Walks the game's screen flow by holding keys for counted frames and reading the newest child of
 * the game manager. It covers boot into the intro, skipping the intro, the menu's fullscreen and
 * quit buttons, Play through Cutscene1 and the tutorial to Stage1, where a cutscene leads by its
 * next map, map reload and unload, and the credits. Every test starts from a fresh boot made by
 * the base class. Most first spend one Escape frame to reach the menu.
 */
using Godot;
using Godot.Bridge;
using Xunit;

public class FlowTests : GameTest
{
    [Fact]
    public void BootRunsTheInitEntryPointAndTheIntroLeadsToTheMenu()
    {
        Assert.Contains("GameManager", ScriptManagerBridge.Scripts.Keys);
        Assert.NotNull(Child<IntroVideo>());
        // The intro still exists after 179 frames and is gone two frames later, so changing its
        // length breaks this test.
        Frames(179);
        Assert.NotNull(Child<IntroVideo>());
        Frames(2);
        Assert.Null(Child<IntroVideo>());
        // Focus must land on Play, because later tests start the game with a bare Enter.
        Assert.True(Child<MainMenu>().GetNode<Button>("Play").HasFocus());
    }

    [Fact]
    public void PlayPauseSkipsACutscene()
    {
        Frames(1, Key.Escape);
        Assert.NotNull(Child<MainMenu>());
        Assert.Null(Child<IntroVideo>());
    }

    [Fact]
    public void MenuTogglesFullscreenBothWaysAndQuitsWithCodeZero()
    {
        Frames(1, Key.Escape);
        var window = GameManager.instance.GetViewport().GetWindow();
        // Down moves focus to the fullscreen button, and a key-free frame separates the two Enter
        // presses.
        Frames(1, Key.Down);
        Frames(1, Key.Enter);
        Assert.Equal(Window.ModeEnum.ExclusiveFullscreen, window.Mode);
        Frames(1);
        Frames(1, Key.Enter);
        Assert.Equal(Window.ModeEnum.Windowed, window.Mode);
        // One more Down reaches the quit button, which must end the engine with exit code 0.
        Frames(1, Key.Down);
        Frames(1, Key.Enter);
        Assert.Equal(0, EngineHost.ExitCode);
    }

    [Fact]
    public void PlayLeadsThroughCutscene1AndTheTutorialToStage1()
    {
        Frames(1, Key.Escape);
        Frames(1, Key.Enter);
        Assert.Null(Child<MainMenu>());
        Assert.Equal("Cutscene1", Child<Cutscene>().Name);
        Frames(125);
        Assert.True(Child<Tutorial>().GetNode<Button>("Button").HasFocus());
        Frames(1, Key.Enter);
        Frames(1);
        Assert.Null(Child<Tutorial>());
        Assert.Equal("Stage1", GameManager.mapName);
    }

    [Theory]
    [InlineData("Tutorial", typeof(Tutorial))]
    [InlineData("Credits", typeof(Credits))]
    [InlineData("Stage1", typeof(Map))]
    public void ACutsceneLeadsOnByItsNextMap(string nextMap, System.Type next)
    {
        Frames(1, Key.Escape);
        // Cutscene2 is reused for each case with its nextMap overwritten, and the newest child
        // must then be of the given type.
        GameManager.instance.LoadCutscene("Cutscene2");
        Child<Cutscene>().GetNode("LoadMapOnSceneFinish").Set("nextMap", nextMap);
        Frames(121);
        Assert.Null(Child<Cutscene>());
        Assert.IsType(next, GameManager.instance.GetChild<Node>(GameManager.instance.GetChildCount() - 1));
    }

    [Fact]
    public void LoadMapFreesTheOldMapKeepsTheCameraAndEmptyOnlyUnloads()
    {
        LoadStage();
        var first = GameManager.currentMap;
        var shift = (int)first.music.Get("key_shift");
        Assert.InRange(shift, -3, 3);
        GameManager.instance.LoadMap("Stage1");
        Frames(1);
        Assert.False(first.IsInsideTree());
        Assert.Same(GameManager.currentMap, GameManager.camera.GetParent());
        // The camera is placed at the player's position minus (576, 324).
        Assert.Equal(Map<Node2D>("Player").GlobalPosition - new Vector2(576, 324), GameManager.camera.GlobalPosition);
        // An empty name only unloads: no map, a detached camera and no children are left.
        GameManager.instance.LoadMap("");
        Frames(1);
        Assert.Null(GameManager.currentMap);
        Assert.Null(GameManager.camera.GetParent());
        Assert.Empty(GameManager.instance.GetChildren());
    }

    [Fact]
    public void CreditsScrollUpAndBringTheMenuBack()
    {
        Frames(1, Key.Escape);
        // Freeing the menu first proves that the credits bring back a new one.
        Child<MainMenu>().QueueFree();
        GameManager.instance.LoadCredits();
        Frames(100);
        Assert.Equal(-100, Child<Credits>().GetNode<Label>("Label").Position.Y, 2);
        // The 660 frames in all match the wait the level-end test uses.
        Frames(560);
        Assert.Null(Child<Credits>());
        Assert.NotNull(Child<MainMenu>());
    }
}
