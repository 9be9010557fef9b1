/*
 * Defines grid coordinates with value equality, a cell that carries an integer, and the reactive
 * game state that presenters observe and update; for example, a completed block drag increments
 * MoveCount.
 */
using System;
using UniRx;

[Serializable]
public class Cell
{
    //デフォルトのディスプレイサイズ、1のブロックの横幅//参考値として使用中
    public static float Width = 1.82f;
    //デフォルトのディスプレイサイズ、1のブロックの縦幅//参考値として使用中
    public static float Height = 1.82f;

    public int Row;
    public int Col;

    public Cell(int row, int col)
    {
        this.Row = row;
        this.Col = col;
    }

    public override bool Equals(object obj)
    {
        // Routes through the typed overload, so a CellValue equals any Cell with the same Row and
        // Col, whatever its Value.
        if (obj is Cell) { return this.Equals((Cell)obj); }
        return false;
    }

    public bool Equals(Cell cell)
    {
        if (cell == null) { return false; }
        return this.Row == cell.Row && this.Col == cell.Col;
    }

    public override int GetHashCode()
    {
        // The hash uses only Row and Col, so equal cells always hash the same.
        return Row * 100 * Col;
    }
}

[Serializable]
public class CellValue : Cell
{
    /// <summary>
    /// Value takes no part in equality or hashing.
    /// </summary>
    public int Value;
    public CellValue(int row, int col, int val)
        : base(row, col)
    {
        this.Value = val;
    }
}

/// <summary>
/// ゲームのデータを管理する
/// </summary>
[Serializable]
public class GameModel
{
	//移動回数
	public IntReactiveProperty MoveCount = new IntReactiveProperty();
	//モード
	public ReactiveProperty<StageParam.ModeValue> Mode = new ReactiveProperty<StageParam.ModeValue>();
	//難易度
	public ReactiveProperty<StageParam.LevelValue> Level = new ReactiveProperty<StageParam.LevelValue>();
	//ステージ数
	public IntReactiveProperty Stage = new IntReactiveProperty();
	//自分の記録（全体ベストの記録）
	public IntReactiveProperty MyBestCount = new IntReactiveProperty();
	//ステージのベスト記録
	public IntReactiveProperty StageBestCount = new IntReactiveProperty();
}
