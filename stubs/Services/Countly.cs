/*
 * Stand-in for Countly, an analytics service: it logs its setup.
 */
using UnityEngine;

public class Countly {

	public static readonly Countly Instance = new Countly();

	public void Initialize(string serverUrl, string appKey, bool debug) {
		Debug.Log("Countly: Initialize(" + serverUrl + ", " + appKey + ", " + debug + ")");
	}
}
