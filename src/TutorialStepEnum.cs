/// <summary>
/// First-time tutorial steps reported to analytics by name. Where TutorialForm also reports a
/// step number (OnTutorialStep), the value is that number.
/// </summary>
public enum TutorialStepEnum
{
    ShowWelcomeScreen = 1,
    PressTutorialButton = 2,
    SwipeToIsland = 3,
    FirstOpenIslandStore = 4,
    BuyFirstBuilding = 5,
    UserSetName = 6,
    UserSetCrest = 7,
    DefenceBlue = 9,
    Egg1 = 10,
    DefenceGold1 = 13,
    DefenceRed = 16,
    StealGold = 20,
    StealSpin = 21,
    Dragon = 22
}
