// Stand-in for the MIDI player addon node that each map holds as "MidiPlayer": it keeps the key shift
// the map sets and whether the music plays. Nothing is heard.
using Godot;

public partial class MidiPlayer : Node
{
    public int KeyShift { get; set; }
    public bool Playing { get; private set; } = true;
    public void Stop() => Playing = false;
}
