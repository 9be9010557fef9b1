/// <summary>
/// DataSerializerの保存キー
/// </summary>
public enum DataKeys {
	/// <summary>
	/// Members become storage keys by their ToString names, so renaming one changes its key.
	/// </summary>
	StageDataDict,
	StageStatusDict,
	BestMoveCountDict,
	ReportedRankingDict,
	ReportedAchievementDict,
	RecentPlayMode,
	UnlockModeDict,
	NotificationSet,
	NotificationLaunchCount,
	ReviewVersion
}
