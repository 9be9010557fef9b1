/*
 * Drives one mode panel by pushing the serialized mode and its cleared-stage count into the model,
 * whose subscriptions set the header name, the header color and a count label. It then either lays
 * out five level buttons under itself or shows a lock panel when the mode is first-locked and has
 * no saved unlock entry. The subscriptions are made in BeforeInitialize, ahead of the values that
 * Initialize assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;

public class ModePanelPresenter : PresenterBase {

	[SerializeField] private StageParam.ModeValue mode;
	[SerializeField] private Text modeNameText;
	[SerializeField] private Image headerBackgroundImage;
	[SerializeField] private Text clearCountText;
	[SerializeField] private GameObject levelButtonPrefab;
	[SerializeField] private GameObject stageLockPanelPrefab;

	public ModePanelModel Model = new ModePanelModel();

	protected override IPresenter[] Children {
		get { return EmptyChildren; }
	}

	protected override void BeforeInitialize() {
		// Only mode values 1 to 4 update the header; any other value leaves the name and color as
		// they were.
		Model.Mode.Where(mode => (int)mode >= 1 && 
			                (int)mode <= 4)
			  .Subscribe(mode => {
				modeNameText.text = StageParam.ModeNames[mode];
				headerBackgroundImage.color = ColorCode.GetColor(mode);
			});

		Model.ClearCount.Subscribe(count => { 
			// The denominator is fixed, so a count of 12 shows as "12/500".
			int totalCount = 500;
			clearCountText.text = string.Format("{0}/{1}", count, totalCount);
		});
	}

	protected override void Initialize() {
		Model.Mode.Value = mode;
		Model.ClearCount.Value = StageParam.GetClearedCount(Model.Mode.Value);
		if (isLockMode()) {
			createLockPanel();
		} else {
			createLevelButtons();
		}	
	}

	private bool isLockMode() {
		Dictionary<StageParam.ModeValue, bool> savedLockDict = DataSerializer.GetData<Dictionary<StageParam.ModeValue, bool>>(DataKeys.UnlockModeDict.ToString());
		List<object> firstLockModes = Properties.GetData<List<object>>("first_lock_modes");
		// Locking needs both conditions: the mode's name is listed in "first_lock_modes", and
		// there is no saved entry for it. The saved bool itself is never read, so an entry holding
		// false still unlocks the mode.
		if (firstLockModes.Any(
			    obj => (string)obj == mode.ToString())) {
			// keyがなかったらロックする
			if (savedLockDict == null || !savedLockDict.ContainsKey(mode)) {
				return true;
			}
		}
		return false;
	}

	private void createLevelButtons() {
		float prefabHeight = levelButtonPrefab.GetComponent<RectTransform>().sizeDelta.y;
		float verticalSpacing = 20;
		int itemCount = 5; // レベルの数
		// Centers the five-button column and then shifts it down by 150. With a 100-high prefab,
		// startY = (500 + 80) * 0.5 - 150 = 140, and level 5 lands at 140 - 4 * 120 = -340.
		float startY = (prefabHeight * itemCount 
			+ verticalSpacing * (itemCount - 1))
			 * 0.5f - 150f;
		for (int level = 1; level <= 5; level++) {
			GameObject buttonObj = Instantiate(levelButtonPrefab);
			buttonObj.transform.SetParent(transform);
			buttonObj.transform.localScale = Vector2.one;
			float y = startY - (level - 1) * (prefabHeight + verticalSpacing);
			buttonObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
			LevelButton levelButton = buttonObj.GetComponent<LevelButton>();
			levelButton.Mode = mode;
			levelButton.Level.Value = (StageParam.LevelValue)level;
		}
	}

	private void createLockPanel() {
		GameObject lockObj = Instantiate(stageLockPanelPrefab);
		lockObj.transform.SetParent(transform);
		RectTransform rt = lockObj.GetComponent<RectTransform>();
		rt.localScale = Vector3.one;
		rt.anchoredPosition = Vector3.zero;
		// The lock text works as a template that takes this mode as {0} and the enum value just
		// before it as {1}.
		StageParam.ModeValue beforeModeValue = (StageParam.ModeValue)((int)mode - 1);

		Text stageLockText = lockObj.transform.FindChild("Text_LockContent").GetComponent<Text>();
		stageLockText.text = string.Format(stageLockText.text, mode.ToString(), beforeModeValue.ToString());
	}
}
