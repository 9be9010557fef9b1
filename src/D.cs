/*
 * Logging wrappers whose calls, argument evaluation included, are dropped from builds where
 * neither DEVELOPMENT_BUILD nor UNITY_EDITOR is defined.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class D {

	[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
	public static void Log(object log)
	{
		Debug.Log(log);
	}

	[Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
	public static void LogError(object log)
	{
		Debug.LogError(log);
	}
}
