// Stand-in of the ad SDK. Banners and interstitials only record their state. The reward video is
// never ready, so every reward request takes the game's "video failed to load" path; only a test's
// own call (MakeRewardVideoReadyForTest) makes it ready, and then showing it reports it watched.
using System;
using System.Collections.Generic;

public static class AdsManager
{
    public static readonly List<string> Calls = new List<string>();
    static bool rewardVideoReady;

    public static bool IsBannerShown { get; private set; }

    public static void Videoplaque() => Calls.Add("videoplaque");
    public static void ShowBanner() { IsBannerShown = true; Calls.Add("banner show"); }
    public static void HideBanner() { IsBannerShown = false; Calls.Add("banner hide"); }
    public static void LoadInterstitial() => Calls.Add("interstitial load");
    public static void ShowInterstitial() => Calls.Add("interstitial show");
    public static void LoadRewardVideo() => Calls.Add("reward video load");
    public static bool IsRewardVideoReady() => rewardVideoReady;

    /// <summary>Shows the reward video if it is ready; onWatched runs when it has been watched.</summary>
    public static void ShowRewardVideo(Action onWatched)
    {
        Calls.Add("reward video show");
        if (!rewardVideoReady) return;
        rewardVideoReady = false;
        onWatched();
    }

    /// <summary>For tests only: the next reward video is ready.</summary>
    public static void MakeRewardVideoReadyForTest() => rewardVideoReady = true;

    public static void Reset() { Calls.Clear(); rewardVideoReady = false; IsBannerShown = false; }
}
