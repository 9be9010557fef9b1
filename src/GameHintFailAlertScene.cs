/*
 * Alert scene opened over the game after a hint video fails. Closing it unloads this scene and
 * then runs the callback that Initialize took from the StageParam argument.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using UniRx;

public class GameHintFailAlertScene : SceneBase {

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
				UnityEngine.SceneManagement.SceneManager.UnloadScene("GameHintFailAlertScene");

				// The callback stays null when the scene opens without an argument, so closing
				// only unloads the scene.
				if (callback != null) {
					callback.Invoke();
				}
			});
	}

	protected override void Initialize() {

		if (Argument != null) {
			var param = Argument as StageParam;
			callback = param.Callback;
		}
	}
}
