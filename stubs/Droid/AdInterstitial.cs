// Stand-in for the ad network's interstitial ad: records that an ad was loaded or shown.
using System;
using Guzzles;

namespace AlphaSlidePro.Droid
{
    public class AdInterstitial : IAdInterstitial
    {
        public int Loaded { get; private set; }
        public int Shown { get; private set; }

        public void LoadAd() => Loaded++;

        public void ShowAd()
        {
            Shown++;
            Console.WriteLine("[ad] interstitial shown");
        }
    }
}
