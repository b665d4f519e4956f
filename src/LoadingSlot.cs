/// <summary>
/// A download handed out by LoadingScheduler: the url to load and the graph server slot it counts
/// against. A value type, so LoadingScheduler.DestroySlot takes it as a nullable.
/// </summary>
public struct LoadingSlot
{
    public string url;
    public int slotId;
}
