/*
 * Turns mouse-collider input (Draggable2D) or EventSystem pointer input (DraggableUI) into the
 * same start, move and end drag events. The shared base class tracks the position at drag start,
 * the last position and the start time, and publishes a DragInfo for each step on three UniRx
 * streams.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

using UniRx;

public class Draggable2D : Draggable
{

    /// <summary>
    /// Polls the mouse button each frame and ends the drag once the button has been released.
    /// Without this, a drag never finishes.
    /// </summary>
    void Update()
    {
        if (dragging && !Input.GetMouseButton(0))
        {
            EndDrag(Input.mousePosition);
        }
    }

    /// <summary>
    /// OnMouseDown and OnMouseDrag only fire for objects that have a collider.
    /// </summary>
    void OnMouseDown()
    {
        StartDrag(Input.mousePosition);
    }

    void OnMouseDrag()
    {
        Drag(Input.mousePosition);
    }
}

public class DraggableUI : Draggable, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public void OnBeginDrag(PointerEventData data)
    {
        StartDrag(data.position);
    }

    public void OnDrag(PointerEventData data)
    {
        Drag(data.position);
    }

    public void OnEndDrag(PointerEventData data)
    {
        EndDrag(data.position);
    }
}

/// <summary>
/// UIとそれ以外の部分(ex:エフェクト)でドラッグの挙動を共通化したい、ということでスーパークラスに切り出し
/// </summary>
public abstract class Draggable : MonoBehaviour
{
    /// <summary>
    /// Drag-start events leave ToPosition at zero. Only move and end events fill it.
    /// </summary>
    public class DragInfo
    {
        public Vector2 FromPosition;
        public Vector2 ToPosition;
        public Vector2 StartPosition;
        public long StartTicks;
    }

    public Draggable()
    {
        this.dragSubject = new Subject<DragInfo>();
        this.dragStartSubject = new Subject<DragInfo>();
        this.dragEndSubject = new Subject<DragInfo>();
    }

    // Lock中はドラッグイベントを出さない
    // なんらかの演出向けのもの
    public bool Lock;

    protected bool dragging;
    private long startTicks;
    private Vector2 prevPosition;
    private Vector2 startPosition;

    private Subject<DragInfo> dragSubject;
    private Subject<DragInfo> dragStartSubject;
    private Subject<DragInfo> dragEndSubject;

    /// <summary>
    /// AsObservable lets outside code subscribe but not push events into the subjects.
    /// </summary>
    public IObservable<DragInfo> OnDragObservable { get { return dragSubject.AsObservable(); } }
    public IObservable<DragInfo> OnDragStartObservable { get { return dragStartSubject.AsObservable(); } }
    public IObservable<DragInfo> OnDragEndObservable { get { return dragEndSubject.AsObservable(); } }

    protected void StartDrag(Vector2 pos)
    {

        if (Lock)
        {
            return;
        }

        this.startPosition = pos;
        this.prevPosition = pos;
        // DateTime ticks are 100 ns units. For example, a difference of 5,000,000 ticks from
        // StartTicks means 0.5 s have passed.
        this.startTicks = System.DateTime.Now.Ticks;

        var dragInfo = new DragInfo()
        {
            FromPosition = prevPosition,
            StartPosition = startPosition,
            StartTicks = startTicks
        };
        dragStartSubject.OnNext(dragInfo);

        // Set after the start event is sent, so subscribers run while dragging is still false.
        dragging = true;
    }

    protected void Drag(Vector2 pos)
    {
        if (Lock)
        {
            return;
        }

        // Moves with no started drag are ignored. That includes moves after a start that Lock
        // blocked.
        if (!dragging)
        {
            return;
        }
        var dragInfo = new DragInfo()
        {
            FromPosition = prevPosition,
            ToPosition = pos,
            StartPosition = startPosition,
            StartTicks = startTicks
        };
        dragSubject.OnNext(dragInfo);
        // Updated after sending, so each event covers one step. For example, a start at (0,0),
        // then a move to (5,0), then a move to (8,0) sends From(0,0)→To(5,0) and then
        // From(5,0)→To(8,0).
        prevPosition = pos;
    }

    protected void EndDrag(Vector2 pos)
    {
        // If Lock is turned on mid-drag, the end is ignored and dragging stays true until a later
        // EndDrag arrives with Lock off.
        if (Lock)
        {
            return;
        }

        if (!dragging)
        {
            return;
        }

        var dragInfo = new DragInfo()
        {
            FromPosition = prevPosition,
            ToPosition = pos,
            StartPosition = startPosition,
            StartTicks = startTicks
        };
        dragEndSubject.OnNext(dragInfo);

        dragging = false;
    }
}
