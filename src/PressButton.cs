/*
 * Shifts every RectTransform beneath this object down a fixed amount on pointer down and back on
 * pointer up, only while the Button cached in Awake is interactable.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PressButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Subtracted on press and added on release, so a matched pair returns each child to its start.
	/// </summary>
	private const float moveY = 10;
	private Button button;

	private void Awake() {
		button = GetComponent<Button>();
	}
	
	public void OnPointerDown(PointerEventData eventData) {
		if (!button.interactable) return;

		GetComponentsInChildren<RectTransform>().ToList().ForEach(rt => {
			// GetComponentsInChildren includes this object's own RectTransform, so skipping it
			// moves only the contents.
			if (rt != GetComponent<RectTransform>()) {
				var anchoredPosition = rt.anchoredPosition;
				anchoredPosition.y -= moveY;
				rt.anchoredPosition = anchoredPosition;
			}
		});
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (!button.interactable) return;
		
		GetComponentsInChildren<RectTransform>().ToList().ForEach(rt => {
			if (rt != GetComponent<RectTransform>()) {
				var anchoredPosition = rt.anchoredPosition;
				anchoredPosition.y += moveY;
				rt.anchoredPosition = anchoredPosition;
			}
		});
	}
}
