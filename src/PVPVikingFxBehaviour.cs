using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A viking of a coliseum fight. OnAnimEvent carries the event number as the sender: 0 when it has
/// landed in the coliseum, 1 when it has flown away. Each state set by SetState plays for
/// STATE_TIME and then raises OnStateComplete.
/// </summary>
class PVPVikingFxBehaviour : FxBehaviour
{
    private const float FLY_TIME = 1f;
    private const float STATE_TIME = 1f;

    public event EventHandler OnAnimEvent;
    public event EventHandler OnStateComplete;

    public override void Play()
    {
        Begin();
    }

    public void FlyToColiseum()
    {
        StopAllCoroutines();
        SetTrigger("fly");
        StartCoroutine(Fly());
    }

    /// <summary>
    /// number picks one of the state's animations.
    /// </summary>
    public void SetState(PVPVikingState state, int number)
    {
        StopAllCoroutines();
        SetTrigger(state.ToString().ToLower() + "_" + number);
        StartCoroutine(PlayState(state));
    }

    public void Reset()
    {
        StopAllCoroutines();
        SetTrigger("reset");
    }

    private IEnumerator Fly()
    {
        yield return new WaitForSeconds(FLY_TIME);
        SendAnimEvent(0);
    }

    private IEnumerator PlayState(PVPVikingState state)
    {
        yield return new WaitForSeconds(STATE_TIME);

        if (state == PVPVikingState.FlyAway)
        {
            SendAnimEvent(1);
        }

        if (OnStateComplete != null)
        {
            OnStateComplete(this, EventArgs.Empty);
        }
    }

    private void SendAnimEvent(int eventId)
    {
        if (OnAnimEvent != null)
        {
            OnAnimEvent(eventId, EventArgs.Empty);
        }
    }
}
