/*
 * Alert scene opened over the game when a hint video is skipped, with the same close-then-callback
 * flow as the fail alert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using UniRx;

public class GameHintSkipAlertScene : SceneBase {

	[SerializeField] private Button closeButton;

	private Action callback;

	protected override IPresenter[] Children {
		get {
			return EmptyChildren;
		}
	}

	protected override void BeforeInitialize() {
		closeButton
			.OnClickAsObservable()
			.Subscribe(_ => {
				// アラート画面を閉じて遊び続ける
				UnityEngine.SceneManagement.SceneManager.UnloadScene("GameHintSkipAlertScene");

				if (callback != null) {
					callback.Invoke();
				}
			});
	}

	protected override void Initialize() {

		if (Argument != null) {
			var param = Argument as StageParam;
			// GameScene passes a callback that unlocks the stage blocks it locked before opening
			// this alert.
			callback = param.Callback;
		}
	}
}
