using System.Collections.Generic;
using Godot;


public partial class Crumble : Node2D
{
    [Signal]
    public delegate void CrumbleCompleteEventHandler();
    public async void CrumbleSprite(Texture2D sprite, Vector2I chunks, float fallTime = 0.5f, float delay = 0.016f)
    {
        List<List<Sprite2D>> segments = new List<List<Sprite2D>>();

		// move crumble vfx to center of original sprite
        Vector2 spriteSize = sprite.GetSize();
        // Shifts by half the scaled size, e.g. a 64x32 sprite at scale 2 moves by (64, 32).
        Position -= ((spriteSize / 2) * Scale);

        // Per-component division: a 64x32 sprite with chunks (4, 2) gives 16x16 tiles; zero chunks
        // would divide by zero.
        Vector2 segmentSize = (spriteSize / chunks);


		// set up 2D list
        for (int y = 0; y < chunks.Y; y++)
        {
            segments.Add(new List<Sprite2D>());
        }

		// for each segment in the sprite
        for (int x = 0; x < chunks.X; x++)
        {
            for (int y = 0; y < chunks.Y; y++)
            {
				// draw it in position and add it to list
                Sprite2D segment = new Sprite2D
                {
                    Texture = sprite,
                    RegionEnabled = true,
                    RegionRect = new Rect2(segmentSize * new Vector2(x, y), segmentSize),
                    ZIndex = 5,
                    Centered = false
                };
                AddChild(segment);
                // The on-screen position matches the source region offset, so the tiles reassemble
                // the whole sprite.
                segment.Position = segmentSize * new Vector2(x, y);
                // Indexed by row so the fall order below can go row by row.
                segments[y].Add(segment);
            }
        }

		// tween them to fall down
        Tween tween = CreateTween().SetParallel();
        tween.SetEase(Tween.EaseType.In);
        tween.SetTrans(Tween.TransitionType.Sine);

		// tween each row simultaneously going down the chunk so the sprite somewhat crumbles in order
        int i = 0;
        // Bottom row first; i keeps counting across rows, so each tile starts delay later than the
        // previous one.
        for (int y = chunks.Y - 1; y > -1 ; y--)
        {
            foreach (Sprite2D segment in segments[y])
            {
                // Every tile drops 200 pixels in local space over fallTime.
                tween.TweenProperty(segment, "position", segment.Position + Vector2.Down * 200, fallTime)
                    .SetDelay(delay * i);
                i++;
            }
        }
        // Completion is signalled and the node freed only after the last delayed tile lands.
        await ToSignal(tween, Tween.SignalName.Finished);

        EmitSignal(SignalName.CrumbleComplete);

        QueueFree();
    }
}
