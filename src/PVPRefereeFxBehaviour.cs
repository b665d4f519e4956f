using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The referee of a coliseum fight. Its animation sends OnAnimEvent with the event number as the
/// sender: 0 and 1 call in the two dragons, 2 starts the fight; it leaves after LEAVE_TIME.
/// </summary>
class PVPRefereeFxBehaviour : FxBehaviour
{
    private const float EVENT_TIME = 1f;
    private const float LEAVE_TIME = 1f;

    public event EventHandler OnAnimEvent;

    public override void Play()
    {
        Begin();
    }

    public void ShowReferee()
    {
        Begin();
        SetTrigger("show");
        StartCoroutine(Show());
    }

    private IEnumerator Show()
    {
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds(EVENT_TIME);

            if (OnAnimEvent != null)
            {
                OnAnimEvent(i, EventArgs.Empty);
            }
        }

        yield return new WaitForSeconds(LEAVE_TIME);
        Finish();
    }
}
