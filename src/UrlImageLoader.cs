using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads a picture through WWW from a URL or a local path into the Image on the same object.
/// Setting Url starts a load, replacing one still running; OnLoadingComplete tells whether it
/// worked. The engine stand-in decodes no pictures, so a loaded picture becomes a blank
/// placeholder sprite named after its file.
/// </summary>
internal class UrlImageLoader : MonoBehaviour
{
    public delegate void CompleteCallback(bool success);

    public event CompleteCallback OnLoadingComplete;

    /// <summary>
    /// With false the picture is only fetched, e.g. to have it at hand later, and no Image is set.
    /// </summary>
    public bool ImmediateInstantiate = true;

    private string url;

    /// <summary>
    /// Loads running in all loaders.
    /// </summary>
    public static int ActiveBehavioursLoading { get; private set; }

    public bool InProgress { get; private set; }

    public Image Image
    {
        get { return GetComponent<Image>(); }
    }

    public string Url
    {
        get { return url; }
        set
        {
            url = value;
            if (InProgress)
            {
                StopAllCoroutines();
                InProgress = false;
                ActiveBehavioursLoading--;
            }

            StartCoroutine(Load(url));
        }
    }

    private IEnumerator Load(string address)
    {
        InProgress = true;
        ActiveBehavioursLoading++;
        WWW www = new WWW(address);
        yield return www;

        bool success = string.IsNullOrEmpty(www.error);
        if (success && ImmediateInstantiate && Image != null)
        {
            Image.sprite = new Sprite { name = Path.GetFileNameWithoutExtension(address) };
            Image.enabled = true;
        }

        InProgress = false;
        ActiveBehavioursLoading--;
        if (OnLoadingComplete != null)
        {
            OnLoadingComplete(success);
        }
    }
}
