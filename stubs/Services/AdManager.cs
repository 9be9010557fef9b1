/*
 * Stand-in for the ad service (AdManager): no ad is shown; each call is logged, and a closed ad's
 * callback runs at once. The rewarded video's outcome comes from the AD_VIDEO_RESULT setting.
 */
using System;
using UnityEngine;

public static class AdManager {

	public static void Initialize() {
		Debug.Log("AdManager: Initialize");
	}

	public static class BannerAd {
		// The banner's size in pixels, 1080 wide.
		public static Vector2 GetSize() {
			return new Vector2(1080, 168);
		}

		public static void SwitchAd() {
			Debug.Log("AdManager: BannerAd.SwitchAd");
		}
	}

	public static class RectangleAd {
		public static void Show() {
			Debug.Log("AdManager: RectangleAd.Show");
		}

		public static void Hide() {
			Debug.Log("AdManager: RectangleAd.Hide");
		}

		public static void Load(bool show) {
			Debug.Log("AdManager: RectangleAd.Load(" + show + ")");
		}
	}

	public static void ShowInterstitial(Action onClose) {
		Debug.Log("AdManager: ShowInterstitial");
		onClose();
	}

	public static void ShowTopInterstitial(Action onClose) {
		Debug.Log("AdManager: ShowTopInterstitial");
		onClose();
	}

	public static void ShowLaunchInterstitial() {
		Debug.Log("AdManager: ShowLaunchInterstitial");
	}

	// AD_VIDEO_RESULT: completed (default) gives (true, false), skipped (false, true), failed (false, false).
	public static void ShowVideo(Action<bool, bool> onResult) {
		var outcome = Environment.GetEnvironmentVariable("AD_VIDEO_RESULT") ?? "completed";
		Debug.Log("AdManager: ShowVideo -> " + outcome);
		onResult(outcome == "completed", outcome == "skipped");
	}
}
