/*
 * Fades the whole screen to black and back with one Image on a top-sorted Canvas, created on first
 * use and kept across scenes. Out and OutIn tween the alpha to 1 and then run the callbacks queued
 * with AddOnFadeOutComplete; OutIn also starts In first. In tweens the alpha back to 0. The
 * fadingOut and fadingIn flags back IsFading, and each callback is dropped once it has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 画面全体の暗転と明転。シーンをまたいで残る黒いImageのアルファをLeanTweenで動かす
/// </summary>
public class Fade : MonoBehaviour {

	private const float FADE_TIME = 0.3f;

	private static Fade instance;

	private Image image;

	private bool fadingOut;
	private bool fadingIn;

	// 暗転完了時のコールバック。一度だけ呼ぶ
	private List<Action<Fade>> onFadeOutComplete = new List<Action<Fade>>();

	// 暗転する
	public static Fade Out() {
		return getInstance().fadeOut(false);
	}

	// 暗転してコールバックを呼び、そのまま明転する
	public static Fade OutIn() {
		return getInstance().fadeOut(true);
	}

	public static bool IsFading() {
		return instance != null && (instance.fadingOut || instance.fadingIn);
	}

	public Fade AddOnFadeOutComplete(Action<Fade> callback) {
		onFadeOutComplete.Add(callback);
		// すでに暗転済みならすぐ呼ぶ
		if (!fadingOut && image.color.a >= 1f) {
			invokeOnFadeOutComplete();
		}
		return this;
	}

	// 明転する
	public void In() {
		fadingIn = true;
		tween(0f, () => fadingIn = false);
	}

	private static Fade getInstance() {
		if (instance == null) {
			var go = new GameObject("~Fade");
			DontDestroyOnLoad(go);
			go.AddComponent<Canvas>().sortingOrder = short.MaxValue;
			instance = go.AddComponent<Fade>();
			instance.image = go.AddComponent<Image>();
			instance.image.color = Color.clear;
		}
		return instance;
	}

	private Fade fadeOut(bool autoIn) {
		fadingOut = true;
		tween(1f, () => {
			fadingOut = false;
			if (autoIn) {
				// In starts before the callbacks run, so every callback already sees fadingIn set.
				In();
			}
			invokeOnFadeOutComplete();
		});
		return this;
	}

	private void tween(float to, Action onComplete) {
		// Starts from the current alpha, so each fade takes FADE_TIME however far it has to go.
		LeanTween.value(gameObject, alpha => {
			image.color = new Color(0f, 0f, 0f, alpha);
		}, image.color.a, to, FADE_TIME).setOnComplete(onComplete);
	}

	private void invokeOnFadeOutComplete() {
		// Copying and then clearing the list runs each queued callback once, even if a callback
		// adds to the list.
		var callbacks = new List<Action<Fade>>(onFadeOutComplete);
		onFadeOutComplete.Clear();
		callbacks.ForEach(callback => callback(this));
	}
}
