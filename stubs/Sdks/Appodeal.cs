// Stand-in for the Appodeal Unity plugin: a rewarded video loads after initialize, and a shown video plays to its end.
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoClosed(bool finished);
    }

    public static class Appodeal
    {
        public const int REWARDED_VIDEO = 128;

        static IRewardedVideoAdListener listener;
        static bool loaded;

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener rewardedVideoListener)
        {
            listener = rewardedVideoListener;
        }

        public static void initialize(string appKey, int adTypes)
        {
            Debug.Log("Appodeal: initialize " + appKey);
            NativeBridge.Post(() =>
            {
                loaded = true;
                listener?.onRewardedVideoLoaded();
            });
        }

        public static bool isLoaded(int adTypes)
        {
            return loaded;
        }

        public static bool show(int adTypes)
        {
            if (!loaded)
            {
                return false;
            }

            loaded = false;
            Debug.Log("Appodeal: rewarded video shown");
            // Every shown video counts as watched to the end and a new one is ready at once, so
            // each show gives a reward; a real video can be closed early.
            NativeBridge.Post(() =>
            {
                listener?.onRewardedVideoClosed(true);
                loaded = true;
                listener?.onRewardedVideoLoaded();
            });
            return true;
        }
    }
}
