/*
 * Stand-in for the game engine's UI components (Canvas and UnityEngine.UI). Nothing is drawn: they
 * hold what the scripts set, and a Button runs its listeners when clicked.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Canvas : Behaviour {
		public int sortingOrder { get; set; }
	}
}

namespace UnityEngine.UI {

	public abstract class Graphic : MonoBehaviour {
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic {
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic {
	}

	public class Text : Graphic {
		public string text { get; set; } = "";
	}

	public class Button : MonoBehaviour {

		public class ButtonClickedEvent {
			private readonly List<Action> listeners = new List<Action>();

			public void AddListener(Action call) { listeners.Add(call); }

			public void Invoke() {
				foreach (var call in listeners.ToArray()) {
					call();
				}
			}
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		public bool interactable { get; set; } = true;

		public Image image { get { return GetComponent<Image>(); } }
	}

	public class CanvasScaler : Behaviour {
		public Vector2 referenceResolution { get; set; } = new Vector2(750, 1334);
	}
}
