/*
 * Stand-in for the game's native utility plugin: the screen height and the app's version.
 */
using UnityEngine;

public class NativeUtilsPlugin {

	public static int GetHeight() {
		return Screen.height;
	}

	public static string GetVersionName() {
		return Application.version;
	}
}
