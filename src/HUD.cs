/*
 * Shows a coin count under a randomly chosen label, and a time counter that GameTimer raises by
 * one on each timeout.
 */
using Godot;

public partial class HUD : Control
{
    Label coinCounter;
    Label timeCounter;
    Timer gameTimer;
    // Whimsical name for Coins
    string coinName;
    int time;

    public override void _Ready()
    {
        coinCounter = GetNode<Label>("%Coins");
        timeCounter = GetNode<Label>("%Time");

        // The integer RandRange includes both ends, so any of the five cases 0 to 4 can be picked;
        // the name stays fixed for this HUD's lifetime.
        switch (GD.RandRange(0, 4))
        {
            case 0:
                coinName = "Coins";
                break;
            case 1:
                coinName = "Rings";
                break;
            case 2:
                coinName = "Stuff";
                break;
            case 3:
                coinName = "Coings";
                break;
            case 4:
                coinName = "Not Score";
                break;
        }

        gameTimer = GetNode<Timer>("GameTimer");
        gameTimer.Timeout += () => IncrementTimeCounter();
    }

    public void UpdateCoinCounter(int amount)
    {
        coinCounter.Text = $"{coinName}\n{amount}";
    }

    public void IncrementTimeCounter()
    {
        // time starts at 0, so the first timeout shows 1.
        time++;
        timeCounter.Text = $"Time\n{time}";
    }
}
