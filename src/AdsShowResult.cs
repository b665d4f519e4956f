/// <summary>
/// How showing an ad or offer wall ended.
/// </summary>
public enum AdsShowResult
{
    Success,
    Finished,
    Skipped,
    Failed,
    DisplayEnded
}
