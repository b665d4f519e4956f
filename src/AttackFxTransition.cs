using UnityEngine;

/// <summary>
/// The fly-over that hides the camera's move from the roulette to an attack, theft or coliseum
/// island: the start trigger plays, and after TRANSITION_TIME the end trigger plays and the effect
/// is finished. The forms wait for IsFinished before they show.
/// </summary>
class AttackFxTransition : FxBehaviour
{
    private const float TRANSITION_TIME = 1.5f;

    private string startTrigger = string.Empty;
    private string endTrigger = string.Empty;

    public void SetAdditionalParams(string startTrigger, string endTrigger)
    {
        this.startTrigger = startTrigger;
        this.endTrigger = endTrigger;
    }

    public override void Play()
    {
        Begin();
        SetTrigger(startTrigger);
        After(TRANSITION_TIME, End);
    }

    /// <summary>
    /// The skip button ends a running transition at once.
    /// </summary>
    public void SkipAnimation()
    {
        if (!IsFinished)
        {
            StopAllCoroutines();
            End();
        }
    }

    private void End()
    {
        SetTrigger(endTrigger);
        Finish();
    }
}
