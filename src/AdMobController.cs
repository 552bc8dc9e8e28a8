/*
 * Keeps one instance in a static field. The first Awake stores itself, survives scene loads,
 * creates and shows a banner, and creates an interstitial. Any later copy destroys its own object.
 * ShowBanner and ShowInterstitial act on the ads of whichever instance they are called on.
 */
using UnityEngine;
using GoogleMobileAds.Api;

// The one ads object, kept across scenes: a banner and an interstitial.
public class AdMobController : MonoBehaviour
{
    public static AdMobController instansce;
    public BannerView bannerView;
    private InterstitialAd interstitial;

    void Awake()
    {
        if (instansce == null)
        {
            instansce = this;
            DontDestroyOnLoad(gameObject);
            bannerView = new BannerView("banner");
            bannerView.Show();
            interstitial = new InterstitialAd("interstitial");
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ShowBanner()
    {
        bannerView.Show();
    }

    public void ShowInterstitial()
    {
        interstitial.Show();
    }
}
