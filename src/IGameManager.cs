/// <summary>
/// Base of the game's managers: the start creates each with the logger, then calls Start once and
/// Update every frame.
/// </summary>
internal abstract class IGameManager
{
    protected IGameManager(ILogger logger)
    {
        Logger = logger;
    }

    public ILogger Logger { get; private set; }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void OnFocus(bool focus)
    {
    }

    public virtual void Dispose()
    {
    }
}
