/*
 * Plays the Select sound effect whenever the Button on the same GameObject is clicked, but only
 * while the button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class SEButton : MonoBehaviour {

    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            if (button.interactable)
            {
                AudioManager.PlaySE(AudioManager.SE.Select);
            }
        });
    }
	
}
