/*
 * Builds the stage select screen for one mode and level. BeforeInitialize lifts the scroll view's
 * bottom edge above the banner ad and binds the level and mode labels; Initialize takes mode and
 * level from the argument, colours the header and lays out 100 StageButton instances in a
 * five-column grid. The close button fades out and back in while returning to TopScene with the
 * same mode and level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.SceneManagement;

[System.Serializable]
public class StageSelectModel {
    public ReactiveProperty<StageParam.ModeValue> Mode = new ReactiveProperty<StageParam.ModeValue>();
    public ReactiveProperty<StageParam.LevelValue> Level = new ReactiveProperty<StageParam.LevelValue>();
}

public class StageSelectScene : SceneBase {
    #region RectTransform
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private CanvasScaler canvasScaler;
    #endregion

    #region Image
    [SerializeField]
    private Image headerBGImage;
    #endregion

    #region Text
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text modeText;
    #endregion

    #region UI
    [SerializeField]
    private RectTransform scrollViewRT;
    [SerializeField]
    private GameObject scrollViewContentGO;
    [SerializeField]
    private GameObject scrollBarVerticalGO;

    // プレハブ
    [SerializeField]
    private GameObject stageButtonPrefab;
    #endregion

    #region Button
    [SerializeField]
    private Button closeButton;
    #endregion
     
    #region Debug用
    [SerializeField]
    private Button debugOpen1Button;
    [SerializeField]
    private Button debugOpen10Button;
    [SerializeField]
    private Button debugClear1Button;
    [SerializeField]
    private Button debugClear10Button;
    #endregion

    public StageSelectModel Model = new StageSelectModel();

    // 子プレゼンタ―
    protected override IPresenter[] Children {
        get { return EmptyChildren; }
    }

    // 初期化メソッド
    protected override void BeforeInitialize() {
        var bannerSize = AdManager.BannerAd.GetSize();
        // Converts the banner height to reference units by its share of the screen height; e.g.
        // banner 100 on a screen 2000 tall with reference height 1280 gives 64.
        var addMinY = bannerSize.y / NativeUtilsPlugin.GetHeight() * canvasScaler.referenceResolution.y;
        // Only the bottom offset changes, so the list ends above the banner.
        scrollViewRT.offsetMin = new Vector2(scrollViewRT.offsetMin.x, addMinY);

        // 終了ボタンを押した時
        closeButton.OnClickAsObservable().Subscribe(_ => {
            // 暗転と明転をする
            Fade.OutIn().AddOnFadeOutComplete(fade => {
                var param = new StageParam {
                    Mode = Model.Mode.Value,
                    Level = Model.Level.Value
                };

                // Fade.OutIn handles the return to light itself, so no fade.In is needed here.
                NavigationService.NavigateAsync("TopScene", param).Subscribe();
            });
        });

        // レベルを更新する
        Model.Level.Where(lv => StageParam.LevelValue.Level_1 <= lv && lv <= StageParam.LevelValue.Level_5)
                   .Select(level => { return "Level " + (int)level; }).SubscribeToText(levelText);

        // モードを更新する
        Model.Mode.Where(mode => StageParam.ModeValue.Beginner <= mode && mode <= StageParam.ModeValue.Master)
                  .Select(mode => { return StageParam.ModeNames[mode]; }).SubscribeToText(modeText);

    }

    // 初期化する
    protected override void Initialize() {
        AnalyticsManager.ViewScreen("StageSelect");

        AudioManager.PlayBGM(AudioManager.BGM.Menu);

        var param = new StageParam {
            Mode = StageParam.ModeValue.Beginner,
            Level = StageParam.LevelValue.Level_1,
            Stage = 1
        };

        if (Argument != null) {
            // An argument replaces the Beginner, Level_1 defaults entirely.
            param = Argument as StageParam;
        }

        // ステージセレクトシーンモデルを更新する
        Model.Mode.Value = param.Mode;
        Model.Level.Value = param.Level;

        headerBGImage.color = ColorCode.GetColor(param.Mode, param.Level);
        createStageButtons(param.Mode, param.Level);
    }

    // ステージボタンを作る
    private void createStageButtons(StageParam.ModeValue mode, StageParam.LevelValue level) {
        // When the canvas is wider than the reference width minus the scrollbar, addX centres the
        // grid; e.g. canvas 800, reference 720 and scrollbar 20 give a scroll width of 700 and
        // addX 50.
        var canvasWidth = canvas.GetComponent<RectTransform>().sizeDelta.x;
        var scrollBarVerticalWidth = scrollBarVerticalGO.GetComponent<RectTransform>().sizeDelta.x;
        var scrollViewWidth = canvasScaler.referenceResolution.x - scrollBarVerticalWidth;
        float addX = 0;
        if (canvasWidth > scrollViewWidth) {
            addX = (canvasWidth - scrollViewWidth) * 0.5f;
        }

        // 1ボタンのサイズ
        var stageButtonSize = stageButtonPrefab.GetComponent<RectTransform>().sizeDelta;
        // マージン
        var margin = (scrollViewWidth - stageButtonSize.x * 5) / 6;

        // ContentのRectTransform
        var contentRT = scrollViewContentGO.GetComponent<RectTransform>();
        // Five buttons per row leave six equal gaps, so margin = (width - 5 * button width) / 6,
        // e.g. 700 and 110 give 25; twenty rows hold the 100 stages, and the height adds rowNumber
        // + 2 margins, one more than the 21 gaps above, between and below the rows.
        var rowNumber = 20;
        contentRT.sizeDelta = new Vector2(contentRT.sizeDelta.x, stageButtonSize.y * rowNumber + margin * (rowNumber + 2));

        // 全100ステージ
        for (var i = 0; i < 100; i++) {
            var row = i / 5;
            var column = i % 5;

            var obj = Instantiate(stageButtonPrefab);
            var stageButton = obj.GetComponent<StageButton>();
            obj.transform.SetParent(scrollViewContentGO.transform);
            // Scale is reset after parenting, since SetParent keeps the world transform and can
            // rescale the button under the canvas.
            obj.transform.localScale = Vector2.one;

            // 値を更新する
            stageButton.Mode = mode;
            stageButton.Level = level;
            // Stage numbers start at 1 while the loop index starts at 0.
            stageButton.Stage.Value = i + 1;

            // Positions run right and downward from the content anchor, hence the negative y; e.g.
            // index 6 is row 1, column 1, so with margin 25 and 110 square buttons it sits at x
            // 160 + addX, y -160.
            float offsetY = margin * (row + 1) + stageButtonSize.y * row;
            float offsetX = margin * (column + 1) + stageButtonSize.x * column + addX;
            obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(offsetX, -offsetY);
        }
    }
}
