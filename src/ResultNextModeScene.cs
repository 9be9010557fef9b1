/*
 * Runs a pop-up offering the mode after the current one. Initialize fills the button and message
 * from the passed StageParam and slides the panel up from below. The next-mode button fades out
 * and navigates to StageSelectScene at that mode's first level. The close button slides the panel
 * back down, unloads this scene and shows the rectangle ad again. Both buttons report the player's
 * choice to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UniRx;

public class ResultNextModeScene : SceneBase {

  [SerializeField]
  private RectTransform canvasRT;
  [SerializeField]
  private RectTransform innerPanelRT;
  [SerializeField]
  private Button nextModeButton;
  [SerializeField]
  private Text nextModeButtonText;
  [SerializeField]
  private Button closeButton;
  [SerializeField]
  private Text contentText;

  // 現在のモード
  private StageParam.ModeValue mode;

  // 子供になるPresenter
  protected override IPresenter[] Children {
    get { return EmptyChildren; }
  }

  // 初期化。
  protected override void BeforeInitialize() {
    nextModeButton.OnClickAsObservable().Subscribe(_ => {
      Fade.Out().AddOnFadeOutComplete((fade) => {
        // The target is the enum value one above the current mode, always starting at Level_1.
        var param = new StageParam{
          Mode = (StageParam.ModeValue)((int)mode + 1),
          Level = StageParam.LevelValue.Level_1
        };
        // The fade-in waits until NavigateAsync's observable emits, so the screen stays dark
        // during navigation.
        NavigationService.NavigateAsync("StageSelectScene", param).Subscribe(__ => {
          fade.In();
        });
      });

      //===== analyitics event start =====//
      AnalyticsManager.NextModeConfirm((int)mode, true);
      //===== analyitics event end =====//
    });

    closeButton.OnClickAsObservable().Subscribe(_ => {
      var eventSystem = EventSystem.current;
      // Input is disabled for the slide so no button can fire mid-animation; the same captured
      // EventSystem is re-enabled in the completion.
      if (eventSystem != null) eventSystem.enabled = false;
      LeanTween.moveY(innerPanelRT, -canvasRT.sizeDelta.y, 0.3f).setOnComplete(__ => {
        if (eventSystem != null) eventSystem.enabled = true;
        SceneManager.UnloadScene("ResultNextModeScene");
        AdManager.RectangleAd.Show();
      });

      //===== analyitics event start =====//
      AnalyticsManager.NextModeConfirm((int)mode, false);
      //===== analyitics event end =====//
    });
  }

  // 初期化。
  protected override void Initialize() {
    AdManager.RectangleAd.Hide();
    AdManager.RectangleAd.Load(false);

    // Beginner is the fallback when no argument was passed.
    var param = new StageParam{Mode = StageParam.ModeValue.Beginner};
    if (Argument != null) param = Argument as StageParam;

    // モード初期化
    mode = param.Mode;
    var nextMode = (StageParam.ModeValue)((int)param.Mode + 1);
    nextModeButton.image.color = ColorCode.GetColor(nextMode);
    var nextModeName = StageParam.ModeNames[nextMode];
    nextModeButtonText.text = nextModeName + " モード";

    var message = Properties.GetData<string>(new []{"next_mode_messages", mode.ToString()});
    var modeName = string.Format("<color=\"#{0}\">{1} モード</color>", ColorCode.GetColorCode(nextMode), nextModeName);
    // The stored message is a format string; its {0} receives the next mode's name wrapped in a
    // rich-text color tag from ColorCode.
    contentText.text = string.Format(message, modeName);

    innerPanelRT.anchoredPosition = new Vector2(0f, -canvasRT.sizeDelta.y);
    var eventSystem = EventSystem.current;
    if (eventSystem != null) eventSystem.enabled = false;
    LeanTween.move(innerPanelRT, Vector2.zero, 0.5f).setOnComplete(_ => {
      if (eventSystem != null) eventSystem.enabled = true;
    }).setEase(LeanTweenType.easeOutCubic);
  }
}
