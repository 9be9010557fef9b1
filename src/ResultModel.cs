using UniRx;
using System;

/**
 * ゲーム結果Model
 */
[Serializable]
public class ResultModel {
  // 挑戦前のステージ状態
  public StageParam.StageStatus BeforeStatus;

  // ステージモード
  public ReactiveProperty<StageParam.ModeValue> Mode = new ReactiveProperty<StageParam.ModeValue>();

  // ステージ難易度
  public ReactiveProperty<StageParam.LevelValue> Level = new ReactiveProperty<StageParam.LevelValue>();

  // ステージ番号
  public IntReactiveProperty Stage = new IntReactiveProperty();

  // 手数
  public IntReactiveProperty MoveCount = new IntReactiveProperty();

  // ステージ最高記録手数
  public IntReactiveProperty StageBestCount = new IntReactiveProperty();

  // ユーザー最高記録手数
  public IntReactiveProperty MyBestCount = new IntReactiveProperty();

  // 獲得スターの数
  public IntReactiveProperty StarCount = new IntReactiveProperty();
}
