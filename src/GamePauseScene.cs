/*
 * Pause overlay loaded additively over the game. Initialize copies the stage's StageParam into a
 * GamePauseModel, lowers the BGM volume to 0.2 and locks every Draggable2D so the board cannot be
 * dragged. Resume restores time scale, volume and dragging, unloads the overlay and then runs the
 * model's callback. The stage-select and top buttons instead stop the music and fade out. They
 * then show an interstitial, send exit analytics and navigate away, fading back in once navigation
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;

[Serializable]
public class GamePauseModel {
	public StageParam.ModeValue Mode;
	public StageParam.LevelValue Level;
	public int Stage;
	public float StartTime;
	public int ResetCount;
	public int UndoCount;
	public Action Callback;
}

public class GamePauseScene : SceneBase {

	public GamePauseModel Model = new GamePauseModel();

	[SerializeField] private Button resumeButton;
	[SerializeField] private Button selectStageButton;
	[SerializeField] private Button topButton;

	[SerializeField] private Button adButton;
	[SerializeField] private RawImage adImage;
	[SerializeField] private Text adText;

	[SerializeField] private RectTransform backgroundImageRT;

	protected override IPresenter[] Children {
		get {
			return EmptyChildren;
		}
	}

	protected override void BeforeInitialize() {

		resumeButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				// GameScene sets timeScale to 0 before opening this scene, so each exit path puts
				// it back to 1.
				Time.timeScale = 1f;
				AudioManager.BGMVolume = 1f;
				FindObjectsOfType<Draggable2D>().ToList().ForEach(draggable2d => draggable2d.Lock = false);
				UnityEngine.SceneManagement.SceneManager.UnloadScene("GamePauseScene");

				if (Model.Callback != null) {
					Model.Callback.Invoke();
				}
			});

		selectStageButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				Time.timeScale = 1f;
				AudioManager.StopBGM();
				AudioManager.BGMVolume = 1f;
				Fade.Out().AddOnFadeOutComplete(fade => {
					AdManager.ShowTopInterstitial(() => {
						sendExitAnalytics();
						// Mode and level carry over so stage select opens on the same set; the top
						// scene gets only the mode.
						var param = new StageParam() {Mode = Model.Mode, Level = Model.Level};
						NavigationService.NavigateAsync("StageSelectScene", param).Subscribe(__ => {
							fade.In();
						});
					});
				});
			});

		topButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				Time.timeScale = 1f;
				AudioManager.StopBGM();
				AudioManager.BGMVolume = 1f;
				Fade.Out().AddOnFadeOutComplete(fade => {
					AdManager.ShowTopInterstitial(() => {
						sendExitAnalytics();
						var param = new StageParam() {Mode = Model.Mode};
						NavigationService.NavigateAsync("TopScene", param).Subscribe(__ => {
							fade.In();
						});
					});
				});
			});
	}

	/// <summary>
	/// Reports the counters together with the scaled seconds since the stage started, e.g.
	/// StartTime 10 and Time.time 70 report 60.
	/// </summary>
	private void sendExitAnalytics() {
		// Analytics
		AnalyticsManager.ExitStage((int)Model.Mode, (int)Model.Level, Model.Stage, Model.ResetCount, Model.UndoCount, Time.time - Model.StartTime);
	}

	protected override void Initialize() {
		AudioManager.BGMVolume = 0.2f;

		// Debug
		var param = new StageParam() {
			Mode = StageParam.ModeValue.Beginner, 
			Level = StageParam.LevelValue.Level_1, 
			Stage = 1,
			StartTime = Time.time, 
			ResetCount = 0, 
			UndoCount = 0, 
			Callback = null
		};
		// Without an argument, the Debug defaults above apply: Beginner, Level_1, stage 1 and zero
		// counts.
		if (Argument != null) {
			param = Argument as StageParam;
		}

		Model.Mode = param.Mode;
		Model.Level = param.Level;
		Model.Stage = param.Stage;
		Model.StartTime = param.StartTime;
		Model.ResetCount = param.ResetCount;
		Model.UndoCount = param.UndoCount;
		Model.Callback = param.Callback;

		resumeButton.image.color = ColorCode.GetColor(param.Mode, param.Level);

		// This pairs with the unlock in the resume handler, which keeps the board inert while the
		// overlay is up.
		FindObjectsOfType<Draggable2D>().ToList().ForEach(draggable2d => draggable2d.Lock = true);
	}
}
