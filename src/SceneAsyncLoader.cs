/*
 * MonoBehaviour that loads a scene additively in a coroutine and reports the result through
 * OnComplete or OnFailure. Load stores the name and logger and starts the coroutine, and Dispose
 * stops it. Operation is exposed so that callers can follow progress.
 */
using UnityEngine;
using System.Collections;

internal class SceneAsyncLoader : MonoBehaviour
{
    private string resourceName;
    private ILogger logger;
    private IEnumerator loading;

    public void Load(string resourceName, ILogger logger)
    {
        this.resourceName = resourceName;
        this.logger = logger;

        loading = Loading();
        StartCoroutine(loading);
    }

    public event System.EventHandler OnComplete;
    public event System.EventHandler OnFailure;

    public AsyncOperation Operation
    {
		get{return operation;}
    }

    IEnumerator Loading()
    {
        // A null scene name ends the coroutine without raising either event.
        if (this.resourceName != null) {
            if (logger != null) {
                logger.Send("Resource ~ start loading scene: " + this.resourceName, ErrorLevel.trace);
            }

			// An operation that is already set is reused rather than started again.
			if(operation == null)
			{
				if(Application.CanStreamedLevelBeLoaded(this.resourceName)){
				operation = Application.LoadLevelAdditiveAsync(this.resourceName);
				}
				else{
				if (logger != null)
				logger.Send("Problems with scene format Resource ~ loading scene: " + this.resourceName, ErrorLevel.error);
				FireOnFailure();
				yield break;
				}
			}

            // Yielding the AsyncOperation suspends the coroutine until Unity finishes it, and
            // isDone is checked before success is reported.
            yield return operation;

            if (operation != null && operation.isDone)
            {
                FireOnComplete();
            }
            else
            {
                FireOnFailure();
            }

        }
    }

    protected void FireOnComplete()
    {
        if (logger != null) {
            logger.Send("Resource ~ Scene loaded successfully: " + resourceName, ErrorLevel.trace);
        }
        if (this.OnComplete != null) {
            this.OnComplete(this, System.EventArgs.Empty);
        }
    }
    
    protected void FireOnFailure()
    {
        if (logger != null) {
            logger.Send("Resource ~ Failed to load scene: " + resourceName);
        }
        if (this.OnFailure != null) {
            this.OnFailure(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Once the coroutine is stopped, neither event is raised for a load still in progress.
    /// </summary>
    public void Dispose()
    {
        if (loading != null)
            StopCoroutine(loading);
    }

    private UnityEngine.AsyncOperation operation;
}
