using UnityEngine;

/// <summary>
/// The evil dragon over the roulette. It eats spins or a shield after a coin win, raising
/// onBehaviorComplete after EAT_TIME, and it attacks a building of the player's island the way the
/// player's dragon attacks, raising AttackComplete when the strike lands.
/// </summary>
class EvilDragonRouletteBehaviour : DragonAttackBehaviour
{
    private const float EAT_TIME = 2f;

    public void EvilAttack()
    {
        Play();
    }

    public void RemoveSpins()
    {
        Eat("remove_spins");
    }

    public void RemoveShield()
    {
        Eat("remove_shield");
    }

    private void Eat(string trigger)
    {
        Begin();
        SetTrigger(trigger);
        After(EAT_TIME, Finish);
    }
}
