/*
 * Wraps the Appodeal SDK in a scene singleton that shows interstitial, non-skippable and rewarded
 * video ads and grants coins through GlobalCtrl. Callers start a show with ShowAd or
 * ShowRewardedAd, which clear showEnded, and then poll IsShowEnded and IsRewarded while the SDK
 * callbacks below set those flags. The rewarded-video cooldown is held in lastDate, which is
 * loaded from PlayerPrefs at startup and written back whenever a rewarded video closes or
 * finishes.
 */
using UnityEngine;
using AppodealAds.Unity.Api;

public class Advertising : MonoBehaviour, AppodealAds.Unity.Common.IInterstitialAdListener,
                                          AppodealAds.Unity.Common.INonSkippableVideoAdListener,
                                          AppodealAds.Unity.Common.IRewardedVideoAdListener
{
	public static Advertising instance = null;

	/// <summary>
	/// showEnded becomes true whenever an ad flow ends, including failed loads and the paths that
	/// show nothing.
	/// </summary>
	private bool showEnded = false, rewarded = false;
	private System.DateTime lastDate;
	
	void Awake ()
	{
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
	}
	
	void Start ()
	{
		Invoke("DelayedStart",0.7f);
	}
	
	void DelayedStart()
	{
		// Two networks and the location permission check are disabled before initialize, and then
		// this object is registered for the callbacks of all three ad types.
		Appodeal.disableNetwork("inmobi");
        Appodeal.disableNetwork("facebook");
        Appodeal.disableLocationPermissionCheck();
        Appodeal.initialize("YOUR_APPODEAL_APP_KEY", Appodeal.INTERSTITIAL | Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.REWARDED_VIDEO);
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.setNonSkippableVideoCallbacks(this);
        Appodeal.setRewardedVideoCallbacks(this);
		try
		{
			lastDate = System.DateTime.Parse(PlayerPrefs.GetString("LastDate", string.Empty));
		}
		catch (System.Exception)
		{
			// If no readable date is stored, one day ago is used, which already clears the
			// cooldown in CheckRewardedAd.
			lastDate = System.DateTime.Now.AddDays(-1);
		}
	}

	#region Interstitial callback handlers

	public void onInterstitialLoaded(bool isPrecache)
	{
		print("Interstitial loaded");
	}

	public void onInterstitialFailedToLoad()
	{
		print("Interstitial failed");
		showEnded = true;
	}

	public void onInterstitialShown()
	{
		print("Interstitial opened");
	}

	public void onInterstitialClosed()
	{
		print("Interstitial closed");
		showEnded = true;
	}

	public void onInterstitialClicked()
	{
		print("Interstitial clicked");
		showEnded = true;
	}

	#endregion

	#region NonSkippableVideo callback handlers

	public void onNonSkippableVideoLoaded()
	{
		print("Video loaded");
	}

	public void onNonSkippableVideoFailedToLoad()
	{
		print("Video failed");
		showEnded = true;
	}

	public void onNonSkippableVideoShown()
	{
		print("Video shown");
	}

	public void onNonSkippableVideoFinished()
	{
		print("Video finished");
		showEnded = true;
	}

	public void onNonSkippableVideoClosed(bool finished)
	{
		// The integer Random.Range excludes its upper bound, so a fully watched video gives 5 to 9
		// coins.
		if (finished)
			GlobalCtrl.instance.AddCoins(Random.Range(5, 10));
		print("Video closed");
		showEnded = true;
	}

	#endregion

	#region RewardedVideo callback handlers

	public void onRewardedVideoLoaded()
	{
		print("Video loaded");
	}

	public void onRewardedVideoFailedToLoad()
	{
		print("Video failed");
		showEnded = true;
	}

	public void onRewardedVideoShown()
	{
		print("Video shown");
	}
	
	public void onRewardedVideoClosed(bool finished)
	{
		print("Video closed");
		rewarded = finished;
		showEnded = true;
		// Sets lastDate 0.05 days ahead, so CheckRewardedAd next passes after about 0.08 days,
		// roughly 115 minutes.
		lastDate = System.DateTime.Now.AddDays(0.05);
		PlayerPrefs.SetString("LastDate", lastDate.ToString());
	}

	public void onRewardedVideoFinished(int amount, string name)
	{
		print("Reward: " + amount + " " + name);
		rewarded = true;
		showEnded = true;
		// Grants 7 to 12 coins. A lastDate 0.02 days back leaves 0.01 days (about 14 minutes) of
		// cooldown, unless a later onRewardedVideoClosed replaces it.
		GlobalCtrl.instance.AddCoins(Random.Range(7, 13));
		lastDate = System.DateTime.Now.AddDays(-0.02);
		PlayerPrefs.SetString("LastDate", lastDate.ToString());
	}

	#endregion
	
	public void ShowAd ()
	{
		showEnded = false;
		// An ads value of 1 skips ads. Otherwise an interstitial is preferred and a non-skippable
		// video is the fallback, and if neither is loaded the show ends at once so pollers don't
		// wait.
		if (GlobalCtrl.instance.saveData.ads != 1)
		{
			if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
			{
				Appodeal.show(Appodeal.INTERSTITIAL);
			}
			else if (Appodeal.isLoaded(Appodeal.NON_SKIPPABLE_VIDEO))
			{
				Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
			}
			else
			{
				showEnded = true;
			}
		}
		else
		{
			showEnded = true;
		}
	}

	public void ShowRewardedAd ()
	{
		rewarded = false;
		showEnded = false;
		if (CheckRewardedAd())
		{
			Appodeal.show(Appodeal.REWARDED_VIDEO);
		}
		else
		{
			showEnded = true;
		}
	}
	
	public bool CheckRewardedAd ()
	{
		// Requires a loaded video and a lastDate more than 0.03 days (43.2 minutes) in the past.
		return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && (lastDate < System.DateTime.Now.AddDays(-0.03));
	}
	
	public bool IsShowEnded ()
	{
		return showEnded;
	}

	public bool IsRewarded ()
	{
		return rewarded;
	}
}
