/*
 * Stand-in for SocialConnector, the phone's share sheet: it logs what would be shared.
 */
using System.IO;
using UnityEngine;

public class SocialConnector {

	public static void Share(string text, string url, string textureUrl) {
		Debug.Log("SocialConnector: Share message=" + text + " url=" + url + " image=" + textureUrl + (File.Exists(textureUrl) ? " (exists)" : " (missing)"));
	}
}
