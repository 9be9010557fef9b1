using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.SceneManagement;

/// <summary>
/// Top screen: the title animation over the four mode panels, side by side in one container that
/// a horizontal swipe slides one panel at a time. Opening it unlocks the modes now earned.
/// </summary>
public class TopScene : SceneBase {
    #region RectTransform
    [SerializeField]
    private CanvasScaler canvasScaler;

    // モードパネルの親
    [SerializeField]
    private RectTransform panelsRT;
    #endregion

    #region UI
    [SerializeField]
    private TitleAnimation titleAnimation;
    [SerializeField]
    private PointerListener pointerListener;
    #endregion

    #region Button
    [SerializeField]
    private Button rankingButton;
    [SerializeField]
    private Button achievementButton;
    #endregion

    public TopModel Model = new TopModel();

    // このシーンで解放したモード(0はなし)
    private StageParam.ModeValue unlockedMode;

    // 子プレゼンター
    protected override IPresenter[] Children {
        get { return EmptyChildren; }
    }

    /// <summary>
    /// Runs before the mode panels initialize, so they already read the new unlock. A locked mode
    /// is unlocked once its previous mode has 5 cleared stages; the last one found is announced.
    /// </summary>
    protected override void OnAwake() {
        base.OnAwake();

        var key = DataKeys.UnlockModeDict.ToString();
        var unlockModeDict = DataSerializer.GetData<Dictionary<StageParam.ModeValue, bool>>(key) ?? new Dictionary<StageParam.ModeValue, bool>();
        foreach (string modeName in Properties.GetData<List<object>>("first_lock_modes")) {
            var mode = (StageParam.ModeValue)Enum.Parse(typeof(StageParam.ModeValue), modeName);
            if (!unlockModeDict.ContainsKey(mode) && StageParam.GetClearedCount(mode - 1) >= 5) {
                unlockModeDict[mode] = true;
                DataSerializer.SetData(key, unlockModeDict);
                unlockedMode = mode;
            }
        }
    }

    // 初期化メソッド
    protected override void BeforeInitialize() {
        rankingButton.OnClickAsObservable().Subscribe(_ => GameCenterManager.ShowRanking());
        achievementButton.OnClickAsObservable().Subscribe(_ => GameCenterManager.ShowAchievement());

        // パネル1枚分の幅ずつ横にスライドする。動いている途中なら止めてから動かす
        Model.PanelNumber.Subscribe(number => {
            LeanTween.cancel(panelsRT.gameObject);
            LeanTween.moveX(panelsRT, -number * canvasScaler.referenceResolution.x, 0.3f);
        });

        // A mostly horizontal swipe of more than 50 moves one panel: a left swipe shows the next
        // mode. No panel lies beyond the first or the fourth.
        pointerListener.OnDragEndObservable
            .Select(info => info.EndPosition - info.StartPosition)
            .Where(d => Mathf.Abs(d.x) > Mathf.Abs(d.y) && Mathf.Abs(d.x) > 50)
            .Select(d => Model.PanelNumber.Value + (d.x < 0 ? 1 : -1))
            .Where(number => 0 <= number && number <= 3)
            .Subscribe(number => Model.PanelNumber.Value = number);
    }

    // 初期化する
    protected override void Initialize() {
        AnalyticsManager.ViewScreen("Top");

        AudioManager.PlayBGM(AudioManager.BGM.Menu);

        titleAnimation.StartAnimation();

        // 引数のモード、なければ最後に遊んだモード、それもなければBeginnerのパネルを開く
        var mode = DataSerializer.GetData<int>(DataKeys.RecentPlayMode.ToString(), (int)StageParam.ModeValue.Beginner);
        var param = Argument as StageParam;
        if (param != null && StageParam.ModeValue.Beginner <= param.Mode && param.Mode <= StageParam.ModeValue.Master) {
            mode = (int)param.Mode;
        }
        Model.PanelNumber.Value = mode - 1;

        // 解放したモードを知らせる。ボタンでそのモードのパネルに移る
        if (unlockedMode != 0) {
            var newModeParam = new StageParam {
                Mode = unlockedMode,
                Callback = () => Model.PanelNumber.Value = (int)unlockedMode - 1
            };

            NavigationService.NavigateAsync("TopNewModeScene", newModeParam, LoadSceneMode.Additive).Subscribe();
        }
    }
}
