/*
 * Shows an announcement panel for a mode, sliding it up from below the canvas with input disabled
 * until the slide ends. The new-mode button unloads the scene and then runs the caller's callback.
 * The close button slides the panel back down before unloading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UniRx;

public class TopNewModeScene : SceneBase {

	[SerializeField] private RectTransform canvasRT;
	[SerializeField] private RectTransform innerPanelRT;
	[SerializeField] private Button newModeButton;
	[SerializeField] private Text newModeButtonText;
	[SerializeField] private Button closeButton;
	[SerializeField] private Text contentText;

	private Action callback;

	protected override IPresenter[] Children {
		get { return EmptyChildren; }
	}

	protected override void BeforeInitialize() {
		newModeButton.OnClickAsObservable().Subscribe(_ => {
			SceneManager.UnloadScene("TopNewModeScene");
			if (callback != null) {
				callback();
			}
		});
		closeButton.OnClickAsObservable().Subscribe(_ => {
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem != null) {
				eventSystem.enabled = false;
			}
			// Input stays off during the 0.3-second slide, so no button fires while the panel is
			// moving.
			LeanTween.moveY(innerPanelRT, -canvasRT.sizeDelta.y, 0.3f).setOnComplete(__ => {
				if (eventSystem != null) {
					eventSystem.enabled = true;
				}
				SceneManager.UnloadScene("TopNewModeScene");
			});
		});
	}

	protected override void Initialize() {
		StageParam param = new StageParam { Mode = StageParam.ModeValue.Master };
		// Without an argument the panel falls back to the Master mode; the callback then stays
		// null, and the button only unloads the scene.
		if (Argument != null) {
			param = Argument as StageParam;
		}

		var mode = param.Mode;
		callback = param.Callback;
		string modeStr = StageParam.ModeNames[mode];
		newModeButton.image.color = ColorCode.GetColor(mode);
		newModeButtonText.text = modeStr + " モード";
		string modeMessage = string.Format("<color=\"#{0}\">{1}モード</color>", ColorCode.GetColorCode(mode), modeStr);
		// The scene's existing text serves as the template, and its {0} receives the mode name
		// wrapped in a rich-text color tag.
		contentText.text = string.Format(contentText.text, modeMessage);
		innerPanelRT.anchoredPosition = new Vector2(0, -canvasRT.sizeDelta.y);
		EventSystem eventSystem = EventSystem.current;
		if (eventSystem != null) {
			eventSystem.enabled = false;
		}
		LeanTween.move(innerPanelRT, Vector2.zero, 0.5f).setOnComplete(_ =>  {
			if (eventSystem != null) {
				eventSystem.enabled = true;
			}
		}).setEase(LeanTweenType.easeOutCubic);
	}
}
