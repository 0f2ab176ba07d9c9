// Stand-in for the Appodeal ad service (AppodealAds.Unity): only the members Advertising calls.
// After initialize, isLoaded is true for the initialised ad types; show plays an ad at once as a watched
// one: it calls the listener's shown, finished and closed callbacks for that type and logs what it shows.
using UnityEngine;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface INonSkippableVideoAdListener
    {
        void onNonSkippableVideoLoaded();
        void onNonSkippableVideoFailedToLoad();
        void onNonSkippableVideoShown();
        void onNonSkippableVideoFinished();
        void onNonSkippableVideoClosed(bool finished);
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int NON_SKIPPABLE_VIDEO = 2;
        public const int REWARDED_VIDEO = 4;

        static int initialisedTypes;
        static IInterstitialAdListener interstitialListener;
        static INonSkippableVideoAdListener nonSkippableListener;
        static IRewardedVideoAdListener rewardedListener;

        public static void disableNetwork(string network)
        {
            Debug.Log("Appodeal: network " + network + " disabled");
        }

        /// <summary>
        /// Does nothing in this stub, unlike Appodeal, which turns off its location permission
        /// check.
        /// </summary>
        public static void disableLocationPermissionCheck()
        {
        }

        public static void initialize(string appKey, int adTypes)
        {
            initialisedTypes |= adTypes;
            Debug.Log("Appodeal: initialised (types " + adTypes + ")");
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            interstitialListener = listener;
        }

        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener)
        {
            nonSkippableListener = listener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedListener = listener;
        }

        public static bool isLoaded(int adType)
        {
            // Here "loaded" means only that every bit of adType was initialised, unlike Appodeal,
            // where it reports whether an ad has actually been fetched.
            return adType != 0 && (initialisedTypes & adType) == adType;
        }

        /// <summary>
        /// Nothing is shown, and the listener's callbacks run at once, before this returns; in
        /// Appodeal the ad appears on screen and its callbacks follow later.
        /// </summary>
        public static bool show(int adType)
        {
            if (!isLoaded(adType))
            {
                return false;
            }
            if ((adType & INTERSTITIAL) != 0)
            {
                Debug.Log("Appodeal: showing interstitial");
                if (interstitialListener != null)
                {
                    interstitialListener.onInterstitialShown();
                    interstitialListener.onInterstitialClosed();
                }
            }
            else if ((adType & NON_SKIPPABLE_VIDEO) != 0)
            {
                Debug.Log("Appodeal: showing non-skippable video");
                if (nonSkippableListener != null)
                {
                    nonSkippableListener.onNonSkippableVideoShown();
                    nonSkippableListener.onNonSkippableVideoFinished();
                    nonSkippableListener.onNonSkippableVideoClosed(true);
                }
            }
            else
            {
                Debug.Log("Appodeal: showing rewarded video");
                if (rewardedListener != null)
                {
                    rewardedListener.onRewardedVideoShown();
                    rewardedListener.onRewardedVideoFinished(1, "reward");
                    rewardedListener.onRewardedVideoClosed(true);
                }
            }
            return true;
        }

        // For tests: forget the initialisation and the listeners.
        public static void Reset()
        {
            initialisedTypes = 0;
            interstitialListener = null;
            nonSkippableListener = null;
            rewardedListener = null;
        }
    }
}
