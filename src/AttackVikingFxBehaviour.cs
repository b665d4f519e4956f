using UnityEngine;

/// <summary>
/// The viking standing on the attacked island: it turns about while the player picks a building,
/// then jokes after a hit or gets angry when a shield blocked it.
/// </summary>
class AttackVikingFxBehaviour : FxBehaviour
{
    public override void Play()
    {
        base.Play();
        SetTurn(true);
    }

    public void StopPlayTurnAnimation()
    {
        SetTurn(false);
    }

    public void Idle()
    {
        SetTrigger("idle");
    }

    public void PlayJoke()
    {
        SetTrigger("joke");
    }

    public void PlayAngry()
    {
        SetTrigger("angry");
    }

    public void Reset()
    {
        SetTurn(false);
        SetTrigger("idle");
    }

    private void SetTurn(bool value)
    {
        if (animator != null)
        {
            animator.SetBool("turn", value);
        }
    }
}
