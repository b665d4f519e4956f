using UnityEngine;

/// <summary>
/// The builders working on a building while it is built or repaired. CompleteBuild lets them
/// finish their last move for COMPLETE_TIME; CompleteBuildInstant removes them at once.
/// </summary>
class BuilderFxBehaviour : FxBehaviour
{
    private const float COMPLETE_TIME = 0.5f;

    public void CompleteBuild()
    {
        SetTrigger("complete");
        After(COMPLETE_TIME, Finish);
    }

    public void CompleteBuildInstant()
    {
        Stop();
    }
}
