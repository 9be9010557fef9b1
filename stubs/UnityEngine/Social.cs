/*
 * Stand-in for the game engine's sign-in service (Social and UnityEngine.SocialPlatforms): sign-in
 * and every report succeed at once and are logged; the leaderboard and achievement screens log what
 * this run has reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {

	public static class Social {
		/// <summary>
		/// Active starts as Local in this stub whatever the build target; in Unity the default
		/// platform depends on the target, for instance Game Center on iOS.
		/// </summary>
		public static ISocialPlatform Active { get; set; } = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }

		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }

		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}

namespace UnityEngine.SocialPlatforms {

	public interface ILocalUser {
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowLeaderboardUI();
		void ShowAchievementsUI();
	}

	// The engine's default platform; other platforms log under their own class name.
	public class Local : ISocialPlatform, ILocalUser {
		private readonly Dictionary<string, long> scores = new Dictionary<string, long>();
		private readonly Dictionary<string, double> achievements = new Dictionary<string, double>();

		public ILocalUser localUser { get { return this; } }

		private void log(string message) {
			Debug.Log("Social (" + GetType().Name + "): " + message);
		}

		public void Authenticate(Action<bool> callback) {
			log("Authenticate: signed in");
			callback(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			scores[board] = score;
			log("ReportScore " + score + " to " + board);
			callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			achievements[achievementID] = progress;
			log("ReportProgress " + achievementID + " " + progress + "%");
			callback(true);
		}

		public void ShowLeaderboardUI() {
			log("ShowLeaderboardUI {" + string.Join(", ", scores.Select(p => p.Key + "=" + p.Value)) + "}");
		}

		public void ShowAchievementsUI() {
			log("ShowAchievementsUI {" + string.Join(", ", achievements.Select(p => p.Key + "=" + p.Value + "%")) + "}");
		}
	}
}
