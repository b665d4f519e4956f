using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fetches one url with WWW, on a game object of its own. OnComplete fires once the request is
/// done, whether it succeeded or not; the resource that started it reads WWW and then releases the
/// object.
/// </summary>
internal class AssetBundleLoader : MonoBehaviour
{
    public event EventHandler OnComplete;

    public WWW WWW { get; private set; }

    public void Load(string url)
    {
        WWW = new WWW(url);
        StartCoroutine(Loading());
    }

    private IEnumerator Loading()
    {
        yield return WWW;

        if (OnComplete != null)
            OnComplete(this, EventArgs.Empty);
    }
}
