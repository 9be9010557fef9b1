/*
 * Runs a pop-up asking the player to allow notifications. Setting it up resets the stored launch
 * count and slides the panel up. OK saves the choice, initializes OneSignal and unloads the scene
 * at once, while close slides the panel down first; both report the answer to analytics. The
 * rectangle ad is hidden on open and shown on exit only when the scene received an argument.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UniRx;

public class ResultNotificationScene : SceneBase {

  [SerializeField]
  private RectTransform canvasRT;
  [SerializeField]
  private RectTransform innerPanelRT;
  [SerializeField]
  private Button okButton;
  [SerializeField]
  private Button closeButton;
  [SerializeField]
  private Text contentText;

  // レクタングル広告表示
  private bool displayRectangleAd;

  // 子供になるPresenter
  protected override IPresenter[] Children {
    get { return EmptyChildren; }
  }

  // 初期化。
  protected override void BeforeInitialize() {
    // Any non-null argument turns on the ad handling; Initialize and both buttons read this flag.
    displayRectangleAd = Argument != null;
    okButton.OnClickAsObservable().Subscribe(_ => {
      DataSerializer.SetData(DataKeys.NotificationSet.ToString(), true);
      OneSignal.Init("YOUR_ONESIGNAL_APP_ID");
      //===== analyitics event start =====//
      AnalyticsManager.NotificationConfirm(true);
      //===== analyitics event end =====//

      SceneManager.UnloadScene("ResultNotificationScene");
      if (displayRectangleAd) AdManager.RectangleAd.Show();
    });

    closeButton.OnClickAsObservable().Subscribe(_ => {
      var eventSystem = EventSystem.current;
      if (eventSystem != null) eventSystem.enabled = false;
      LeanTween.moveY(innerPanelRT, -canvasRT.sizeDelta.y, 0.3f).setOnComplete(__ => {
        if (eventSystem != null) eventSystem.enabled = true;
        SceneManager.UnloadScene("ResultNotificationScene");
        if (displayRectangleAd) AdManager.RectangleAd.Show();
      });

      //===== analyitics event start =====//
      AnalyticsManager.NotificationConfirm(false);
      //===== analyitics event end =====//
    });

    // Resets the stored launch counter to 0 each time this pop-up is set up.
    DataSerializer.SetData(DataKeys.NotificationLaunchCount.ToString(), 0);
  }

  // 初期化。
  protected override void Initialize() {
    if (displayRectangleAd) {
      AdManager.RectangleAd.Hide();
      AdManager.RectangleAd.Load(false);
    }
    contentText.text = Properties.GetData<string>(new []{"notification_message"});

    innerPanelRT.anchoredPosition = new Vector2(0f, -canvasRT.sizeDelta.y);
    var eventSystem = EventSystem.current;
    // Input stays off until the panel finishes sliding in.
    if (eventSystem != null) eventSystem.enabled = false;
    LeanTween.move(innerPanelRT, Vector2.zero, 0.5f).setOnComplete(_ => {
      if (eventSystem != null) eventSystem.enabled = true;
    }).setEase(LeanTweenType.easeOutCubic);
  }
}
