/*
 * Runs one stage of the block puzzle. BeforeInitialize positions the camera, footer, stage and
 * hint panels around the banner ad, shares the GameModel with the stage model, and binds buttons
 * and model values to the UI. Initialize loads the stage chosen by the StageParam argument and
 * starts the screenshot and blinking coroutines. Pause, hint alerts and results open as additive
 * scenes, and StageParam carries their data and callbacks. ClearStage saves the best count and
 * star status, opens up to three following stages, reports to Game Center and shows the result
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using UniRx;
using UniRx.Triggers;

public class GameScene : SceneBase {

	public GameModel Model = new GameModel();

	[SerializeField] private UnityEngine.EventSystems.EventSystem eventSystem;

	[SerializeField] private RectTransform headerRT;
	[SerializeField] private RectTransform footerRT;

	[SerializeField] private CanvasScaler canvasScaler;

	[SerializeField] private Canvas stageCanvas;
	[SerializeField] private GameObject stageGO;
	[SerializeField] private RectTransform stageRectPanelRT;

	[SerializeField] private RectTransform hintPanelRT;
	
	[SerializeField] private Image headerBGImage;

	[SerializeField] private Button pauseButton;
	[SerializeField] private Button hintButton;
	[SerializeField] private Button revertButton;
	[SerializeField] private Button resetButton;

	[SerializeField] private Text modeText;
	[SerializeField] private Text stageText;
	[SerializeField] private Text moveCountText;
	[SerializeField] private Text bestCountText;

	[SerializeField] private GameObject[] arrowImageGOs;

	[SerializeField] private Button debugPrevStageButton;
	[SerializeField] private Button debugNextStageButton;

	public StagePresenter StagePresenter;

	private Color revertButtonColor;
	private Color resetButtonColor;

	private float startTime;
	private int resetCount;
	private int undoCount;

	/// <summary>
	/// Holds UTC ticks from when the app went to the background; OnApplicationPause compares
	/// against it on return.
	/// </summary>
	private long pauseStartTime = 0;
	/// <summary>
	/// Set by ClearStage, after which returning from the background no longer forces the pause
	/// screen.
	/// </summary>
	private bool cleared = false;
	/// <summary>
	/// Runs once from the pause scene's resume callback and is then cleared.
	/// </summary>
	private Action onResumeAction = null;
	
	protected override IPresenter[] Children {
		get {
			return new IPresenter[]{StagePresenter};
		}
	}

	protected override void BeforeInitialize() {

		// The orthographic size scales with height/width, which keeps the visible world width
		// fixed at 12.42 units. For example, 1080x1920 gives 1920*0.5/1080*12.42 ≈ 11.04.
		Camera.main.orthographicSize = Screen.height * 0.5f / Screen.width * 12.42f;

		var bannerSize = AdManager.BannerAd.GetSize();
		// Screens with a width/height ratio above 0.7 (3:4 is 0.75) get a 30-unit margin, while
		// narrower ones (9:16 is 0.5625) get 80.
		var extra = 1f * Screen.width / Screen.height > 0.7f ? 30 : 80;
		// Converts the banner height into canvas units as its ratio to
		// NativeUtilsPlugin.GetHeight() times the reference height, adds the margin, and raises
		// the footer by that amount.
		var scale = bannerSize.y / NativeUtilsPlugin.GetHeight() * canvasScaler.referenceResolution.y + extra;
		footerRT.anchoredPosition = new Vector2(0f, scale);

		var stageRectT = stageCanvas.GetComponent<RectTransform>();
		// The offset is half the difference between the bottom space (footer offset plus height)
		// and the header height. It is converted from reference canvas units to stage canvas units
		// so the board centres between header and footer.
		var pos = (scale + footerRT.sizeDelta.y - headerRT.sizeDelta.y) * 0.5f;
		pos = pos / canvasScaler.referenceResolution.y * stageRectT.sizeDelta.y;
		stageRectPanelRT.anchoredPosition = new Vector2(0f, pos);

        // The hint panel takes the same offset so hints line up over the board.
        hintPanelRT.anchoredPosition = new Vector2(0f, pos);

		var anchor = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
		// Turns the panel offset into a fraction of the stage canvas half-height and scales it by
		// the world-space top edge. This moves the stage object in world units to match the UI
		// panel.
		var offset = pos * 2 / stageRectT.sizeDelta.y * anchor.y;
		stageGO.transform.position = new Vector2(stageGO.transform.position.x, offset);

		StagePresenter.Model.GameModel = Model;

		pauseButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				// Counters and start time go to the pause scene so it can send exit analytics if
				// the player leaves from there.
				var param = new StageParam()
				{
					Mode = Model.Mode.Value,
					Level = Model.Level.Value,
					Stage = Model.Stage.Value,
					StartTime = startTime,
					ResetCount = resetCount,
					UndoCount = undoCount,
					Callback = () => {
						if (onResumeAction != null) {
							onResumeAction.Invoke();
							onResumeAction = null;
						}
					}
				};
				// Freezes scaled time, which also pauses the WaitForSeconds-based blinking
				// coroutines, until a pause button restores it.
				Time.timeScale = 0f;
				NavigationService.NavigateAsync("GamePauseScene", param, UnityEngine.SceneManagement.LoadSceneMode.Additive).Subscribe();
			});

		hintButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				// Only a video that succeeds without skipping shows the hint. The button is then
				// greyed and disabled for the rest of the stage, which also ends the loop in
				// blinkHint.
				AdManager.ShowVideo((result, isSkipped) => {
					if (result && !isSkipped) {
						AudioManager.PlaySE (AudioManager.SE.Hint);
						StagePresenter.ShowHint();
						hintButton.image.color = Color.gray;
						hintButton.interactable = false;
						AnalyticsManager.UseHint ((int)Model.Mode.Value, (int)Model.Level.Value, Model.Stage.Value);
					} else {
						
						// Blocks stay locked while the alert is up; the alert's close button runs
						// the callback that unlocks them.
						StagePresenter.LockBlocks();

						var callback = new Action (() => {
							StagePresenter.UnLockBlocks();
						});
						var param = new StageParam() {Callback = callback};
						
						if (isSkipped) {
							NavigationService.NavigateAsync("GameHintSkipAlertScene", param, UnityEngine.SceneManagement.LoadSceneMode.Additive).Subscribe();
						} else {
							NavigationService.NavigateAsync("GameHintFailAlertScene", param, UnityEngine.SceneManagement.LoadSceneMode.Additive).Subscribe();
						}
					}
					eventSystem.gameObject.SetActive(true);
				});
			});

		revertButton
			.OnClickAsObservable()
			.Subscribe(_ =>{
				// Every click raises undoCount after the call, whatever the revert did.
				StagePresenter.RevertBlock(-1, () => {
					AudioManager.PlaySE (AudioManager.SE.BlockHit);				
				});
				undoCount++;
			});

		resetButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				StagePresenter.ResetBlocks(() => {
					AudioManager.PlaySE (AudioManager.SE.BlockHit);					
				});
				resetCount++;
			});

		// Only modes 1 to 4 are looked up in ModeNames; other values leave the text as it was.
		Model.Mode
			.Where(mode => (int)mode >= 1 && (int)mode <= 4)
			.Select(mode => StageParam.ModeNames[mode])
			.SubscribeToText(modeText);

		// Both this and the Stage binding write stageText. initStage sets Stage after Level, so
		// the "Level N - Stage S" text from the Stage binding replaces this one when both change.
		Model.Level
			.Where(lv => lv >= StageParam.LevelValue.Level_1 && lv <= StageParam.LevelValue.Level_5)
			.Where(_ => Model.Stage.Value >= 0 && Model.Stage.Value <= 100)
			.Select(level => string.Format("{0} - {1:D3}", level, Model.Stage))
			.SubscribeToText(stageText);

		Model.Stage
			.Where(stage => stage >= 0 && stage <= 100)
			.Where(_ => Model.Level.Value >= StageParam.LevelValue.Level_1 && Model.Level.Value <= StageParam.LevelValue.Level_5)
			.Select(stage => string.Format("Level {0} - Stage {1}", (int)Model.Level.Value, stage))
			.SubscribeToText(stageText);

		// A change to either count rebuilds the whole text, reading the other count's current
		// value; e.g. 7 and 5 show "BEST 7/5".
		Model.MyBestCount
			.Select(score => string.Format("BEST {0}/{1}", score, Model.StageBestCount.Value))
			.SubscribeToText(bestCountText);

		Model.StageBestCount
			.Select(score => string.Format("BEST {0}/{1}", Model.MyBestCount.Value, score))
			.SubscribeToText(bestCountText);

		// The initial colours are stored so the MoveCount handler can restore them after greying
		// the buttons out.
		revertButtonColor = revertButton.image.color;
		resetButtonColor = resetButton.image.color;

		Model.MoveCount
			.Subscribe(count => {
				moveCountText.text = count.ToString();

				// With zero moves there is nothing to undo or reset, so both buttons are disabled
				// until the first move.
				if (count == 0) {
					revertButton.image.color = Color.gray;
					revertButton.interactable = false;
					resetButton.image.color = Color.gray;
					resetButton.interactable = false;
				} else {
					revertButton.image.color = revertButtonColor;
					revertButton.interactable = true;
					resetButton.image.color = resetButtonColor;
					resetButton.interactable = true;
				}
			});
	}

	protected override void Initialize() {

		// ClearStage and the pause scene's exit analytics subtract this scaled start time to get
		// the play duration.
		startTime = Time.time;
		// Analytics
		AnalyticsManager.ViewScreen ("Game");

		AudioManager.PlayBGM(AudioManager.BGM.Game);

		// When no argument is given, the scene falls back to Beginner, Level_1, stage 1.
		var param = new StageParam() {Mode = StageParam.ModeValue.Beginner, Level = StageParam.LevelValue.Level_1, Stage = 1};
		if (Argument != null) {
			param = Argument as StageParam;
		}

		headerBGImage.color = ColorCode.GetColor(param.Mode, param.Level);
		initStage(param);
		// Analytics
		AnalyticsManager.PlayStage((int)Model.Mode.Value, (int)Model.Level.Value, Model.Stage.Value);

		StartCoroutine(takeScreenshot());
		StartCoroutine(blinkHint());
		StartCoroutine(blinkArrows());
	}

	private IEnumerator takeScreenshot () {
		// マスク処理後、確実にステージの色が反映された状態でスクリーンショットをとりたいので、待つ
		yield return new WaitWhile(() => Fade.IsFading());

		// Waiting for the end of the frame means the capture reads a fully rendered frame.
		yield return new WaitForEndOfFrame();

		// ステージの中心位置
		var offsetY = stageRectPanelRT.anchoredPosition.y;

		var x = 0f;
		// The capture is a Screen.width square centred vertically, shifted by the panel offset
		// converted to pixels. For example, 1080x1920 with offset 50 and reference height 1920
		// gives y = 420 + 50 = 470.
		var y = (Screen.height - Screen.width) / 2 + Mathf.RoundToInt(offsetY * (Screen.height / canvasScaler.referenceResolution.y));
		var w = Screen.width;
		var h = Screen.width;  // 正方形

		Rect rect = new Rect(x, y, w, h);
		ScreenshotManager.TakeCapture (Properties.ScreenShotImageFilePath, rect);
	}
		
	/// <summary>
	/// beforeStatus is read before setStageStatus can overwrite it, so the result scene receives
	/// the status from before this clear.
	/// </summary>
	public void ClearStage() {

		cleared = true;

		AudioManager.StopBGM();

		setMyBestCount (Model.MoveCount.Value);

		var beforeStatus = StageParam.GetStageStatus(Model.Mode.Value, Model.Level.Value, Model.Stage.Value);
		var afterStatus = getStageStatus();
		setStageStatus(afterStatus);

		GameCenterManager.ReportAllScores();
		GameCenterManager.ReportAllAchievements();

		openNext3Stage();

		// Counts stars from STAR1 as one upward by enum value, so STAR1 gives 1.
		var starCount = (int)afterStatus - (int)StageParam.StageStatus.STAR1 + 1;

		// Analytics
		AnalyticsManager.ClearStage((int)Model.Mode.Value, (int)Model.Level.Value, Model.Stage.Value, Model.MoveCount.Value, starCount,  resetCount, undoCount, Time.time - startTime);

		// A stored best of 0 counts as no record, so the current moves become the best. Otherwise
		// the smaller value is sent, e.g. 9 moves against a best of 7 sends 7.
		var param = new StageParam()
		{
			Mode = Model.Mode.Value,
			Level = Model.Level.Value,
			Stage = Model.Stage.Value,
			MoveCount = Model.MoveCount.Value,
			MyBestCount = Model.MyBestCount.Value == 0 ? Model.MoveCount.Value : Mathf.Min(Model.MoveCount.Value, Model.MyBestCount.Value),
			StageBestCount = Model.StageBestCount.Value,
			StarCount = starCount,
			BeforeStatus = beforeStatus
		};
		// Turns off this scene's input while the additive result scene sits on top.
		eventSystem.gameObject.SetActive(false);
		NavigationService.NavigateAsync("ResultScene", param, UnityEngine.SceneManagement.LoadSceneMode.Additive).Subscribe();
	}

	private void setMyBestCount (int count) {

		var currentBestCount = DataUtils.GetData<int>(DataKeys.BestMoveCountDict.ToString(), Model.Mode.Value, Model.Level.Value, Model.Stage.Value);

		// A stored 0 means no record yet. Otherwise only a strictly lower count replaces it, so 6
		// replaces 8 but 8 does not.
		if (currentBestCount == 0 || count < currentBestCount) {			
			DataUtils.SetData (DataKeys.BestMoveCountDict.ToString(), count, Model.Mode.Value, Model.Level.Value, Model.Stage.Value);
		}
	}

	private StageParam.StageStatus getStageStatus() {

		var status = StageParam.StageStatus.STAR1;

		// Stars depend on moves relative to the stage count: at or below it gives STAR3, up to two
		// more gives STAR2, and anything else gives STAR1. For example, with 5, seven moves give
		// STAR2 and eight give STAR1.
		if (Model.MoveCount.Value <= Model.StageBestCount.Value) {
			status = StageParam.StageStatus.STAR3;
		} else if (Model.MoveCount.Value <= Model.StageBestCount.Value + 2) {
			status = StageParam.StageStatus.STAR2;
		}

		return status;
	}

	private void setStageStatus(StageParam.StageStatus status) {

		var currentStatus = DataUtils.GetData<StageParam.StageStatus>(DataKeys.StageStatusDict.ToString(), Model.Mode.Value, Model.Level.Value, Model.Stage.Value);

		// Stored status only moves up in enum order, so a worse replay never lowers it.
		if (status > currentStatus) {
			DataUtils.SetData(DataKeys.StageStatusDict.ToString(), status, Model.Mode.Value, Model.Level.Value, Model.Stage.Value);
		}
	}

	private void openNext3Stage() {

		// Opens stages Stage+1 to Stage+3, capped at 100, only where they are still LOCKED; e.g.
		// clearing stage 99 opens only 100.
		for (var i = Model.Stage.Value + 1; i <= Mathf.Min(Model.Stage.Value + 3, 100); i++) {
			var status = DataUtils.GetData<StageParam.StageStatus>(DataKeys.StageStatusDict.ToString(), Model.Mode.Value, Model.Level.Value, i);
			if (status == StageParam.StageStatus.LOCKED) {
				DataUtils.SetData (DataKeys.StageStatusDict.ToString(), StageParam.StageStatus.OPEN, Model.Mode.Value, Model.Level.Value, i);
			}
		}
	}

	private void initStage(StageParam param) {
		Model.Mode.Value = param.Mode;
		Model.Level.Value = param.Level;
		Model.Stage.Value = param.Stage;

		var stageDataDict = DataSerializer.GetData<Dictionary<int, Dictionary<int, List<StageData>>>>(DataKeys.StageDataDict.ToString());
		// Stage data is indexed by mode and then level, and stages are 1-based, so stage N is list
		// element N-1.
		var stage = stageDataDict[(int)param.Mode][(int)param.Level][param.Stage - 1];

		var myBestCount = DataUtils.GetData<int>(DataKeys.BestMoveCountDict.ToString(), Model.Mode.Value, Model.Level.Value, Model.Stage.Value);
		// The stage count is one more than the length of the stage's MoveLogs.
		var stageBestCount = stage.MoveLogs.Length + 1;
		Model.MyBestCount.Value = myBestCount;
		Model.StageBestCount.Value = stageBestCount;

		StagePresenter.InitStage(stage);
	}

	/// <summary>
	/// Every 15 seconds while the hint is usable, switches the colour seven times at 0.3-second
	/// steps. It alternates between the button's colour and a fixed highlight, and even i values
	/// restore the button's colour, so the sequence ends on it.
	/// </summary>
	IEnumerator blinkHint() {
		while (hintButton.interactable) {
			yield return new WaitForSeconds(15f);

			if (hintButton.interactable) {

				var image = hintButton.GetComponent<Image>();
				var baseColor = image.color;
				for (var i = 0; i < 7; i++) {
					yield return new WaitForSeconds(0.3f);
					if (i % 2 == 0) {
						image.color = baseColor;
					} else {
						image.color = new Color(1, 0.6666667f, 0.1882353f);
					}
				}
			}
		}
    }

    void OnApplicationPause(bool pauseStatus) {
	    // After a clear, going to the background and back changes nothing here.
	    if (cleared) return;
	    if (pauseStatus) {
		    pauseStartTime = DateTime.UtcNow.Ticks;
	    } else {
		    // After more than a minute away from the app, the screen pauses, and the interstitial
		    // is shown once play resumes.
		    if (DateTime.UtcNow.Ticks - pauseStartTime > TimeSpan.TicksPerMinute) {
			    // Show interstitial after pause
			    pauseButton.onClick.Invoke();
			    // This is assigned after the click opens the pause scene, but its callback reads
			    // the field only when resume is pressed, so the interstitial still runs then.
			    onResumeAction = () => AdManager.ShowLaunchInterstitial();
		    }
	    }
    }
    
    IEnumerator blinkArrows() {
	    while (true) {
		    yield return new WaitForSeconds(3f);
		    // Each 0.1-second step shows all arrows and hides one in turn, and a final extra step
		    // shows them all. With 3 arrows that makes four steps every cycle.
		    for (var i = 0; i < arrowImageGOs.Length + 1; i++) {
			    arrowImageGOs.ToList().ForEach(go => go.SetActive(true));
			    if (i < arrowImageGOs.Length) {
				    arrowImageGOs[i].SetActive(false);
			    }
			    yield return new WaitForSeconds(0.1f);
		    }
		    
	    }
    }
}
