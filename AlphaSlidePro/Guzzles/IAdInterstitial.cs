namespace Guzzles
{
    // A full-screen ad between games, given by the platform through DependencyService.
    public interface IAdInterstitial
    {
        void LoadAd();
        void ShowAd();
    }
}
