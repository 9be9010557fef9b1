/*
 * Shows one stage's number and status icon in the stage grid, and on tap stops the music, fades
 * out and starts GameScene for its mode, level and stage. Awake sets up the bindings; Start then
 * reads the saved status, which picks the icon sprite, the colours and whether the button accepts
 * taps. StageSelectScene assigns Mode, Level and Stage right after instantiating, which runs
 * Awake, and before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class StageButton : MonoBehaviour {
    #region 購読対象
    public StageParam.ModeValue Mode;
    public StageParam.LevelValue Level;
    public IntReactiveProperty Stage = new IntReactiveProperty();
    public ReactiveProperty<StageParam.StageStatus> Status = new ReactiveProperty<StageParam.StageStatus>();
    #endregion

    #region UI
    [SerializeField]
    private Text text;

    [SerializeField]
    private Button button;

    [SerializeField]
    private Image icon;
    #endregion

    #region Sprite
    [SerializeField]
    private Sprite[] iconSprites;
    #endregion

    private void Awake() {
        // ステージ数
        Stage.SubscribeToText(text);

        // ボタンを押した時
        button.OnClickAsObservable().Subscribe(_ => {
            AudioManager.StopBGM();

            Fade.Out().AddOnFadeOutComplete(fade => {
                var param = new StageParam {
                    Mode = Mode,
                    Level = Level,
                    Stage = Stage.Value,
                };

                NavigationService.NavigateAsync("GameScene", param).Subscribe(__ => {
                    // 暗転から明転する
                    fade.In();
                });
            });
        });

        // ステージ状態
        Status.Subscribe(status => {
            // The status's integer value indexes iconSprites, so the array must follow the enum
            // order and hold an entry for each status; the icon is then sized to the sprite's own
            // rect.
            var sprite = iconSprites[(int)status];
            icon.sprite = sprite;
            icon.GetComponent<RectTransform>().sizeDelta = sprite.rect.size;
            // LOCKED is grey and not tappable, OPEN is white with level-coloured text, and any other
            // status is a level-coloured fill with white text.
            if (status == StageParam.StageStatus.LOCKED) {
                button.image.color = Color.gray;
                text.color = Color.white;
                button.interactable = false;
            }
            else if (status == StageParam.StageStatus.OPEN) {
                button.image.color = Color.white;
                text.color = ColorCode.GetColor(Mode, Level);
                button.interactable = true;
            }
            else {
                button.image.color = ColorCode.GetColor(Mode, Level);
                text.color = Color.white;
                button.interactable = true;
            }
        });
    }

    private void Start() {
        // Setting the status here fires the subscription above, after the grid has set this
        // button's values.
        Status.Value = StageParam.GetStageStatus(Mode, Level, Stage.Value);
    }
}
