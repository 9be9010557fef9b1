/*
 * Removes its own GameObject as soon as it wakes, so anything carrying this component never stays
 * in the scene.
 */
using UnityEngine;

public class DebugItem : MonoBehaviour {

	void Awake () {
        Destroy(gameObject);
	}

}
