/*
 * Records a title block's starting anchored position and holds its target position.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleBlock : MonoBehaviour {

	public Vector2 FromPosition;
	public Vector2 toPosition;
	public bool IsPlayer = false;

	void Awake() {
		FromPosition = GetComponent<RectTransform>().anchoredPosition;
	}
}
