using System;
using UnityEngine;

/// <summary>
/// An egg cracking open in the dragons frame; OnAnimationFinished is called when it has opened,
/// after OPEN_TIME.
/// </summary>
class EggFxBehaviour : FxBehaviour
{
    private const float OPEN_TIME = 2f;

    public Action OnAnimationFinished;

    public override void Play()
    {
        Begin();
        After(OPEN_TIME, Opened);
    }

    private void Opened()
    {
        Finish();

        if (OnAnimationFinished != null)
        {
            OnAnimationFinished();
        }
    }
}
