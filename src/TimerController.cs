using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Counts down on the frame clock and writes the time left into the text on the same object, after
/// FormatedText. OnTimerEnd is raised once, on the frame the count reaches zero.
/// </summary>
internal class TimerController : MonoBehaviour
{
    public event Action OnTimerEnd;

    /// <summary>
    /// Text put before the time, e.g. "spins in ". A text with "{0}" places the time there instead.
    /// </summary>
    public string FormatedText = string.Empty;

    /// <summary>
    /// Shows whole days as hours, e.g. 26:00:00 instead of 1:02:00:00.
    /// </summary>
    public bool DaysToHours;

    private float leftTime;

    private bool running;

    private int shownSeconds = -1;

    public TextMeshProUGUI TimerText { get; private set; }

    public string FormattedPatternText
    {
        get { return FormatedText.Contains("{0}") ? FormatedText : FormatedText + "{0}"; }
    }

    /// <summary>
    /// Whole seconds left, rounded up, so 0.2 s left is still 1.
    /// </summary>
    public int LeftTime
    {
        get { return Mathf.CeilToInt(leftTime); }
    }

    public void Init()
    {
        TimerText = GetComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Shows the given seconds without counting down.
    /// </summary>
    public void SetTimer(float seconds)
    {
        if (TimerText == null)
        {
            Init();
        }

        leftTime = Mathf.Max(0f, seconds);
        shownSeconds = -1;
        ShowTime();
    }

    /// <summary>
    /// Starts over from the given seconds. Zero or less ends on the next frame.
    /// </summary>
    public void StartTimer(float seconds)
    {
        SetTimer(seconds);
        running = true;
    }

    /// <summary>
    /// Keeps the time shown and does not raise OnTimerEnd.
    /// </summary>
    public void StopTimer()
    {
        running = false;
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }

        leftTime -= Time.deltaTime;
        if (leftTime <= 0f)
        {
            leftTime = 0f;
            running = false;
            ShowTime();
            if (OnTimerEnd != null)
            {
                OnTimerEnd();
            }

            return;
        }

        ShowTime();
    }

    /// <summary>
    /// The text changes only when the whole seconds shown change. Objects without a text keep
    /// only the count.
    /// </summary>
    private void ShowTime()
    {
        if (TimerText == null || LeftTime == shownSeconds)
        {
            return;
        }

        shownSeconds = LeftTime;
        TimerText.text = string.Format(FormattedPatternText, Utils.getDateTime(shownSeconds, !DaysToHours, true, true, true, false, false, DaysToHours));
    }
}
