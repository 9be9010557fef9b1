/*
 * Stand-in for AppsFlyer, the install attribution service: it logs its setup.
 */
using UnityEngine;

public class AppsFlyer {

	public static void setAppID(string appId) {
		Debug.Log("AppsFlyer: setAppID(" + appId + ")");
	}

	public static void init(string devKey) {
		Debug.Log("AppsFlyer: init(" + devKey + ")");
	}
}
