/// <summary>
/// Steps of the first-time tutorial, in the order TutorialManager.IncrimentPhase walks them.
/// The order is load-bearing: TutorialForm advances every state below value 8 on any finished
/// intro fade or move, and FormManager.canUseRouletteBtn allows the wheel up to
/// ShowRotateBarAfterMoveHand. States that TutorialForm leaves with SetStateTutorial
/// (HideRouletteByHand, HideIslandIntro, EmblemaComplete, ColorComplete) are followed by states
/// reached only that way or on a restore.
/// </summary>
public enum TutorialState
{
    None = 0,
    WelcomeTo = 1,
    Dragonica = 2,
    RouletteButton = 3,
    // The hand reaching the button, then the text fade, advance PressToBegin twice.
    PressToBegin = 4,
    WaitToMove = 5,
    WaitToClick = 6,
    // Passed straight through after the first spin is started; its entry advances at once.
    ShowPrize = 7,
    ShowRoulette = 8,
    FadeRouletteComplete = 9,
    SecondChanceToRotate = 10,
    WaitSecondForAPrize = 11,
    HandOnWaitClick = 12,
    HideRouletteByHand = 13,
    ShowRotateBarAfterMoveHand = 14,
    ShowLineToChangePage = 15,
    HideRoulette = 16,
    CongratulationState = 17,
    StateShopIsland = 18,
    HideIslandIntro = 19,
    BuildBanner = 20,
    ShowHandToBuy = 21,
    OpenShopState = 22,
    ShowItemsInShop = 23,
    SetHandOnItem = 24,
    PayItemInShop = 25,
    HideShop = 26,
    WaitTimeForChangeName = 27,
    PrepareToFormNameRestore = 28,
    ShowInputNameForm = 29,
    CorrectRestoreBeforeArms = 30,
    ShowAvatarAboveIsland = 31,
    SelectArms = 32,
    PrepareToArmsRestore = 33,
    EmblemaComplete = 34,
    RestoreColor = 35,
    SelectColor = 36,
    PrepareColor = 37,
    ColorComplete = 38,
    GerbShowedInIsland = 39,
    PreCompletePrepare = 40,
    Complete = 41
}
