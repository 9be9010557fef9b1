/*
 * Drives one level button on a mode panel: it shows the level number and a colour for the mode and
 * level, shows how many of the level's 100 stages are cleared with either a clear or a complete
 * icon, and on tap fades out, saves the mode as the most recent one played and opens
 * StageSelectScene for that mode and level. Awake sets up every subscription, and Start then
 * pushes the saved cleared count through them, so Mode and Level must be assigned before Start
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UnityEngine.SceneManagement;

/// <summary>
/// Serializable pair of a mode and a cleared count, both reactive so subscribers see each new
/// value.
/// </summary>
[System.Serializable]
public class ModePanelModel {
    public ReactiveProperty<StageParam.ModeValue> Mode = new ReactiveProperty<StageParam.ModeValue>();
    public IntReactiveProperty ClearCount = new IntReactiveProperty();
}

public class LevelButton : MonoBehaviour {
    #region Texts
    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Text clearCountText;
    #endregion

    #region Buttons
    [SerializeField]
    private Button button;

    [SerializeField]
    private Image buttonImage;
    #endregion

    #region Images
    [SerializeField]
    private Image clearIconImage;

    [SerializeField]
    private Image completeIconImage;
    #endregion

    public StageParam.ModeValue Mode;
    public ReactiveProperty<StageParam.LevelValue> Level = new ReactiveProperty<StageParam.LevelValue>();
    public IntReactiveProperty ClearCount = new IntReactiveProperty();

    private void Awake() {
        // Only Level_1 through Level_5 reach the label and colour; the label shows the enum's
        // integer value, and the colour also reads Mode at the moment the level arrives.
        Level.Where(lv => StageParam.LevelValue.Level_1 <= lv && lv <= StageParam.LevelValue.Level_5)
             .Subscribe(lv => {
                 levelText.text = "Level " + (int)lv;
                 buttonImage.color = ColorCode.GetColor(Mode, lv);
             });

        button.OnClickAsObservable().Subscribe(_ => {
            Fade.Out().AddOnFadeOutComplete(fade => {
                // The mode is saved as an int inside the fade callback, before navigation starts.
                DataSerializer.SetData(DataKeys.RecentPlayMode.ToString(), (int)Mode);

                var param = new StageParam {
                    Mode = Mode,
                    Level = Level.Value
                };

                NavigationService.NavigateAsync("StageSelectScene", param).Subscribe(__ => {
                    // 暗転から明転する
                    fade.In();
                });
            });
        });

        ClearCount.Subscribe(count => {
            // The denominator is fixed at 100; exactly 100 shows the complete icon and any other
            // count, including 0, shows the clear icon.
            clearCountText.text = string.Format("{0}/{1}", count, 100);
            if (count == 100) {
                completeIconImage.gameObject.SetActive(true);
                clearIconImage.gameObject.SetActive(false);
            }
            else {
                completeIconImage.gameObject.SetActive(false);
                clearIconImage.gameObject.SetActive(true);
            }
        });
    }

    private void Start() {
        // Reading the saved count here fires the ClearCount subscription from Awake with the real
        // value.
        ClearCount.Value = StageParam.GetClearedCount(Mode, Level.Value);
    }
}
