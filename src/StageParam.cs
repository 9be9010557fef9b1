/*
 * Carries one stage's mode, level, number and play results between scenes, and reads saved stage
 * statuses to tell whether a stage is open and how many stages were cleared or stars earned.
 * Statuses are stored under StageStatusDict, nested by mode, then level, then stage; sumStatus
 * fetches the subtree for the keys it is given, and sum walks that subtree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// シーン間で受け渡すステージのパラメータ
/// </summary>
public class StageParam {

	public enum ModeValue {
		/// <summary>
		/// Numbering from 1 makes mode - 1 both the previous mode and the zero-based panel index.
		/// </summary>
		Beginner = 1,
		Expert,
		Professional,
		Master
	}

	public enum LevelValue {
		Level_1 = 1,
		Level_2,
		Level_3,
		Level_4,
		Level_5
	}

	// 記録のないステージはLOCKED(0)
	public enum StageStatus {
		LOCKED = 0,
		OPEN,
		STAR1,
		STAR2,
		STAR3
	}

	// モードの表示名
	public static readonly Dictionary<ModeValue, string> ModeNames = new Dictionary<ModeValue, string> {
		{ModeValue.Beginner, "Beginner"},
		{ModeValue.Expert, "Expert"},
		{ModeValue.Professional, "Professional"},
		{ModeValue.Master, "Master"}
	};

	public ModeValue Mode;
	public LevelValue Level;
	public int Stage;
	public float StartTime;
	public int ResetCount;
	public int UndoCount;
	public Action Callback;
	public int MoveCount;
	public int MyBestCount;
	public int StageBestCount;
	public int StarCount;
	public StageStatus BeforeStatus;

	public static StageStatus GetStageStatus(ModeValue mode, LevelValue level, int stage) {
		var key = DataKeys.StageStatusDict.ToString();
		if (DataUtils.ExistsData(key, mode, level, stage)) {
			return DataUtils.GetData<StageStatus>(key, mode, level, stage);
		}
		// 各レベルの最初の3ステージは最初から遊べる
		return stage <= 3 ? StageStatus.OPEN : StageStatus.LOCKED;
	}

	// 星のついたステージ数
	public static int GetClearedCount() {
		return sumStatus(false);
	}

	public static int GetClearedCount(ModeValue mode) {
		return sumStatus(false, mode);
	}

	public static int GetClearedCount(ModeValue mode, LevelValue level) {
		return sumStatus(false, mode, level);
	}

	// 獲得した星の総数
	public static int GetStarCount() {
		return sumStatus(true);
	}

	// 次のステージ
	public StageParam Next() {
		// Only mode, level and stage carry over; the counts, times and callback start fresh.
		return new StageParam {Mode = Mode, Level = Level, Stage = Stage + 1};
	}

	// 保存されたステージ状態(mode -> level -> stage)を辿って、クリア数か星の数を数える
	private static int sumStatus(bool stars, params object[] keys) {
		return sum(DataUtils.GetData<object>(DataKeys.StageStatusDict.ToString(), keys), stars);
	}

	private static int sum(object node, bool stars) {
		// Only Dictionary<object, object> nodes are treated as branches; any other value is cast
		// as a status.
		var dict = node as Dictionary<object, object>;
		if (dict != null) return dict.Values.Sum(v => sum(v, stars));
		// Missing nodes and the statuses below STAR1 (LOCKED and OPEN) count 0.
		if (node == null || (StageStatus)node < StageStatus.STAR1) return 0;
		// STAR1, STAR2 and STAR3 give 1, 2 and 3 stars, and each one counts as one cleared stage:
		// a level holding one STAR3 stage and one STAR1 stage gives 4 stars, or 2 cleared.
		return stars ? (StageStatus)node - StageStatus.STAR1 + 1 : 1;
	}
}
