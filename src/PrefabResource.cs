/*
 * Resource that loads its object synchronously from Unity's Resources folder, with Url as the
 * path. It fires ready when an object comes back and error when Resources.Load returns null.
 */
using UnityEngine;

internal class PrefabResource : IBaseResource
{
    #region Constructor-Destructor
    public PrefabResource(string url, ResourceManager resourceManager, ILogger logger) : base(url, resourceManager, logger)
    {
       
    }
    #endregion

    public override object Data
    {
        get
        {
            return download;
        }
    }

    public override void StartLoadingObject()
    {
        download = Resources.Load(Url);
        if (download != null) {
            FireOnReady();
        } else {
            FireOnError();
        }
    }

    protected UnityEngine.Object download;    
}
