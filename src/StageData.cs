using System;

/// <summary>
/// One stage of the bundled stage data: the starting board and a shortest solution.
/// </summary>
[Serializable]
public class StageData
{
	//盤面。0は空きセル、それ以外はブロック番号
	public int[,] Table;
	//解答手順。ゴールブロックの最後の移動は含まない
	public MoveLog[] MoveLogs;
}

/// <summary>
/// One move: block number (-1 is the goal block), direction ('t', 'b', 'l' or 'r') and length in
/// cells.
/// </summary>
[Serializable]
public class MoveLog
{
	public int BlockNum;
	public char Direction;
	public int Length;

	public MoveLog(int blockNum, char direction, int length)
	{
		this.BlockNum = blockNum;
		this.Direction = direction;
		this.Length = length;
	}
}
