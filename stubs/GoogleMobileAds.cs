// Stand-in for the Google Mobile Ads plug-in (an ad service, not rebuilt): an interstitial loads at
// once, and Show() sends the app away and back around OnAdClosed, as a shown ad covers the app.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        private bool loaded;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request) => loaded = true;

        public bool IsLoaded() => loaded;

        public void Show()
        {
            Console.WriteLine("ad: interstitial shown and closed");
            loaded = false;
            Engine.pause(true);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
            Engine.pause(false);
        }

        public void Destroy() => loaded = false;
    }
}
