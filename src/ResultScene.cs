/*
 * Fills a ResultModel from the incoming StageParam, and reactive bindings made in BeforeInitialize
 * turn each model change into labels, star layout and header text. The top button returns to
 * TopScene and the next button opens GameScene with param.Next(), each after a fade and an
 * interstitial, with saved data applied first. When the star animation ends, at most one additive
 * overlay is loaded: next mode, review, or notification.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UnityEngine.SceneManagement;

/// <summary>
/// Result screen shown after a stage is cleared. Fills the model from the incoming StageParam,
/// shows stars, move and best counts, then may open the next-mode or review overlay once the
/// animation ends, or else the notification dialog.
/// </summary>
public class ResultScene : SceneBase {
    /// <summary>
    /// Plays the star animation; its completion callback runs the overlay logic at the end of
    /// Initialize.
    /// </summary>
    [SerializeField]
    private ResultAnimation resultAnimation;
    [SerializeField]
    private RectTransform panelRT;
    /// <summary>
    /// Activated in the animation callback, so taps take effect only after the stars have played.
    /// </summary>
    [SerializeField]
    private EventSystem eventSystem;

    #region ボタン
    [SerializeField]
    private Button topButton;
    [SerializeField]
    private Button nextButton;
    [SerializeField]
    private Button shareButton;
    #endregion

    #region テキスト
    [SerializeField]
    private Text modeText;
    [SerializeField]
    private Text stageText;
    [SerializeField]
    private Text moveCountText;
    [SerializeField]
    private Text bestCountText;
    #endregion

    #region 画像
    [SerializeField]
    private Image[] starImages;
    #endregion

    #region ヘッダーの色変更
    [SerializeField]
    private Image headerBGImage;
    [SerializeField]
    private Text resultText;
    #endregion

    // モデル
    public ResultModel Model;

    // 子プレゼンター
    protected override IPresenter[] Children {
        get { return EmptyChildren; }
    }

    // 初期化メソッド
    protected override void BeforeInitialize() {
        // トップボタンを押した時
        topButton.OnClickAsObservable().Subscribe(_ => {
            // The rectangle ad is hidden and a fresh one loaded before fading, as the next button
            // also does.
            AdManager.RectangleAd.Hide();
            AdManager.RectangleAd.Load(false);
            Fade.Out().AddOnFadeOutComplete(fade => {
                // Pending DataSerializer changes are applied once the screen is dark, before the
                // interstitial and the scene change.
                DataSerializer.Apply();
                AdManager.ShowTopInterstitial(delegate {
                    var param = new StageParam {
                        Mode = Model.Mode.Value,
                        Level = Model.Level.Value
                    };

                    NavigationService.NavigateAsync("TopScene", param).Subscribe(__ => {
                        // 暗転から明転する
                        fade.In();
                    });
                });
            });
        });

        // ネクストボタンを押した時
        nextButton.OnClickAsObservable()
            .Where(_ => Model.Mode.Value < StageParam.ModeValue.Master || Model.Level.Value < StageParam.LevelValue.Level_5 || Model.Stage.Value < 100)
            .Subscribe(_ => {
                // The filter above blocks the tap only at the last stage of all, Master Level_5
                // stage 100; any earlier mode, level or stage passes.
                AdManager.RectangleAd.Hide();
                AdManager.RectangleAd.Load(false);
                Fade.Out().AddOnFadeOutComplete(fade => {
                    DataSerializer.Apply();
                    AdManager.ShowInterstitial(delegate {
                        var param = new StageParam {
                            Mode = Model.Mode.Value,
                            Level = Model.Level.Value,
                            Stage = Model.Stage.Value
                        };

                        // The current mode, level and stage go through param.Next() before
                        // GameScene is opened.
                        NavigationService.NavigateAsync("GameScene", param.Next()).Subscribe(__ => {
                            // 暗転から明転する
                            fade.In();
                        });
                    });

                    // Called in the fade callback right after the interstitial is requested, not
                    // inside the interstitial's own callback.
                    AdManager.BannerAd.SwitchAd();
                });
            });

        // 結果をシェアする
        shareButton.OnClickAsObservable().Subscribe(_ => {
            // The format receives the mode name, the level's integer value and the stage number,
            // in that order.
            var message = string.Format(Properties.GetData<string>("share_message_result"), Model.Mode.Value.ToString(), ((int)Model.Level.Value).ToString(), Model.Stage.Value.ToString());
            var url = Properties.GetData<string>("share_url");
            SocialConnector.Share(message, url, Properties.ScreenShotImageFilePath);
        });

        // モードを更新する
        Model.Mode.Where(mode => StageParam.ModeValue.Beginner <= mode && mode <= StageParam.ModeValue.Master)
                  .Select(mode => StageParam.ModeNames[mode])
                  .SubscribeToText(modeText);

        // レベルを更新する
        Model.Level.Where(lv => StageParam.LevelValue.Level_1 <= lv && lv <= StageParam.LevelValue.Level_5)
                   .Where(_ => 0 <= Model.Stage.Value && Model.Stage.Value <= 100)
                   .Select(level => "Level " + (int)level + " - Stage " + Model.Stage.Value)
                   .SubscribeToText(stageText);

        // ステージを更新する
        Model.Stage.Where(stage => 0 <= stage && stage <= 100) 
                   .Where(_ => StageParam.LevelValue.Level_1 <= Model.Level.Value && Model.Level.Value <= StageParam.LevelValue.Level_5)
                   .Select(stage => "Level " + (int)Model.Level.Value + " - Stage " + stage)
                   .SubscribeToText(stageText);

        // 手数
        Model.MyBestCount.Select(score => "BEST " + score + "/" + Model.StageBestCount.Value).SubscribeToText(bestCountText);
        // Both best streams write the same label, so a change to either shows the current pair;
        // e.g. own best 12 and stage best 10 give "BEST 12/10".
        Model.StageBestCount.Select(score => "BEST " + Model.MyBestCount.Value + "/" + score).SubscribeToText(bestCountText);

        // 星の数を更新する
        Model.StarCount.Subscribe(count => {
            // Visible stars are centred: one uses the middle image at x 0, two use images at -50
            // and 50, three sit at -90, 0 and 90; any other count hides them all and leaves
            // resultText unchanged.
            switch (count) {
                case 1:
                    starImages[0].gameObject.SetActive(false);
                    starImages[1].gameObject.SetActive(true);
                    starImages[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
                    starImages[2].gameObject.SetActive(false);
                    resultText.text = "CLEAR";
                    break;
                case 2:
                    starImages[0].gameObject.SetActive(true);
                    starImages[0].GetComponent<RectTransform>().anchoredPosition = new Vector2(-50.0f, 0.0f);
                    starImages[1].gameObject.SetActive(true);
                    starImages[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(50.0f, 0.0f);
                    starImages[2].gameObject.SetActive(false);
                    resultText.text = "GREAT";
                    break;
                case 3:
                    starImages[0].gameObject.SetActive(true);
                    starImages[0].GetComponent<RectTransform>().anchoredPosition = new Vector2(-90.0f, 0.0f);
                    starImages[1].gameObject.SetActive(true);
                    starImages[1].GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
                    starImages[2].gameObject.SetActive(true);
                    starImages[2].GetComponent<RectTransform>().anchoredPosition = new Vector2(90.0f, 0.0f);
                    resultText.text = "PERFECT";
                    break;
                default:
                    starImages.ToList().ForEach(img => img.gameObject.SetActive(false));
                    break;
            }
        });

        Model.MoveCount.SubscribeToText(moveCountText);
    }

    // 初期化する
    protected override void Initialize() {
        // Logged before any model value is set.
        AnalyticsManager.ViewScreen("Result");

        // 遷移パラメーターを作る
        var param = new StageParam {
            Mode = StageParam.ModeValue.Beginner,
            Level = StageParam.LevelValue.Level_1,
            Stage = 1,
            MoveCount = 1,
            MyBestCount = 1,
            StageBestCount = 1,
            StarCount = 1
        };

        // With no argument the defaults describe Beginner Level_1 stage 1 with one move and one
        // star.
        if (Argument != null) {
            param = Argument as StageParam;
        }

        // モデルの値を更新する
        Model.Mode.Value = param.Mode;
        Model.Level.Value = param.Level;
        // Level is set before Stage, so the stage label first renders with the earlier stage value
        // and is rewritten once Stage arrives.
        Model.Stage.Value = param.Stage;
        Model.MoveCount.Value = param.MoveCount;
        Model.MyBestCount.Value = param.MyBestCount;
        Model.StageBestCount.Value = param.StageBestCount;
        Model.StarCount.Value = param.StarCount;
        // A plain field, not reactive; only the animation callback below reads it.
        Model.BeforeStatus = param.BeforeStatus;

        // Header and result text share the colour for this mode and level.
        headerBGImage.color = ColorCode.GetColor(param.Mode, param.Level);
        resultText.color = ColorCode.GetColor(param.Mode, param.Level);

        // Next is hidden when the saved data is missing, lacks the mode or level key, or the stage
        // number is not below that level's list count; e.g. with 100 entries stage 100 hides it
        // while stage 99 keeps it.
        var stageDataDict = DataSerializer.GetData<Dictionary<int, Dictionary<int, List<StageData>>>>(DataKeys.StageDataDict.ToString());
        if (stageDataDict == null || !stageDataDict.ContainsKey((int)Model.Mode.Value)
            || !stageDataDict[(int)Model.Mode.Value].ContainsKey((int)Model.Level.Value)
            || Model.Stage.Value >= stageDataDict[(int)Model.Mode.Value][(int)Model.Level.Value].Count) {
            nextButton.gameObject.SetActive(false);
        }

        // アニメーションを開始する
        resultAnimation.StartAnimation(Model.StarCount.Value, () => {
            eventSystem.gameObject.SetActive(true);

            // True only when the stage's status before this play was OPEN.
            var openFlag = Model.BeforeStatus == StageParam.StageStatus.OPEN;
            // Counts cleared stages across the whole mode, not just this level.
            var modeClearCount = StageParam.GetClearedCount(Model.Mode.Value);
            var opened = false;
            // A first clear that brings the mode's cleared count to exactly 5 opens the next-mode
            // overlay, but only for modes up to Professional. The review prompt is then skipped on this
            // clear.
            if (openFlag && Model.Mode.Value <= StageParam.ModeValue.Professional && modeClearCount == 5) {
                var nextModeParam = new StageParam {
                    Mode = Model.Mode.Value,
                };

                // Only the mode is passed to the next-mode overlay.
                NavigationService.NavigateAsync("ResultNextModeScene", nextModeParam, LoadSceneMode.Additive).Subscribe();
                opened = true;
            }
            else if (openFlag) {
                // レビューを促す
                if (DataSerializer.GetData<string>(DataKeys.ReviewVersion.ToString(), string.Empty) != NativeUtilsPlugin.GetVersionName() && new int[] { 7, 20, 50, 100 }.Contains(modeClearCount)) {
                    // Reached when the saved review version differs from the running version name
                    // and the mode's cleared count is exactly 7, 20, 50 or 100.
                    var reviewParam = new StageParam {
                        Mode = Model.Mode.Value,
                        Level = Model.Level.Value
                    };

                    NavigationService.NavigateAsync("ResultReviewScene", reviewParam, LoadSceneMode.Additive).Subscribe();
                    opened = true;
                }
            }
            // The notification overlay opens only when neither overlay above opened, the
            // NotificationSet flag is false and the launch count is at least 3.
            if (!opened && !DataSerializer.GetData<bool>(DataKeys.NotificationSet.ToString()) && DataSerializer.GetData<int>(DataKeys.NotificationLaunchCount.ToString()) >= 3) {
                NavigationService.NavigateAsync("ResultNotificationScene", new StageParam(), LoadSceneMode.Additive).Subscribe();
            }
        });
    }
}
