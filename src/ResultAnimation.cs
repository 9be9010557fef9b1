/*
 * Plays the result screen's entrance. initComponents first puts every element at its start pose,
 * off the left edge or fully transparent. StartAnimation then chains steps through a
 * SequenceAction, and each step calls Next only from the previous tween's completion callback. The
 * steps run in this order: panel slide, clear sound plus rectangle ad, one star per pass, result
 * text slide, buttons fading and sliding in together, then the caller's onComplete.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

public class ResultAnimation : MonoBehaviour {
  [SerializeField]
	private RectTransform canvasRT;

  [SerializeField]
	private CanvasScaler canvasScaler;

  [SerializeField]
	private RectTransform panelRT;

  [SerializeField]
	private RectTransform[] starImageRTs;

  [SerializeField]
	private RectTransform resultTextRT;

  [SerializeField]
	private RectTransform[] slideButtonRTs;

  [SerializeField]
	private Image[] fadeButtonImages;

  // サウンド用辞書
  private static readonly Dictionary<int, AudioManager.SE> seDict = new Dictionary<int, AudioManager.SE> {
    { 1, AudioManager.SE.GameClear1 },
    { 2, AudioManager.SE.GameClear2 },
    { 3, AudioManager.SE.GameClear3 }
  };

  // アニメーション開始
  public void StartAnimation(int starCount, Action onComplete) {
    // Runs before the sequence so the first tween starts from the reset poses; calling
    // StartAnimation again rewinds everything the same way.
    initComponents();
    // アニメーション開始
    new SequenceAction().
      AddAction(seq => {
        movePanel(() => {
          seq.Next();
        });
      }).
      AddAction(seq => {
        // starCount indexes seDict, whose only keys are 1, 2 and 3; any other value throws
        // KeyNotFoundException here and the chain stops before the stars.
        AudioManager.PlaySE(seDict[starCount]);
        AdManager.RectangleAd.Show();
        seq.Next();
      }).
      AddAction(seq => {
        // GetParam supplies this pass's star index, and Repeat receives idx + 1 while stars
        // remain; with starCount 3 the step handles 0, 1 and 2 before Next.
        var idx = seq.GetParam<int>();
        starAnimation(idx, starCount, (repeat) => {
          if (repeat) seq.Repeat(idx + 1);
          else seq.Next();
        });
      }).
      AddAction(seq => {
        moveText(() => {
          seq.Next();
        });
      }).
      AddAction(seq => {
        showButtons(() => {
          seq.Next();
        });
      }).
      AddAction(seq => {
        onComplete();
        seq.Next();
      }).
    Next();
  }

  // 初期化
  private void initComponents() {
    Vector2 canvasSize = canvasRT.sizeDelta;

    // ターゲットポジションにセット
    panelRT.anchoredPosition = new Vector2(-canvasSize.x, 0.0f);

    // テキストの位置調整
    // The text is placed just off the left edge, half the canvas plus half its own width from
    // center, then slides to x 0.
    resultTextRT.anchoredPosition = new Vector2(-(canvasSize.x / 2.0f)-(resultTextRT.sizeDelta.x / 2.0f), resultTextRT.anchoredPosition.y);

    // 星画像を非表示に設定、星の大きさを初期化
    starImageRTs.ToList().ForEach(starImageRT => {
      // Stars start at ten times their size, and starAnimation shrinks them back to 1.
      starImageRT.localScale = new Vector2(10f, 10f);
      setAlphaColor(starImageRT.GetComponent<Image>(), 0f);
    });

    // スライドボタンの位置調整
    slideButtonRTs.ToList().ForEach(slideButtonRT => {
      slideButtonRT.anchoredPosition = new Vector2(-(canvasSize.x / 2.0f)-(slideButtonRT.sizeDelta.x / 2.0f), slideButtonRT.anchoredPosition.y);
    });

    // フェードボタン初期化
    fadeButtonImages.ToList().ForEach(fadeButtonImage => {
      setAlphaColor(fadeButtonImage, 0.0f);
      setAlphaColor(fadeButtonImage.GetComponentsInChildren<Image>(), 0.0f);
    });
  }

  // パネルを移動
  private void movePanel(Action onComplete) {
    LeanTween.moveX(panelRT, 0f, 0.3f).setEase(LeanTweenType.easeOutCubic).
      setOnComplete(onComplete);
  }

  // 星を動かす
  private void starAnimation(int idx, int starCount, Action<bool> onComplete) {
    // Chooses the stars to animate: the first starCount images, except that a single star uses the
    // third image (index 2); starCount 2 uses images 0 and 1.
    var targetStarRTs = new RectTransform[starCount];
    Array.Copy(starImageRTs, targetStarRTs, starCount);
    if (starCount == 1) targetStarRTs[0] = starImageRTs[2];

    var starRT = targetStarRTs[idx];
    starRT.gameObject.SetActive(true);

    LeanTween.value(starRT.gameObject, (float value) => {
      starRT.localScale = new Vector3(value, value, value);
      var image = starRT.GetComponent<Image>();
      // Alpha follows the scale: value 10 gives 0, value 5 gives 0.5, and the final value 1 gives
      // 0.9.
      setAlphaColor(image, 1.0f - (value / 10f));
    }, 10f, 1f, 0.25f).setOnComplete(() => {
      // idx 1 of 3 reports true and another star follows; idx 2 of 3 reports false and the
      // sequence moves on.
      var hasNext = (idx + 1) < starCount;
      onComplete(hasNext);
    });
  }

  // テキストをスライドして登場
  private void moveText(Action onComplete) {
    LeanTween.moveX(resultTextRT, 0f, 0.25f).
      setOnComplete(onComplete);
  }

  // 各ボタンを登場させる
  private void showButtons(Action onComplete) {
    LeanTween.value(gameObject, value => {
      // フェードボタンのアルファを調整
      fadeButtonImages.ToList().ForEach(fadeButtonImage => {
        setAlphaColor(fadeButtonImage, value);
        setAlphaColor(fadeButtonImage.GetComponentsInChildren<Image>(), value);
      });
      // スライドボタンの位置調整
      slideButtonRTs.ToList().ForEach(slideButtonRT => {
        // Interpolates each button from its off-left start to x 0 as value goes from 0 to 1. With
        // a 1080-wide canvas and a 400-wide button, x is -740 at 0, -370 at 0.5 and 0 at the end.
        var posX = ((-canvasRT.sizeDelta.x / 2.0f)-(slideButtonRT.sizeDelta.x / 2.0f)) * (1.0f - value);
        slideButtonRT.anchoredPosition = new Vector2(posX, slideButtonRT.anchoredPosition.y);
      });
    }, 0f, 1f, 0.3f).
    setOnComplete(onComplete);
  }

  // 配列内画像のアルファ値を調整
  private void setAlphaColor(Image[] images, float alpha) {
    images.ToList().ForEach(image => setAlphaColor(image, alpha));
  }

  // イメージのアルファ値を調整
  private void setAlphaColor(Image image, float alpha) {
    // Color is a struct, so the copy is edited and assigned back; changing the copy alone would
    // leave the image unchanged.
    var color = image.color;
    color.a = alpha;
    image.color = color;
  }
}
