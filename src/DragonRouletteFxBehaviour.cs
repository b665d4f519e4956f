using UnityEngine;

/// <summary>
/// The player's dragon over the roulette and the island. Each animation raises onBehaviorComplete
/// when it is over: a shield or spins win after PRIZE_TIME, the new crest after GERB_TIME. The
/// build-complete celebration loops until StopCompleteBuildLoop.
/// </summary>
class DragonRouletteFxBehaviour : FxBehaviour
{
    private const float PRIZE_TIME = 2f;
    private const float GERB_TIME = 2.5f;

    private int shield;

    public bool IsGerbAnimationPlay { get; private set; }

    public override void Play()
    {
        Begin();
    }

    public void PlayShieldAnimation(DefendType defendType)
    {
        SetTrigger("shield_" + defendType.ToString().ToLower());
        After(PRIZE_TIME, Finish);
    }

    public void PlaySpinAnimation()
    {
        SetTrigger("spins");
        After(PRIZE_TIME, Finish);
    }

    /// <summary>
    /// The dragon plants the player's crest, whose image SetShield chooses.
    /// </summary>
    public void PlayBuildFlagAnimation()
    {
        IsGerbAnimationPlay = true;
        SetTrigger("build_flag");
        After(GERB_TIME, EndGerbAnimation);
    }

    public void SetShield(int shield)
    {
        this.shield = shield;
    }

    public void PlayBuildCompleteAnimation()
    {
        SetTrigger("build_complete");
    }

    public void StopCompleteBuildLoop()
    {
        SetTrigger("build_complete_end");
        Stop();
    }

    private void EndGerbAnimation()
    {
        IsGerbAnimationPlay = false;
        Finish();
    }
}
