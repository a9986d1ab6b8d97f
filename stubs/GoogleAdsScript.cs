// Stand-in for the ad script (ad networks are not rebuilt): it shows no ad and prints what was asked;
// an AppLovin interstitial never opens, so its wait callback is called.
using System;
using UnityEngine;

public class GoogleAdsScript : SingletonMonoBehaviour<GoogleAdsScript>
{
    public enum eAdivewStatus { Idle, ready, disable }

    public bool Adview;
    public eAdivewStatus AdviewInterState;
    public eAdivewStatus AdviewRewardState;

    public void ShowAdviewInter() { Host.Out.WriteLine("ad: ShowAdviewInter"); }

    public void RequestAdviewInter() { Host.Out.WriteLine("ad: RequestAdviewInter"); }

    public void ShowAdviewReward() { Host.Out.WriteLine("ad: ShowAdviewReward"); }

    public void RequestAdviewReward() { Host.Out.WriteLine("ad: RequestAdviewReward"); }

    public void ShowAppLovinInterstitial(Action onClosed, Action onWait)
    {
        Host.Out.WriteLine("ad: ShowAppLovinInterstitial");
        onWait();
    }
}
