/*
 * Stand-in for OneSignal, the push message service: it logs its setup.
 */
using UnityEngine;

public class OneSignal {

	public enum LOG_LEVEL {
		NONE,
	}

	public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) {
		Debug.Log("OneSignal: SetLogLevel(" + logLevel + ", " + visualLevel + ")");
	}

	public static void Init(string appId, string googleProjectNumber = null) {
		Debug.Log("OneSignal: Init(" + appId + (googleProjectNumber != null ? ", " + googleProjectNumber : "") + ")");
	}
}
