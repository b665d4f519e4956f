/*
 * Adapts a Fyber request callback so that a plain bool listener learns how an ad request ended:
 * true for an available ad, false for no ad or a request error.
 */
using System;
using FyberPlugin;

namespace Ads
{
    class CustomRequestCallback : RequestCallback, Callback
    {
        public event Action<bool> OnRequestresult;
        RequestCallback baseCallback;

        public CustomRequestCallback(Action<bool> callback, RequestCallback baseCallback)
        {
            OnRequestresult += callback;
            this.baseCallback = baseCallback;
        }

        public void OnAdAvailable(FyberPlugin.Ad ad)
        {
            // Each callback first forwards to the wrapped callback, when there is one, and only
            // then raises the bool event. So the wrapped handler has already seen the ad or the
            // error when listeners run.
            if (baseCallback != null)
            {
                baseCallback.OnAdAvailable(ad);
            }

            if (OnRequestresult != null)
                OnRequestresult(true);
        }

        public void OnAdNotAvailable(AdFormat adFormat)
        {
            if (baseCallback != null)
            {
                baseCallback.OnAdNotAvailable(adFormat);
            }

            if (OnRequestresult != null)
                OnRequestresult(false);
        }

        public void OnRequestError(RequestError error)
        {
            if (baseCallback != null)
            {
                baseCallback.OnRequestError(error);
            }

            if (OnRequestresult != null)
                OnRequestresult(false);
        }
    }
}
