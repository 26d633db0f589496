// Stand-in of MarcTron AdMob's rewarded video: a reward is paid only when a loaded video is shown.
using System;
using MarcTron.Plugin.CustomEventArgs;

namespace MarcTron.Plugin
{
    public interface IMTAdmob
    {
        event EventHandler<MTEventArgs> OnRewarded;

        event EventHandler OnRewardedVideoAdClosed;

        void LoadRewardedVideo(string adUnit);

        void ShowRewardedVideo();
    }

    public static class CrossMTAdmob
    {
        public static IMTAdmob Current { get; } = new MTAdmobImplementation();
    }

    /// <summary>
    /// Loading a video remembers its ad unit; showing it pays one reward for that unit and closes the video.
    /// Showing with nothing loaded does nothing.
    /// </summary>
    class MTAdmobImplementation : IMTAdmob
    {
        string _loadedAdUnit;

        public event EventHandler<MTEventArgs> OnRewarded;

        public event EventHandler OnRewardedVideoAdClosed;

        public void LoadRewardedVideo(string adUnit)
        {
            _loadedAdUnit = adUnit;
        }

        public void ShowRewardedVideo()
        {
            if (_loadedAdUnit == null)
                return;
            _loadedAdUnit = null;
            OnRewarded?.Invoke(this, new MTEventArgs { RewardType = "reward", RewardAmount = 1 });
            OnRewardedVideoAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs
    {
        public string RewardType { get; set; }

        public int RewardAmount { get; set; }
    }
}
