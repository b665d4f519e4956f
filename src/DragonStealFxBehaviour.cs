using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The dragon that raids a steal island: it flies to the island, shows the robbed player's avatar
/// after AVATAR_TIME, raises StealComplete after STEAL_TIME and is gone after FLY_AWAY_TIME more.
/// </summary>
class DragonStealFxBehaviour : FxBehaviour
{
    private const float AVATAR_TIME = 1f;
    private const float STEAL_TIME = 1.5f;
    private const float FLY_AWAY_TIME = 1f;

    private bool result;
    private SectorType stealType;
    private Island island;
    private FxManager fxManager;

    public event EventHandler StealComplete;
    /// <summary>
    /// Called once per steal: the caller adds its handler before each steal, so it is cleared when
    /// called.
    /// </summary>
    public event Action ShowAvatarBigFrame;

    public void SetParams(bool result, SectorType stealType, Island island, FxManager fxManager)
    {
        this.result = result;
        this.stealType = stealType;
        this.island = island;
        this.fxManager = fxManager;
    }

    public override void Play()
    {
        Begin();
        if (island != null)
        {
            transform.position = island.GetRoot().position;
        }
        SetTrigger((result ? "steal_" : "steal_fail_") + stealType.ToString().ToLower());
        StartCoroutine(Steal());
    }

    private IEnumerator Steal()
    {
        yield return new WaitForSeconds(AVATAR_TIME);

        Action showAvatar = ShowAvatarBigFrame;
        ShowAvatarBigFrame = null;
        if (showAvatar != null)
        {
            showAvatar();
        }

        yield return new WaitForSeconds(STEAL_TIME - AVATAR_TIME);

        if (StealComplete != null)
        {
            StealComplete(this, EventArgs.Empty);
        }

        yield return new WaitForSeconds(FLY_AWAY_TIME);

        Finish();
    }
}
