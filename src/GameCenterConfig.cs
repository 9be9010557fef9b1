/*
 * Maps the leaderboard and achievement enum values to the string IDs used by the online games
 * service, and switches the Unity social platform to Google Play Games. The two tables are filled
 * once by the static constructor before any static member is first used, so every lookup sees
 * complete tables. Initialize takes no part in the tables; it only configures and activates the
 * Play Games platform.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;

public class GameCenterConfig
{

    /// <summary>
    /// Each leaderboard enum value maps to its service ID string. Indexing with a value that has no
    /// entry throws KeyNotFoundException, so every value that is posted must have a line here.
    /// </summary>
    public static Dictionary<GameCenterManager.LeaderBoards, string> LeaderboardIds;
    /// <summary>
    /// Each achievement enum value maps to its service ID string. There is one entry per mode and
    /// level clear, plus one per star-count threshold. Like the leaderboard table, a missing entry
    /// makes an indexed lookup throw.
    /// </summary>
    public static Dictionary<GameCenterManager.Achievements, string> AchievementIds;

    /// <summary>
    /// Runs once, before the first access to either table or to Initialize. Tables that are built
    /// here cannot be seen half-filled.
    /// </summary>
    static GameCenterConfig()
    {

        LeaderboardIds = new Dictionary<GameCenterManager.LeaderBoards, string>
        {
            {GameCenterManager.LeaderBoards.ClearedStage, "YOUR_LEADERBOARD_ID_CLEARED_STAGE"},
            {GameCenterManager.LeaderBoards.StarCount, "YOUR_LEADERBOARD_ID_STAR_COUNT"},
        };

        AchievementIds = new Dictionary<GameCenterManager.Achievements, string>
        {
            {GameCenterManager.Achievements.Cleared_Begginer_Lv1, "YOUR_ACHIEVEMENT_ID_CLEARED_BEGINNER_LV1"},
            {GameCenterManager.Achievements.Cleared_Begginer_Lv2, "YOUR_ACHIEVEMENT_ID_CLEARED_BEGINNER_LV2"},
            {GameCenterManager.Achievements.Cleared_Begginer_Lv3, "YOUR_ACHIEVEMENT_ID_CLEARED_BEGINNER_LV3"},
            {GameCenterManager.Achievements.Cleared_Begginer_Lv4, "YOUR_ACHIEVEMENT_ID_CLEARED_BEGINNER_LV4"},
            {GameCenterManager.Achievements.Cleared_Begginer_Lv5, "YOUR_ACHIEVEMENT_ID_CLEARED_BEGINNER_LV5"},
            {GameCenterManager.Achievements.Cleared_Expert_Lv1, "YOUR_ACHIEVEMENT_ID_CLEARED_EXPERT_LV1"},
            {GameCenterManager.Achievements.Cleared_Expert_Lv2, "YOUR_ACHIEVEMENT_ID_CLEARED_EXPERT_LV2"},
            {GameCenterManager.Achievements.Cleared_Expert_Lv3, "YOUR_ACHIEVEMENT_ID_CLEARED_EXPERT_LV3"},
            {GameCenterManager.Achievements.Cleared_Expert_Lv4, "YOUR_ACHIEVEMENT_ID_CLEARED_EXPERT_LV4"},
            {GameCenterManager.Achievements.Cleared_Expert_Lv5, "YOUR_ACHIEVEMENT_ID_CLEARED_EXPERT_LV5"},
            {GameCenterManager.Achievements.Cleared_Professional_Lv1, "YOUR_ACHIEVEMENT_ID_CLEARED_PROFESSIONAL_LV1"},
            {GameCenterManager.Achievements.Cleared_Professional_Lv2, "YOUR_ACHIEVEMENT_ID_CLEARED_PROFESSIONAL_LV2"},
            {GameCenterManager.Achievements.Cleared_Professional_Lv3, "YOUR_ACHIEVEMENT_ID_CLEARED_PROFESSIONAL_LV3"},
            {GameCenterManager.Achievements.Cleared_Professional_Lv4, "YOUR_ACHIEVEMENT_ID_CLEARED_PROFESSIONAL_LV4"},
            {GameCenterManager.Achievements.Cleared_Professional_Lv5, "YOUR_ACHIEVEMENT_ID_CLEARED_PROFESSIONAL_LV5"},
            {GameCenterManager.Achievements.Cleared_Master_Lv1, "YOUR_ACHIEVEMENT_ID_CLEARED_MASTER_LV1"},
            {GameCenterManager.Achievements.Cleared_Master_Lv2, "YOUR_ACHIEVEMENT_ID_CLEARED_MASTER_LV2"},
            {GameCenterManager.Achievements.Cleared_Master_Lv3, "YOUR_ACHIEVEMENT_ID_CLEARED_MASTER_LV3"},
            {GameCenterManager.Achievements.Cleared_Master_Lv4, "YOUR_ACHIEVEMENT_ID_CLEARED_MASTER_LV4"},
            {GameCenterManager.Achievements.Cleared_Master_Lv5, "YOUR_ACHIEVEMENT_ID_CLEARED_MASTER_LV5"},

            {GameCenterManager.Achievements.Star_1, "YOUR_ACHIEVEMENT_ID_STAR_1"},
            {GameCenterManager.Achievements.Star_10, "YOUR_ACHIEVEMENT_ID_STAR_10"},
            {GameCenterManager.Achievements.Star_50, "YOUR_ACHIEVEMENT_ID_STAR_50"},
            {GameCenterManager.Achievements.Star_100, "YOUR_ACHIEVEMENT_ID_STAR_100"},
            {GameCenterManager.Achievements.Star_300, "YOUR_ACHIEVEMENT_ID_STAR_300"},
            {GameCenterManager.Achievements.Star_500, "YOUR_ACHIEVEMENT_ID_STAR_500"},
            {GameCenterManager.Achievements.Star_1000, "YOUR_ACHIEVEMENT_ID_STAR_1000"},
            {GameCenterManager.Achievements.Star_2000, "YOUR_ACHIEVEMENT_ID_STAR_2000"},
            {GameCenterManager.Achievements.Star_4000, "YOUR_ACHIEVEMENT_ID_STAR_4000"},
            {GameCenterManager.Achievements.Star_6000, "YOUR_ACHIEVEMENT_ID_STAR_6000"},
        };
    }

    /// <summary>
    /// Activates the Play Games platform built from a default client configuration. No extra
    /// options are set on the builder.
    /// </summary>
    public static void Initialize()
    {
        // Select the Google Play Games platform as our social platform implementation
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config =
            new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
        // The configuration is installed before Activate, so the platform that becomes active is
        // built with it.
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        // From here on, Unity's Social API calls go through Play Games.
        GooglePlayGames.PlayGamesPlatform.Activate();
    }
}
