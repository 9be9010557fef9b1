/*
 * Turns pointer down and up calls into three drag streams: a start event, one drag event per frame
 * while the pointer is held, and an end event. Each event carries the press position and the press
 * time, so subscribers can measure total movement or duration.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;

public class PointerListener : MonoBehaviour {

	private bool dragging = false;
	private long startTicks;
	private Vector2 prevPosition;
	private Vector2 startPosition;

	private Subject<DragInfo> dragSubject = new Subject<DragInfo>();
	private Subject<DragInfo> dragStartSubject = new Subject<DragInfo>();
	private Subject<DragInfo> dragEndSubject = new Subject<DragInfo>();

	public IObservable<DragInfo> OnDragObservable { get { return dragSubject.AsObservable(); }}
	public IObservable<DragInfo> OnDragStartObservable { get { return dragStartSubject.AsObservable();}}
	public IObservable<DragInfo> OnDragEndObservable { get { return dragEndSubject.AsObservable();}}

	public void OnPointerDown(BaseEventData data) {
		PointerEventData eventData = data as PointerEventData;
		startPosition = eventData.position;
		prevPosition = eventData.position;

		// DateTime ticks are 100-nanosecond units, so subscribers can compare them with later
		// ticks to get the press duration.
		startTicks = DateTime.Now.Ticks;

		DragInfo info = new DragInfo() {
			FromPosition = prevPosition,
			StartPosition = startPosition,
			StartTicks = startTicks,
		};
		dragStartSubject.OnNext(info);
		dragging = true;
	}

	public void OnPointerUp(BaseEventData data) {
		PointerEventData eventData = data as PointerEventData;
		var info = new DragInfo() {
			FromPosition = prevPosition,
			ToPosition = eventData.position,
			StartPosition = startPosition,
			EndPosition = eventData.position,
			StartTicks = startTicks,
		};
		dragEndSubject.OnNext(info);

		dragging = false;
	}

	void Update() {
		if (dragging) {
			// Each frame reports movement from the previous frame's position to the current mouse
			// position. prevPosition is advanced after emitting, so the next step starts where
			// this one ended.
			var info = new DragInfo() {
				FromPosition = prevPosition,
				ToPosition = Input.mousePosition,
				StartPosition = startPosition,
				StartTicks = startTicks,
			};
			dragSubject.OnNext(info);

			prevPosition = Input.mousePosition;
		}
	}

	/// <summary>
	/// EndPosition is filled only on the end event, and ToPosition stays at zero on the start
	/// event.
	/// </summary>
	public class DragInfo {
		public Vector2 FromPosition;
		public Vector2 ToPosition;
		public Vector2 StartPosition;
		public Vector2 EndPosition;
		public long StartTicks;
	}
}
