/*
 * Stand-in for the game engine's analytics service (UnityEngine.Analytics): events are logged, not
 * sent.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics {

	public enum AnalyticsResult {
		Ok,
	}

	public static class Analytics {
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Debug.Log("Analytics: " + customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
