using UnityEngine;

/// <summary>
/// The dragon shown while the player picks a colour: it flies in with the form and flies away when
/// the form hides, finishing after FLY_AWAY_TIME.
/// </summary>
class DragonColorSelectFxBehaviour : FxBehaviour
{
    private const float FLY_AWAY_TIME = 1f;

    public void PlayFlyAnimation()
    {
        Begin();
        SetTrigger("fly");
    }

    public void PlayFlyAwayAnimation()
    {
        SetTrigger("fly_away");
        After(FLY_AWAY_TIME, Finish);
    }
}
