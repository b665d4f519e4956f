using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's dragon striking a building of the attacked island. It flies to the building, and
/// after HIT_TIME its strike (or the shield that stops it) lands: AttackComplete lets the island
/// break the building. ShowResult follows after RESULT_TIME, and the dragon is gone after
/// FLY_AWAY_TIME more.
/// </summary>
class DragonAttackBehaviour : FxBehaviour
{
    private const float HIT_TIME = 1.8f;
    private const float RESULT_TIME = 0.5f;
    private const float FLY_AWAY_TIME = 1f;

    protected FxManager fxManager;
    protected BuildingType buildingType = BuildingType.None;
    protected Vector3 targetPosition;
    protected bool isShield;

    public event EventHandler AttackComplete;
    /// <summary>
    /// Called once per attack: the callers add their handler before each attack, so it is cleared
    /// when called.
    /// </summary>
    public event Action ShowResult;

    public void SetAdditionalParams(FxManager fxManager, BuildingType buildingType, Vector3 targetPosition, bool isShield)
    {
        this.fxManager = fxManager;
        this.buildingType = buildingType;
        this.targetPosition = targetPosition;
        this.isShield = isShield;
    }

    public override void Play()
    {
        Begin();
        transform.position = targetPosition;
        SetTrigger(isShield ? "attack_shield" : "attack");
        StartCoroutine(Attack());
    }

    private IEnumerator Attack()
    {
        yield return new WaitForSeconds(HIT_TIME);

        if (AttackComplete != null)
        {
            AttackComplete(this, EventArgs.Empty);
        }

        yield return new WaitForSeconds(RESULT_TIME);

        Action result = ShowResult;
        ShowResult = null;
        if (result != null)
        {
            result();
        }

        yield return new WaitForSeconds(FLY_AWAY_TIME);

        Finish();
    }
}
