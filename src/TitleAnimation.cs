/*
 * Loops the title animation. The block images fade in, then each animated block slides to its
 * target in turn and the last one shrinks away. Background block lines then spawn and march right
 * until all are gone, after which StartAnimation shows every block again and starts over. A
 * SequenceAction chains these steps: RepeatWithWait reruns the current step after 0.1 seconds with
 * an incremented counter, and Next advances to the following step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class TitleAnimation : MonoBehaviour {

	[SerializeField] private Text titleText;
	[SerializeField] private Image[] blockImages;
	[SerializeField] private TitleBlock[] animationBlocks;
	[SerializeField] private TitleBlock[] staticBlocks;
	[SerializeField] private GameObject blockLineGroup;
	[SerializeField] private GameObject blockLinePrefab;

	private List<GameObject> blockLineList = new List<GameObject>();

	public void StartAnimation() {
		// 再表示用メソッド
		staticBlocks.ToList().ForEach(b => b.gameObject.SetActive(true));
		animationBlocks.ToList().ForEach(b => b.gameObject.SetActive(true));

		setAlphaColor(blockImages, 0);
		startAnimationSequence();
	}

	private void startAnimationSequence() { 
		new SequenceAction()
		.AddAction(seq => {
			// ブロック群を表示
			fadeInBlocks(() => {
				seq.Next();
			});
		})
		.AddAction(seq => {
			int idx = seq.GetParam<int>();
			// ブロックを移動
			moveblock(repeat => {
				if (repeat) {
					seq.RepeatWithWait(0.1f, idx + 1);
				} else {
					// 移動完了
					seq.Next();
				}
			}, idx);
		})
		.AddAction(seq => {
			int count = seq.GetParam<int>();
			// 背景のブロックを移動
			moveBlockLine(repeat => {
				if (repeat) {
					seq.RepeatWithWait(0.1f, count + 1);
				} else {
					// 移動完了
					seq.Next();
				}
			}, count);
		})
		.AddAction(seq => { 
			StartAnimation();
		})
		.NextWithWait(1.5f);
	}

	private void fadeInBlocks(Action onComplete) {
		setAlphaColor(blockImages, 0);
		LeanTween.value(this.gameObject, val => {
			setAlphaColor(blockImages, val);
		}, 0.0f, 1.0f, 0.6f).setOnComplete(onComplete);
	}

	private void moveblock(Action<bool> onComplete, int idx = 0) { 
		TitleBlock block = animationBlocks[idx];
		RectTransform rt = block.GetComponent<RectTransform>();
		// Duration scales with Manhattan distance at 600 units per second, capped at 0.5, so a
		// 240-unit move takes 0.4 seconds and a 900-unit move takes 0.5.
		float distance = Mathf.Abs(rt.anchoredPosition.x - block.toPosition.x)
									 + Mathf.Abs(rt.anchoredPosition.y - block.toPosition.y);
		float duration = Mathf.Min(distance / 600, 0.5f);
		LeanTween.move(rt, block.toPosition, duration).setOnComplete(() => { 
			if (idx + 1 < animationBlocks.Length) {
				onComplete(true);
			} else {
				// 最後のブロックだったら消す
				LeanTween.scaleX(block.gameObject, 0, 0.18f).setOnComplete(() => {
					// Scale is restored before hiding, so the block is full size when
					// StartAnimation activates it again.
					block.transform.localScale = Vector3.one;
					block.gameObject.SetActive(false);
					staticBlocks.ToList().ForEach(b => {
						b.gameObject.SetActive(false);
					});

					// 移動後のブロックの初期位置
					animationBlocks.ToList().ForEach(b => {
						b.GetComponent<RectTransform>().anchoredPosition = b.FromPosition;
						b.gameObject.SetActive(false);
					});

					onComplete(false);
				});
			}
		});
	}

	private void moveBlockLine(Action<bool> onComplete, int count = 0) {
		// ブロックラインを削除
		for (int idx = blockLineList.Count - 1; idx >= 0; idx--) {
			GameObject blockLine = blockLineList[idx];
			Vector3 localPos = blockLine.transform.localPosition;
			localPos.x += 137;
			if (localPos.x > 685) {
				blockLineList.RemoveAt(idx);
				Destroy(blockLine);
			} else {
				blockLine.transform.localPosition = localPos;
			}
		}

		// ブロックラインを出す
		if ((count + 1) <= 5) {
			GameObject blockLine = Instantiate(blockLinePrefab);
			blockLine.transform.SetParent(blockLineGroup.transform);
			blockLine.transform.localPosition = Vector2.zero;
			blockLine.transform.localScale = Vector3.one;

			Image[] blockImages = blockLine.GetComponentsInChildren<Image>();
			// Each new line is fainter than the last: count 0 gives alpha 1.0, and count 4 gives
			// 55/255.
			float alpha = (255 - count * 50)/255f;
			setAlphaColor(blockImages, alpha);

			blockLineList.Add(blockLine);
		}

		// Lines are added for counts 0 to 4. The last one leaves on its sixth shift at count 10,
		// when the list empties and the step ends.
		bool repeat = blockLineList.Count > 0;
		onComplete(repeat);		
	}

	private void setAlphaColor(Image[] images, float a) { 
		foreach (var image in images) {
			Color color = image.color;
			color.a = a;
			image.color = color;
		}
	}

	private void OnDestroy() { 
		// Cancels every running LeanTween tween, not only this object's.
		LeanTween.cancelAll();
	}
}
