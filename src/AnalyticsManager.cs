/*
 * Sends Unity Analytics custom events for screen views, stage play and the answers to prompts.
 * Each method builds a string-to-object dictionary of parameters and passes it, with a fixed event
 * name, to Analytics.CustomEvent. The stage events start from the mode, level and stage entries
 * that stageData builds; the clear and exit events then add counts and time to that same
 * dictionary. No state is kept between calls.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

/// <summary>
/// 解析イベントの送信
/// </summary>
public class AnalyticsManager {

	public static void ViewScreen(string screenName) {
		Analytics.CustomEvent("view_screen", new Dictionary<string, object> {{"screen", screenName}});
	}

	public static void PlayStage(int mode, int level, int stage) {
		Analytics.CustomEvent("play_stage", stageData(mode, level, stage));
	}

	public static void ClearStage(int mode, int level, int stage, int moveCount, int starCount, int resetCount, int undoCount, float time) {
		// A fresh dictionary is built for each call, so the extra keys added below only ever go
		// into this one event.
		var data = stageData(mode, level, stage);
		data["move_count"] = moveCount;
		data["star_count"] = starCount;
		data["reset_count"] = resetCount;
		data["undo_count"] = undoCount;
		data["time"] = time;
		Analytics.CustomEvent("clear_stage", data);
	}

	public static void ExitStage(int mode, int level, int stage, int resetCount, int undoCount, float time) {
		var data = stageData(mode, level, stage);
		data["reset_count"] = resetCount;
		data["undo_count"] = undoCount;
		data["time"] = time;
		Analytics.CustomEvent("exit_stage", data);
	}

	public static void UseHint(int mode, int level, int stage) {
		Analytics.CustomEvent("use_hint", stageData(mode, level, stage));
	}

	public static void NextModeConfirm(int mode, bool accepted) {
		Analytics.CustomEvent("next_mode_confirm", new Dictionary<string, object> {{"mode", mode}, {"accepted", accepted}});
	}

	public static void NotificationConfirm(bool accepted) {
		Analytics.CustomEvent("notification_confirm", new Dictionary<string, object> {{"accepted", accepted}});
	}

	public static void Review(string label) {
		Analytics.CustomEvent("review", new Dictionary<string, object> {{"label", label}});
	}

	/// <summary>
	/// The ints are boxed into a new dictionary, so callers can add keys without touching any other
	/// event's data.
	/// </summary>
	private static Dictionary<string, object> stageData(int mode, int level, int stage) {
		return new Dictionary<string, object> {{"mode", mode}, {"level", level}, {"stage", stage}};
	}
}
