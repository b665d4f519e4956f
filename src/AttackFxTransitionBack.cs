using System;
using UnityEngine;

/// <summary>
/// The fly-over back from an attack, theft or coliseum island; Complete tells the form to move the
/// camera on once TRANSITION_TIME has passed.
/// </summary>
class AttackFxTransitionBack : FxBehaviour
{
    private const float TRANSITION_TIME = 1.5f;

    private string triggerName = string.Empty;

    public event EventHandler Complete;

    public void SetTriggerName(string name)
    {
        triggerName = name;
    }

    public override void Play()
    {
        Begin();
        SetTrigger(triggerName);
        After(TRANSITION_TIME, End);
    }

    private void End()
    {
        Finish();

        if (Complete != null)
        {
            Complete(this, EventArgs.Empty);
        }
    }
}
