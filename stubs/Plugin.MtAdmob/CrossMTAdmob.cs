// Stand-in of MarcTron AdMob's rewarded video: videos load, none is shown, so no reward is paid.
using System;
using MarcTron.Plugin.CustomEventArgs;

namespace MarcTron.Plugin
{
    public interface IMTAdmob
    {
        event EventHandler<MTEventArgs> OnRewarded;

        event EventHandler OnRewardedVideoAdClosed;

        void LoadRewardedVideo(string adUnit);
    }

    public static class CrossMTAdmob
    {
        public static IMTAdmob Current { get; } = new MTAdmobImplementation();
    }

    /// <summary>
    /// No video is ever shown, so none pays a reward or closes.
    /// </summary>
    class MTAdmobImplementation : IMTAdmob
    {
        public event EventHandler<MTEventArgs> OnRewarded;

        public event EventHandler OnRewardedVideoAdClosed;

        public void LoadRewardedVideo(string adUnit)
        {
        }
    }
}

namespace MarcTron.Plugin.CustomEventArgs
{
    public class MTEventArgs : EventArgs
    {
    }
}
