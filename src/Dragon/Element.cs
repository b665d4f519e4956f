namespace Dragon
{
    /// <summary>
    /// A dragon's element. The ten player elements come first (0 to 9, the "element_N" texts and
    /// the dragon places); CollectionsForm takes the first ten values. Then the special dragons and
    /// the evil dragons in DragonsManager's list order.
    /// </summary>
    public enum Element
    {
        Water = 0,
        Ice = 1,
        Fire = 2,
        Gas = 3,
        Spikes = 4,
        Explosion = 5,
        Reflection = 6,
        Vampire = 7,
        Fear = 8,
        Death = 9,
        MainEnemy = 10,
        SuperGood = 11,
        EnemyWater = 12,
        EnemyIce = 13,
        FireGas = 14,
        GasSpikes = 15,
        FireExplosion = 16,
        SpikesReflection = 17,
        ReflectionExplosion = 18,
        VampireFear = 19,
        DeathVampire = 20,
        DeathFear = 21,
        DeathFireFearVampire = 22
    }
}
