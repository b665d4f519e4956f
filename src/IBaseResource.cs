/*
 * Base for resources that a ResourceManager loads and that track a ResourceState. Load hands the
 * object to the manager while it is still waiting for creation, or replays the ready or error
 * event for a finished state. SetState changes the state and raises the matching event only when
 * the value actually differs. Subclasses supply StartLoadingObject, and Dispose puts the state
 * back to WaitCreation so that a later Load goes to the manager again.
 */
using UnityEngine;

///
//basic class
///

internal abstract class IBaseResource : IResource
{
    protected ResourceManager resourceManager = null;
    protected ResourceState state;
    
    #region Constructor-Destructor
    public IBaseResource(string url, ResourceManager resourceManager, ILogger logger) : base(logger)
    {
        this.resourceManager = resourceManager;
        this.url = url;
        this.logger = logger;
    }
    #endregion

    #region Properties
    public ResourceState State
    {
        get
        {
            return state;
        }
    }

    public override string Url
    {
        get
        {
            return url;
        }
    }
    #endregion

    protected string url = string.Empty;
    public abstract void StartLoadingObject();

    private void LoadResource()
    {
        this.resourceManager.Load(this);
    }

    public override void Load()
    {
        // Any state other than these three, for example Loaded, makes Load do nothing.
        switch (this.State) {
            case ResourceState.WaitCreation:
                LoadResource();
                break;
            case ResourceState.Ready:
                FireOnReady();
                break;
            case ResourceState.ErrorLoad:
                FireOnError();
                break;
        }
    }

    public void SetState(ResourceState value)
    {
        // Setting the state it already holds raises no second event.
        if (this.State != value) {
            this.state = value;

            switch (State) {
                case ResourceState.Ready:
                    FireOnReady();
                    break;
                case ResourceState.ErrorLoad:
                    FireOnError();
                    break;
                case ResourceState.Loaded:
                    FireOnLoaded();
                    break;
            }
        }
    }

    public virtual void Dispose()
    {
        this.state = ResourceState.WaitCreation;
    }

    private ILogger logger = null;
    protected ILogger Logger { get { return logger; } } 
}
