/*
 * Runs a list of callbacks one at a time. Each callback receives the sequence and moves it on by
 * calling Next, or runs itself again with Repeat and a parameter that it reads back through
 * GetParam. index starts at -1, so the first Next runs the first action; once index is past the
 * end, calls do nothing. The wait variants delay their call with a coroutine on a shared helper
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 処理を順番に実行する。各処理がNext()を呼ぶと次へ進み、Repeat()で同じ処理をパラメータ付きでやり直す
/// </summary>
public class SequenceAction {

	private static SequenceBehaviour behaviour;

	private List<Action<SequenceAction>> actions = new List<Action<SequenceAction>>();

	private int index = -1;

	private object param;

	public SequenceAction AddAction(Action<SequenceAction> action) {
		actions.Add(action);
		return this;
	}

	public void Next() {
		index++;
		// Cleared so that the next action never sees the previous action's Repeat parameter.
		param = null;
		invoke();
	}

	public void NextWithWait(float seconds) {
		wait(seconds, Next);
	}

	public void Repeat(object param) {
		this.param = param;
		invoke();
	}

	public void RepeatWithWait(float seconds, object param) {
		wait(seconds, () => Repeat(param));
	}

	// Repeatで渡されたパラメータ。なければdefault
	public T GetParam<T>() {
		return param is T ? (T)param : default(T);
	}

	private void invoke() {
		if (index < actions.Count) {
			actions[index](this);
		}
	}

	// 待ち時間は今のシーンのオブジェクトのコルーチンで数える。シーンが切り替わると待ちも終わる
	private static void wait(float seconds, Action action) {
		if (behaviour == null) {
			var go = new GameObject("~SequenceAction");
			behaviour = go.AddComponent<SequenceBehaviour>();
		}
		behaviour.StartCoroutine(waitAndInvoke(seconds, action));
	}

	private static IEnumerator waitAndInvoke(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	#region MonoBehaviour Class

	class SequenceBehaviour : MonoBehaviour {
	}

	#endregion
}
