// Stand-in for the Fyber SDK (FyberPlugin): requests answer "available", a started ad finishes OK.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        UNDEFINED,
        OFFER_WALL,
        REWARDED_VIDEO
    }

    public enum AdStatus
    {
        OK
    }

    public interface Callback
    {
    }

    public interface RequestCallback : Callback
    {
        void OnAdAvailable(Ad ad);
        void OnAdNotAvailable(AdFormat adFormat);
        void OnRequestError(RequestError error);
    }

    public class RequestError
    {
        public string Description { get; private set; }
    }

    public class AdResult
    {
        public AdStatus Status { get; internal set; }
        public string Message { get; internal set; }
        public AdFormat AdFormat { get; internal set; }
    }

    public class Ad
    {
        internal Ad(AdFormat format, string placementId)
        {
            AdFormat = format;
            PlacementId = placementId;
        }

        public AdFormat AdFormat { get; private set; }
        public string PlacementId { get; private set; }

        // Plays the ad: started, then finished with status OK after the user closes it.
        public void Start()
        {
            Debug.Log("Fyber: start " + AdFormat + " ad " + PlacementId);
            // Started and finished follow at once, with status always OK, where a real ad waits
            // for the user and can be closed early.
            NativeBridge.Post(() =>
            {
                FyberCallback.OnAdStarted(this);
                FyberCallback.OnAdFinished(new AdResult { Status = AdStatus.OK, Message = "CLOSE_FINISHED", AdFormat = AdFormat });
            });
        }
    }

    public static class FyberCallback
    {
        public static event Action<string> NativeError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;

        internal static void OnAdAvailable(Ad ad)
        {
            if (AdAvailable != null)
            {
                AdAvailable(ad);
            }
        }

        internal static void OnAdStarted(Ad ad)
        {
            if (AdStarted != null)
            {
                AdStarted(ad);
            }
        }

        internal static void OnAdFinished(AdResult result)
        {
            if (AdFinished != null)
            {
                AdFinished(result);
            }
        }
    }

    public static class CacheManager
    {
        public static void StartPrecaching()
        {
            Debug.Log("Fyber: start precaching");
        }
    }

    public class Settings
    {
        public void NotifyUserOnReward(bool notify)
        {
            Debug.Log("Fyber: notify user on reward = " + notify);
        }

        public void NotifyUserOnCompletion(bool notify)
        {
            Debug.Log("Fyber: notify user on completion = " + notify);
        }
    }

    public class Fyber
    {
        string appId;
        string securityToken;

        public static Fyber With(string appId)
        {
            return new Fyber { appId = appId };
        }

        public Fyber WithSecurityToken(string securityToken)
        {
            this.securityToken = securityToken;
            return this;
        }

        /// <summary>
        /// Only logs: the app id and token are neither checked nor sent anywhere, unlike the SDK,
        /// which starts a session with Fyber.
        /// </summary>
        public Settings Start()
        {
            Debug.Log("Fyber: started, app id " + appId + (securityToken != null ? ", with security token" : ""));
            return new Settings();
        }
    }

    public abstract class Requester<T> where T : Requester<T>
    {
        RequestCallback callback;
        protected readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        protected abstract AdFormat Format { get; }

        public T WithCallback(RequestCallback callback)
        {
            this.callback = callback;
            return (T)this;
        }

        public T AddParameter(string key, string value)
        {
            parameters[key] = value;
            return (T)this;
        }

        // Answers "available" through the request's callback, or the global event when it has none.
        public void Request()
        {
            Debug.Log("Fyber: request " + Format + (parameters.Count > 0 ? ", parameters " + string.Join(", ", parameters) : ""));
            RequestCallback target = callback;
            // The placement id comes from the format, so a rewarded video request gives
            // "rewarded_video"; the parameters are only logged, and no request ever answers not
            // available or an error.
            Ad ad = new Ad(Format, Format.ToString().ToLowerInvariant());
            NativeBridge.Post(() =>
            {
                if (target != null)
                {
                    target.OnAdAvailable(ad);
                }
                else
                {
                    FyberCallback.OnAdAvailable(ad);
                }
            });
        }
    }

    public class RewardedVideoRequester : Requester<RewardedVideoRequester>
    {
        protected override AdFormat Format
        {
            get { return AdFormat.REWARDED_VIDEO; }
        }

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }
    }

    public class OfferWallRequester : Requester<OfferWallRequester>
    {
        protected override AdFormat Format
        {
            get { return AdFormat.OFFER_WALL; }
        }

        public static OfferWallRequester Create()
        {
            return new OfferWallRequester();
        }
    }
}
