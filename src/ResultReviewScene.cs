/*
 * Shows an overlay that asks for a store review after a stage clear. Initialize hides and reloads
 * the rectangle ad, logs the prompt for the mode and level, colours the review button, and slides
 * the panel up from below the canvas with input off. Review opens the store URL from properties,
 * saves the running version name, unloads this additive scene and shows the ad again. Close first
 * slides the panel back down, then unloads the scene and shows the ad the same way.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class ResultReviewScene : SceneBase {
    #region RectTransform
    [SerializeField]
    private RectTransform canvasRT;

    // 内部UIのRectTransform
    [SerializeField]
    private RectTransform innerPanelRT;
    #endregion

    #region Button
    [SerializeField]
    private Button reviewButton;

    [SerializeField]
    private Button closeButton;
    #endregion

    #region Text
    [SerializeField]
    private Text contentText;
    #endregion

    // 子プレゼンター
    protected override IPresenter[] Children {
        get { return EmptyChildren; }
    }

    // 初期化メソッド
    protected override void BeforeInitialize() {
        // レビューをする
        reviewButton.OnClickAsObservable().Subscribe(_ => {
            // レビューページに移動する
            Application.OpenURL(Properties.GetData<string>("store_url"));
            // ResultScene compares this saved version name with the running one and skips the
            // prompt while they match.
            DataSerializer.SetData(DataKeys.ReviewVersion.ToString(), NativeUtilsPlugin.GetVersionName(), false);
            SceneManager.UnloadScene("ResultReviewScene");
            AdManager.RectangleAd.Show();
        });

        // 閉じる
        closeButton.OnClickAsObservable().Subscribe(_ => {
            // Input stays off for the 0.3 second slide so no further tap lands mid-animation; it
            // is turned back on in the completion callback, before the unload.
            var eventSystem = EventSystem.current;
            if (eventSystem != null) {
                eventSystem.enabled = false;
            }

            // 中央から下部へ移動する
            LeanTween.moveY(innerPanelRT, -canvasRT.sizeDelta.y, 0.3f).setOnComplete(__ => {
                if (eventSystem != null) {
                    eventSystem.enabled = true;
                }

                SceneManager.UnloadScene("ResultReviewScene");
                AdManager.RectangleAd.Show();
            });
        });
    }

    private StageParam.ModeValue mode;
    private StageParam.LevelValue level;

    // 初期化する
    protected override void Initialize() {
        AdManager.RectangleAd.Hide();
        AdManager.RectangleAd.Load(false);

        var param = new StageParam {
            Mode = StageParam.ModeValue.Beginner,
            Level = StageParam.LevelValue.Level_1
        };

        // With no argument the Beginner, Level_1 defaults are used; an argument replaces them
        // entirely.
        if (Argument != null) {
            param = Argument as StageParam;
        }

        mode = param.Mode;
        level = param.Level;
        AnalyticsManager.Review("stage_clear-" + mode + "-" + level);

        // ボタンの色を変えます
        reviewButton.image.color = ColorCode.GetColor(mode, level);

        // テキストを変える
        contentText.text = Properties.GetData<string>("review_message");

        // Starts one full canvas height below centre, off screen; e.g. a canvas 1280 tall puts the
        // panel at y -1280 before it eases to zero over 0.5 seconds.
        innerPanelRT.anchoredPosition = new Vector2(0.0f, -canvasRT.sizeDelta.y);

        // Taps are blocked until the slide-in completes.
        var eventSystem = EventSystem.current;
        if (eventSystem != null) {
            eventSystem.enabled = false;
        }

        // 下から中央へ移動する
        LeanTween.move(innerPanelRT, Vector2.zero, 0.5f).setOnComplete(_ => {
            if (eventSystem != null) {
                eventSystem.enabled = true;
            }
        }).setEase(LeanTweenType.easeOutCubic);
    }
}
