// Stand-in for the ad service: nothing is loaded until RequestAllAds, and showing an ad uses it up.
// No ad is ever shown; the rewarded video ends at once.
using Game.Scripts;

public class BrivarioAds
{
    /// <summary>
    /// One for the whole run, kept across scene loads.
    /// </summary>
    public static BrivarioAds Instance = new BrivarioAds();

    private bool _interstitialLoaded, _videoLoaded;

    public void RequestAllAds()
    {
        _interstitialLoaded = true;
        _videoLoaded = true;
    }

    public bool InterstitialIsReady()
    {
        return _interstitialLoaded;
    }

    public bool VideoIsReady()
    {
        return _videoLoaded;
    }

    public void ShowInterstitial()
    {
        _interstitialLoaded = false;
    }

    /// <summary>
    /// As the real wrapper does in the editor when the video ends, resumes the game.
    /// </summary>
    public void ShowRewardBasedVideo()
    {
        if (!_videoLoaded) return;
        _videoLoaded = false;
        GameManager.Gm.EditorAfterVideo();
    }
}
