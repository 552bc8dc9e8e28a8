// Stand-in for the Google Mobile Ads plugin: ads that print what they do.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        public BannerView(string adUnitId)
        {
        }

        public void Show()
        {
            Engine.log("ad: banner shown");
        }

        public void Hide()
        {
            Engine.log("ad: banner hidden");
        }
    }

    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId)
        {
        }

        public void Show()
        {
            Engine.log("ad: interstitial shown");
        }
    }
}
