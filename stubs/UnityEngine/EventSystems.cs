/*
 * Stand-in for the game engine's event system (UnityEngine.EventSystems): the EventSystem component,
 * the pointer event data and the handler interfaces that the scripts implement.
 */
using System.Collections.Generic;

namespace UnityEngine.EventSystems {

	public class EventSystem : MonoBehaviour {
		private static readonly List<EventSystem> awakened = new List<EventSystem>();

		// The most recently awakened one that is not destroyed.
		public static EventSystem current {
			get {
				awakened.RemoveAll(e => e == null);
				return awakened.Count > 0 ? awakened[awakened.Count - 1] : null;
			}
		}

		void Awake() {
			awakened.Add(this);
		}
	}

	public class BaseEventData {
	}

	public class PointerEventData : BaseEventData {
		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler { }

	public interface IPointerDownHandler : IEventSystemHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler {
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler {
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler {
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler {
		void OnEndDrag(PointerEventData eventData);
	}
}
