using UnityEngine;
using Xunit;

public class AdsManagerTests
{
    /// <summary>
    /// A rewarded video through Fyber, as FreeSpinFrame asks for one: precached, shown, and its
    /// finished result handed to the caller and to OnAds.
    /// </summary>
    [Fact]
    public void FyberVideoIsPrecachedShownAndFinished()
    {
        EngineLoop.Reset();
        ILogger.Instance = new UnityLogger();
        var ads = new AdsManager(ILogger.Instance);
        ads.Start();

        bool? cached = null;
        ads.PrecacheVideoAd(res => cached = res, AdsManagerType.Fyber);
        Assert.True(EngineLoop.RunUntil(() => cached != null, 1));
        Assert.True(cached);
        Assert.True(ads.IsAdAvailable(AdsManagerType.Fyber));

        AdsShowResult? shown = null;
        AdsShowResult? announced = null;
        ads.OnAds += res => announced = res;
        ads.ShowVideo(res => shown = res, AdsManagerType.Fyber);
        Assert.True(ads.IsAdsActive());
        Assert.True(EngineLoop.RunUntil(() => shown != null, 1));

        Assert.Equal(AdsShowResult.Finished, shown);
        Assert.Equal(AdsShowResult.Finished, announced);
        Assert.False(ads.IsAdsActive());
        Assert.False(ads.GetAdsManger(AdsManagerType.Appodeal).IsEnabled);
        ads.Dispose();
    }
}
