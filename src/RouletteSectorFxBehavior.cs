using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The prize of a roulette sector shown big in the centre: it shows for SHOW_TIME, raises
/// onScaleDownStart as it starts to shrink and onBehaviorComplete SCALE_DOWN_TIME later.
/// </summary>
class RouletteSectorFxBehavior : FxBehaviour
{
    private const float SHOW_TIME = 1.5f;
    private const float SCALE_DOWN_TIME = 0.5f;

    protected string prizeName = string.Empty;
    private DefendType defendType = DefendType.None;

    public event EventHandler onScaleDownStart;

    /// <summary>
    /// prizeName names the prize image; a shield prize also gets its shield colour.
    /// </summary>
    public void SetParams(string prizeName, DefendType defendType)
    {
        this.prizeName = prizeName;
        this.defendType = defendType;
        SetTrigger(prizeName);
    }

    public override void Play()
    {
        Begin();
        StartCoroutine(Show());
    }

    private IEnumerator Show()
    {
        yield return new WaitForSeconds(SHOW_TIME);

        if (onScaleDownStart != null)
        {
            onScaleDownStart(this, EventArgs.Empty);
        }

        yield return new WaitForSeconds(SCALE_DOWN_TIME);
        Finish();
    }
}
