// Stand-in for the Tapjoy SDK (TapjoyUnity): connects, placements get content, a shown one rewards and closes.
using System;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;

        public static bool IsConnected { get; private set; }

        public static void Connect(string sdkKey)
        {
            Debug.Log("Tapjoy: connect");
            NativeBridge.Post(() =>
            {
                IsConnected = true;
                if (OnConnectSuccess != null)
                {
                    OnConnectSuccess();
                }
            });
        }

        public static void SetUserID(string userId)
        {
            Debug.Log("Tapjoy: user id " + userId);
        }
    }

    public class TJActionRequest
    {
        readonly string requestId;

        internal TJActionRequest(string requestId)
        {
            this.requestId = requestId;
        }

        public void Completed()
        {
            Debug.Log("Tapjoy: action request " + requestId + " completed");
        }
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
        public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;

        readonly string name;
        bool contentAvailable;
        bool contentReady;

        TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string placementName)
        {
            return new TJPlacement(placementName);
        }

        public string GetName()
        {
            return name;
        }

        public bool IsContentAvailable()
        {
            return contentAvailable;
        }

        public bool IsContentReady()
        {
            return contentReady;
        }

        // The request succeeds with content, which is then ready to show.
        public void RequestContent()
        {
            Debug.Log("Tapjoy: request content for " + name);
            NativeBridge.Post(() =>
            {
                contentAvailable = true;
                if (OnRequestSuccess != null)
                {
                    OnRequestSuccess(this);
                }
                contentReady = true;
                if (OnContentReady != null)
                {
                    OnContentReady(this);
                }
            });
        }

        // Shows the content once: show, a reward request of one item, then dismiss.
        public void ShowContent()
        {
            Debug.Log("Tapjoy: show content for " + name);
            contentAvailable = false;
            contentReady = false;
            NativeBridge.Post(() =>
            {
                if (OnContentShow != null)
                {
                    OnContentShow(this);
                }
                if (OnRewardRequest != null)
                {
                    OnRewardRequest(this, new TJActionRequest(name + "_reward"), "reward", 1);
                }
                if (OnContentDismiss != null)
                {
                    OnContentDismiss(this);
                }
            });
        }
    }
}
