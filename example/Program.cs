// The start: boots the game from project.godot on the stand-in engine, then reads lines
// "<frames> [Key ...]" from standard input, holds those keys (Godot Key names) for that many frames,
// and prints the visible tree after each line. Exits with the game's quit code.
using System;
using System.Linq;
using System.Reflection;
using Godot;

var project = args.Length > 0 ? args[0] : "project.godot";
var tree = EngineHost.Boot(project, Assembly.Load("Game"));
string line;
while (EngineHost.ExitCode == null && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    EngineHost.HoldKeys(words.Skip(1).Select(Enum.Parse<Key>).ToArray());
    EngineHost.Frames(int.Parse(words[0]));
    Console.WriteLine($"-- {line}");
    Print(tree.Root, 0);
}
return EngineHost.ExitCode ?? 0;

void Print(Node node, int depth)
{
    if (node is CanvasItem { Visible: false }) return;
    var text = $"{new string(' ', depth * 2)}{node.Name} ({node.GetType().Name})";
    if (node is Node2D n2) text += $" at {n2.GlobalPosition.Round()}";
    if (node is Control c) text += $" at {c.GlobalPosition.Round()}";
    if (node is Label label) text += $" \"{label.Text.Replace("\n", " ")}\"";
    if (node is AnimatedSprite2D { } sprite && sprite.IsPlaying()) text += $" playing {sprite.Animation}";
    if (node is AudioStreamPlayer2D { Playing: true }) text += " playing";
    if (node is Control { } focus && focus.HasFocus()) text += " [focus]";
    if (node is Window w) text += $" {w.Mode}";
    Console.WriteLine(text);
    foreach (var child in node.GetChildren()) Print(child, depth + 1);
}
