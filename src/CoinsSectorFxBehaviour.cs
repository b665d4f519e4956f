using System;
using UnityEngine;

/// <summary>
/// Coins bursting from a gold sector of the roulette. Halfway through, onHalfLifeTime lets the
/// roulette go on with what follows the win; the effect ends after LIFE_TIME.
/// </summary>
class CoinsSectorFxBehaviour : FxBehaviour
{
    private const float LIFE_TIME = 2f;

    public event EventHandler onHalfLifeTime;

    public override void Play()
    {
        Begin();
        After(LIFE_TIME / 2, HalfLifeTime);
        SetLifeTime(LIFE_TIME);
    }

    private void HalfLifeTime()
    {
        if (onHalfLifeTime != null)
        {
            onHalfLifeTime(this, EventArgs.Empty);
        }
    }
}
