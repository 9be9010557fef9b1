/*
 * Takes a screenshot of a screen rectangle and writes it to a file as PNG. Each call creates a
 * hidden GameObject with ScreenshotBehaviour, which waits for the end of the frame, copies the
 * pixels, saves them, calls onComplete and destroys itself.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class ScreenshotManager {
	public static void TakeCapture(string filePath, Action onComplete = null) {
		// Captures the whole screen.
		TakeCapture(filePath, new Rect(0, 0, Screen.width, Screen.height), onComplete);
	}
	
	public static void TakeCapture(string filePath, Rect rect, Action onComplete = null) {
		var gameObject = new GameObject();
		var behaviour = gameObject.AddComponent<ScreenshotBehaviour>();
		
		behaviour.Rect = rect;
		behaviour.FilePath = filePath;
		behaviour.OnComplete = onComplete;
	}
	
	#region MonoBehaviour Class
	
	class ScreenshotBehaviour : MonoBehaviour {
		public Action OnComplete;
		
		public Rect Rect;
		
		public string FilePath;
		
		void Start() {
			// The object survives scene loads, so a capture started just before a scene change
			// still finishes.
			DontDestroyOnLoad(gameObject);
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			StartCoroutine(takeCapture());
		}
		
		IEnumerator takeCapture() {
			var tex = new Texture2D(Mathf.RoundToInt(Rect.width), Mathf.RoundToInt(Rect.height), TextureFormat.RGB24, false);
			// ReadPixels has to wait until the frame has finished rendering.
			yield return new WaitForEndOfFrame();
			
			// The texture size is the rounded rect size, so a fractional rect reads into a texture
			// of rounded dimensions.
			tex.ReadPixels(Rect, 0, 0);
			tex.Apply();
			
			byte[] pngData = tex.EncodeToPNG();
			File.WriteAllBytes(FilePath, pngData);
			
			if(OnComplete != null) {
				OnComplete();
			}
			// The callback runs before the texture and helper object are destroyed.
			Destroy(tex);
			Destroy(this.gameObject);
		}
	}
	
	#endregion
}
