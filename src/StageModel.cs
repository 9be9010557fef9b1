/*
 * Board occupancy for a Rows×Cols grid (6×6 by default), laid out around the origin, where each
 * cell holds a block number and 0 means empty. It converts cells to world centres and positions
 * back to cells, and it checks, writes and clears block placement. The table is sized only when
 * InitTable runs, so changing Rows or Cols requires calling it again.
 */
using UnityEngine;
using System;
using UniRx;

[Serializable]
public class StageModel {

	public GameModel GameModel;

	public int[,] Table;

	public int Rows = 6;
	public int Cols = 6;

	public StageModel() {
		InitTable();
	}

	public void InitTable() {
		Table = new int[Rows, Cols];
	}

	public int CenterRow {
		// Gives the middle row rounded down, e.g. 6 rows give (int)2.5 = 2.
		get { return (int)((Rows - 1) * .5f); }
	}

	public Cell GoalCell {
		get {
			// With a 6×6 board the goal is cell (2, 4): the centre row, second-to-last column.
			return new Cell(CenterRow, (Cols - 2));
		}
	}

	public Vector2 GoalAfterPosition {
		get {
			return GetPosition(GoalCell) + new Vector2(Cell.Width * 3, 0); // 3=disappearTileNum
		}
	}

	public Rect Rect {
		get {
			return new Rect() {size = new Vector2 (Cols * Cell.Width, Rows * Cell.Height), center = Vector2.zero};
		}
	}

	public Vector2 GetPosition(Cell cell) {
		if (cell.Row < 0 || cell.Row >= Rows || cell.Col < 0 || cell.Col >= Cols) {
			return Vector2.zero;
		}

		// Rows count down from the top edge, so cell (0,0) centres at xMin + W/2, yMax - H/2.
		var x = Rect.xMin + cell.Col * Cell.Width + Cell.Width * .50f;
		var y = Rect.yMax - cell.Row * Cell.Height - Cell.Height * .50f;

		return new Vector2(x, y);
	}

	public Cell GetCell(Vector2 position) {
		// Inverse of GetPosition with no range check, so positions off the board yield rows or
		// columns outside the grid, which IsSettable rejects.
		var col = Mathf.FloorToInt((position.x - Rect.xMin) / (Rect.width / Cols));
		var row = Rows - Mathf.FloorToInt((position.y - Rect.yMin) / (Rect.height / Rows)) - 1;

		return new Cell(row, col);
	}

	public bool IsSettable(Cell cell, int number = 0) {
		if (cell.Row < 0 || cell.Row >= Rows || cell.Col < 0 || cell.Col >= Cols) {
			return false;
		}

		// A cell counts as free when empty or already holding this block's number, letting a block
		// overlap its own earlier spot.
		return Table[cell.Row, cell.Col] == 0 || Table[cell.Row, cell.Col] == number;
	}

	/// <summary>
	/// Writes the number over the block's Rows×Cols area with cell as the top-left corner; the
	/// whole area must fit inside the table.
	/// </summary>
	public void SetBlock(Cell cell, BlockModel block) {
		for (var j = 0; j < block.Rows; j++) {
			for (var i = 0; i < block.Cols; i++) {
				Table[cell.Row + j, cell.Col + i] = block.Number;
			}
		}
	}

	/// <summary>
	/// Clears by matching number across the whole table, so the block's placement cell is not
	/// needed.
	/// </summary>
	public void UnSetBlock(BlockModel block) {

		for (var i = 0; i < Table.GetLength(0); i++) {
			for (var j = 0; j < Table.GetLength(1); j++) {
				if (Table [i, j] == block.Number) {
					Table [i, j] = 0;
				}
			}
		}

	}
}
