/// <summary>
/// Steps of the arena fight in AttackPVPForm.
/// </summary>
public enum PVPFightState
{
    None,
    WaitFlyToIsland,
    WaitMainEnemyFlyToIsland,
    ShowFightButton,
    WaitFightClick,
    ShowReferee,
    ShowLeftDragon,
    ShowRightDragon,
    WaitReferee,
    WaitStart,
    PlayVersusAnim,
    StartFight,
    Fight,
    TheWinnerIs,
    FightComplete,
    StartChangeTarget,
    WaitChangeTarget,
    ShowNewTargetAvatar
}
