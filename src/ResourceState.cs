/// <summary>
/// Load state of a resource. WaitCreation is 0, the state of a new resource.
/// </summary>
public enum ResourceState
{
    WaitCreation = 0,
    Loaded = 1,
    Ready = 2,
    ErrorLoad = 3
}
