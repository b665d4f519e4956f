/*
 * Checks that TimerController writes the seconds left into the sibling TextMeshProUGUI as its
 * prefix plus a clock, raises OnTimerEnd once when the count reaches zero, and, once stopped,
 * keeps its text and raises nothing.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class TimerControllerTests
{
    [Fact]
    public void CountsDownInItsTextAndRaisesTheEndOnce()
    {
        EngineLoop.Reset();
        var go = new GameObject("TimerText", typeof(RectTransform));
        var text = go.AddComponent<TextMeshProUGUI>();
        var timer = go.AddComponent<TimerController>();
        timer.FormatedText = "spins in ";
        var ends = 0;
        timer.OnTimerEnd += () => ends++;

        timer.StartTimer(65);
        // Starting the timer writes the text at once: 65 seconds is one minute and five seconds,
        // so "01:05".
        Assert.Equal("spins in 01:05", text.text);

        EngineLoop.Run(3.5f);
        // After 3.5 seconds only three whole seconds count: 65 - 3 = 62.
        Assert.Equal(62, timer.LeftTime);
        Assert.Equal("spins in 01:02", text.text);

        Assert.True(EngineLoop.RunUntil(() => ends == 1, 63f));
        Assert.Equal(0, timer.LeftTime);
        // One more second passes after the end so that a second end event would show in the count.
        EngineLoop.Run(1f);
        Assert.Equal(1, ends);
    }

    [Fact]
    public void StopKeepsTheTimeAndRaisesNoEnd()
    {
        EngineLoop.Reset();
        var go = new GameObject("TimerText", typeof(RectTransform));
        var text = go.AddComponent<TextMeshProUGUI>();
        var timer = go.AddComponent<TimerController>();
        timer.DaysToHours = true;
        var ends = 0;
        timer.OnTimerEnd += () => ends++;

        timer.StartTimer(2);
        timer.SetTimer(26 * 3600);
        timer.StopTimer();
        EngineLoop.Run(3f);

        Assert.Equal(0, ends);
        // SetTimer replaced the 2 seconds with 93600, and with DaysToHours set the clock shows 26
        // hours rather than a day count.
        Assert.Equal("26:00:00", text.text);
    }
}
