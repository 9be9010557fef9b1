/*
 * Signs the player in through Unity's Social API, sends leaderboard scores and achievement
 * progress, and opens the platform leaderboard and achievement screens. Each leaderboard and
 * achievement keeps its last successfully sent value in DataSerializer, and a report is skipped
 * only when the new value is lower than that. The Show methods log in first when needed, and open
 * the screen only if that login succeeds. ReportAllScores and ReportAllAchievements build their
 * values from StageParam totals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterManager {
	// スコアのカテゴリ(LeaderBoard)
	public enum LeaderBoards
	{
		ClearedStage,	// クリアしたステージ
		StarCount,		// 最高星数
	}
	
	/// <summary>
	/// Achievementのカテゴリ
	/// </summary>
	public enum AchievementType
	{
		StarCount,		// 星の数
		ClearedStage,	// 指定のステージをクリアした数
	}
	
	// 実績(Achievement)
	public enum Achievements
	{
		/// <summary>
		/// Every member here needs an entry in achievementCheckValues, or ReportAllAchievements
		/// throws KeyNotFoundException on it.
		/// </summary>
		Star_1,
		Star_10,
		Star_50,
		Star_100,
		Star_300,
		Star_500,
		Star_1000,
		Star_2000,
		Star_4000,
		Star_6000,

		Cleared_Begginer_Lv1,
		Cleared_Begginer_Lv2,
		Cleared_Begginer_Lv3,
		Cleared_Begginer_Lv4,
		Cleared_Begginer_Lv5,
		Cleared_Expert_Lv1,
		Cleared_Expert_Lv2,
		Cleared_Expert_Lv3,
		Cleared_Expert_Lv4,
		Cleared_Expert_Lv5,
		Cleared_Professional_Lv1,
		Cleared_Professional_Lv2,
		Cleared_Professional_Lv3,
		Cleared_Professional_Lv4,
		Cleared_Professional_Lv5,
		Cleared_Master_Lv1,
		Cleared_Master_Lv2,
		Cleared_Master_Lv3,
		Cleared_Master_Lv4,
		Cleared_Master_Lv5,
	}

	/// <summary>
	/// Achievementのチェックに必要なパラメータ
	/// </summary>
	static readonly Dictionary<Achievements, object[]> achievementCheckValues = new Dictionary<Achievements, object[]>() {
		// 星の数　> CheckType, N
		{Achievements.Star_1, new object[]{AchievementType.StarCount, 1}},
		{Achievements.Star_10, new object[]{AchievementType.StarCount, 10}},
		{Achievements.Star_50, new object[]{AchievementType.StarCount, 50}},
		{Achievements.Star_100, new object[]{AchievementType.StarCount, 100}},
		{Achievements.Star_300, new object[]{AchievementType.StarCount, 300}},
		{Achievements.Star_500, new object[]{AchievementType.StarCount, 500}},
		{Achievements.Star_1000, new object[]{AchievementType.StarCount, 1000}},
		{Achievements.Star_2000, new object[]{AchievementType.StarCount, 2000}},
		{Achievements.Star_4000, new object[]{AchievementType.StarCount, 4000}},
		{Achievements.Star_6000, new object[]{AchievementType.StarCount, 6000}},

		// クリアしたステージ　> CheckType, ModeValue, LevelValue
		{Achievements.Cleared_Begginer_Lv1, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Beginner, StageParam.LevelValue.Level_1}},
		{Achievements.Cleared_Begginer_Lv2, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Beginner, StageParam.LevelValue.Level_2}},
		{Achievements.Cleared_Begginer_Lv3, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Beginner, StageParam.LevelValue.Level_3}},
		{Achievements.Cleared_Begginer_Lv4, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Beginner, StageParam.LevelValue.Level_4}},
		{Achievements.Cleared_Begginer_Lv5, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Beginner, StageParam.LevelValue.Level_5}},
		{Achievements.Cleared_Expert_Lv1, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Expert, StageParam.LevelValue.Level_1}},
		{Achievements.Cleared_Expert_Lv2, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Expert, StageParam.LevelValue.Level_2}},
		{Achievements.Cleared_Expert_Lv3, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Expert, StageParam.LevelValue.Level_3}},
		{Achievements.Cleared_Expert_Lv4, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Expert, StageParam.LevelValue.Level_4}},
		{Achievements.Cleared_Expert_Lv5, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Expert, StageParam.LevelValue.Level_5}},
		{Achievements.Cleared_Professional_Lv1, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Professional, StageParam.LevelValue.Level_1}},
		{Achievements.Cleared_Professional_Lv2, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Professional, StageParam.LevelValue.Level_2}},
		{Achievements.Cleared_Professional_Lv3, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Professional, StageParam.LevelValue.Level_3}},
		{Achievements.Cleared_Professional_Lv4, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Professional, StageParam.LevelValue.Level_4}},
		{Achievements.Cleared_Professional_Lv5, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Professional, StageParam.LevelValue.Level_5}},
		{Achievements.Cleared_Master_Lv1, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Master, StageParam.LevelValue.Level_1}},
		{Achievements.Cleared_Master_Lv2, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Master, StageParam.LevelValue.Level_2}},
		{Achievements.Cleared_Master_Lv3, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Master, StageParam.LevelValue.Level_3}},
		{Achievements.Cleared_Master_Lv4, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Master, StageParam.LevelValue.Level_4}},
		{Achievements.Cleared_Master_Lv5, new object[]{AchievementType.ClearedStage, StageParam.ModeValue.Master, StageParam.LevelValue.Level_5}},
	};
	
	/// <summary>
	/// Set only by the Authenticate callback, so it becomes false again after a failed attempt.
	/// </summary>
	public static bool Logined = false;
	/// <summary>
	/// Stops a second Authenticate from starting while one is running; the second caller's
	/// onComplete is then dropped.
	/// </summary>
	static bool loginExecuting = false;
	
	public static void Login(Action onComplete = null) {
		// Runs on every call, even one that returns early because a login is already in progress.
		GameCenterConfig.Initialize();
		if(loginExecuting) {
			return;
		}
		loginExecuting = true;
		// onComplete runs only on success; on failure nothing is called back.
		Social.localUser.Authenticate((success) => {
			loginExecuting = false;
			Logined = success;
			if(success && onComplete != null) {
				onComplete();
			}
		});
	}
	
	public static void ReportAllScores() {
		// Both totals are sent on every call, and ReportScore drops either one that is below its
		// saved value.
		ReportScore(LeaderBoards.ClearedStage, StageParam.GetClearedCount());
		ReportScore(LeaderBoards.StarCount, StageParam.GetStarCount());
	}
	
	public static void ReportScore(LeaderBoards leaderBoard, long score) {
		long reportedRankingScore = getReportedRankingScore(leaderBoard);	// 記録済みのスコア
		// Only a strictly lower score is skipped: with 20 saved, a score of 20 is sent again.
		if(score < reportedRankingScore) {
			return;
		}
		
		// The score is saved only in the success callback, so a failed send is tried again on the
		// next call.
		Social.ReportScore(score, GameCenterConfig.LeaderboardIds[leaderBoard], (success) => {
			if(success) {
				saveReportedRankingScore(leaderBoard, score);
			} else {
				// failed
			}
		});
	}
	
	public static void ReportAllAchievements() {
		// Goes through every achievement, including ones already reported; ReportAchievement drops
		// any whose new progress is below the saved progress.
		foreach(Achievements achievement in Enum.GetValues(typeof(Achievements))) {
			object[] checkValue = achievementCheckValues[achievement];
			AchievementType checkType = (AchievementType)checkValue[0];
			switch(checkType) {
			case AchievementType.ClearedStage:
				StageParam.ModeValue mv = (StageParam.ModeValue)checkValue[1];
				StageParam.LevelValue lv = (StageParam.LevelValue)checkValue[2];
				int clearedCount = StageParam.GetClearedCount(mv, lv);
				
				// A clear achievement counts only when at least 100 stages of its mode and level
				// are cleared; it is then reported at the default progress of 100.
				if(clearedCount >= 100) {
					ReportAchievement(achievement);
				}
				break;
			case AchievementType.StarCount:
				// The threshold is stored as a boxed int, so this cast must stay an int cast.
				int thresholdCount = (int)checkValue[1];
				
				// With 75 stars, Star_1, Star_10 and Star_50 pass and Star_100 does not.
				int currentCount = StageParam.GetStarCount();
				if(currentCount >= thresholdCount) {
					ReportAchievement(achievement);
				}
				break;
			}
		}
	}
	
	public static void ReportAchievement(Achievements achievement, double progress = 100) {
		double reportedAchievementProgress = getReportedAchievementProgress(achievement);	// 記録済みの進捗
		// A stored 100 does not block a new 100, so completed achievements are sent again each
		// time.
		if(progress < reportedAchievementProgress) {
			return;
		}
		
		// The id comes from GameCenterConfig.AchievementIds, so every achievement needs an id
		// there.
		string aid = GameCenterConfig.AchievementIds[achievement];
		Social.ReportProgress(aid, progress, (success) => {
			if(success) {
				saveReportedAchievementProgress(achievement, progress);
			} else {
				// failed
			}
		});
	}
	
	public static void ShowRanking() {
		// When not logged in, a login already running makes this call do nothing, and a failed
		// login leaves the leaderboard unopened.
		if(!Logined) {
			if(loginExecuting) {
				return;
			}
			Login(() => {
				Social.ShowLeaderboardUI();
			});
			return;
		}
		Social.ShowLeaderboardUI();
	}
	
	public static void ShowAchievement() {
		// Works the same way as ShowRanking, but opens the achievements screen.
		if(!Logined) {
			if(loginExecuting) {
				return;
			}
			Login(() => {
				Social.ShowAchievementsUI();
			});
			return;
		}
		Social.ShowAchievementsUI();
	}
	
	static long getReportedRankingScore(LeaderBoards leaderBoard) {
		// A missing dictionary or key gives 0, so the first report of any score of 0 or more is
		// sent.
		var reportedRankingDict = DataSerializer.GetData<Dictionary<LeaderBoards, long>>(DataKeys.ReportedRankingDict.ToString());
		if(reportedRankingDict == null || !reportedRankingDict.ContainsKey(leaderBoard)) {
			return 0;
		}
		return reportedRankingDict[leaderBoard];
	}
	
	static void saveReportedRankingScore(LeaderBoards leaderBoard, long score) {
		var reportedRankingDict = DataSerializer.GetData<Dictionary<LeaderBoards, long>>(DataKeys.ReportedRankingDict.ToString());
		if(reportedRankingDict == null) {
			reportedRankingDict = new Dictionary<LeaderBoards, long>();
		}
		
		// The saved dictionary is read again here, so the stored value only goes up and a late
		// callback carrying a lower score cannot overwrite a higher one.
		if(reportedRankingDict.ContainsKey(leaderBoard) && reportedRankingDict[leaderBoard] >= score) {
			return;	// 記録済みスコアより大きい場合のみ記録する
		}
		
		reportedRankingDict[leaderBoard] = score;
		DataSerializer.SetData(DataKeys.ReportedRankingDict.ToString(), reportedRankingDict, false);
	}
	
	static double getReportedAchievementProgress(Achievements achievement) {
		var reportedAchievementDict = DataSerializer.GetData<Dictionary<Achievements, double>>(DataKeys.ReportedAchievementDict.ToString());
		// Returns 0 when nothing is saved, so any first progress of 0 or more is sent.
		if(reportedAchievementDict == null || !reportedAchievementDict.ContainsKey(achievement)) {
			return 0;
		}
		return reportedAchievementDict[achievement];
	}
	
	static void saveReportedAchievementProgress(Achievements achievement, double progress) {
		var reportedAchievementDict = DataSerializer.GetData<Dictionary<Achievements, double>>(DataKeys.ReportedAchievementDict.ToString());
		if(reportedAchievementDict == null) {
			reportedAchievementDict = new Dictionary<Achievements, double>();
		}
		
		// Keeps the highest progress seen, as saveReportedRankingScore does for scores.
		if(reportedAchievementDict.ContainsKey(achievement) && reportedAchievementDict[achievement] >= progress) {
			return;	// 記録済みの進捗より大きい場合のみ記録する
		}
		
		reportedAchievementDict[achievement] = progress;
		DataSerializer.SetData(DataKeys.ReportedAchievementDict.ToString(), reportedAchievementDict, false);
	}
}
