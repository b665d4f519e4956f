// Stand-in for the NativeX Unity plugin (NativeX.UnityPlugin): initializes, fetches an ad, a shown ad is dismissed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NativeX.UnityPlugin
{
    public enum NativeXAdPlacement
    {
        LEVELCOMPLETE
    }

    public class NativeXAdInfo
    {
        public enum AdInfoState
        {
            Dismissed
        }
    }

    public class NativeXAndroid
    {
        public NativeXAndroid(string appId, string publisherUserId)
        {
            PublisherUserId = publisherUserId;
        }

        internal string PublisherUserId { get; private set; }
    }

    public class NativeXiOS
    {
        public NativeXiOS(string appId, string publisherUserId)
        {
        }
    }

    public static class NativeXPlugin
    {
        public static event Action SDKInitialized;
        public static event Action<string> AdFetched;
        public static event Action<string> NoAdAvailable;
        public static event Action<string> AdFetchFailed;

        static readonly HashSet<NativeXAdPlacement> fetched = new HashSet<NativeXAdPlacement>();

        public static bool EnableDebugLog { get; set; }

        public static void Initialize(NativeXAndroid android, NativeXiOS ios)
        {
            Debug.Log("NativeX: initialize, user " + android.PublisherUserId);
            NativeBridge.Post(() =>
            {
                if (SDKInitialized != null)
                {
                    SDKInitialized();
                }
            });
        }

        public static bool IsAdFetched(NativeXAdPlacement placement)
        {
            return fetched.Contains(placement);
        }

        // The fetch finds an ad for the placement.
        public static void FetchAd(NativeXAdPlacement placement, Action<string> onFetched)
        {
            Debug.Log("NativeX: fetch ad " + placement);
            NativeBridge.Post(() =>
            {
                fetched.Add(placement);
                if (AdFetched != null)
                {
                    AdFetched(placement.ToString());
                }
                if (onFetched != null)
                {
                    onFetched(placement.ToString());
                }
            });
        }

        // Shows the fetched ad, which the user then dismisses.
        public static void ShowAd(NativeXAdPlacement placement, bool showIfNotFetched, Action<string, NativeXAdInfo.AdInfoState> onStateChanged)
        {
            Debug.Log("NativeX: show ad " + placement);
            fetched.Remove(placement);
            NativeBridge.Post(() =>
            {
                if (onStateChanged != null)
                {
                    onStateChanged(placement.ToString(), NativeXAdInfo.AdInfoState.Dismissed);
                }
            });
        }
    }
}
