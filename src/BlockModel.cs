/*
 * Converts between a block's grid cell and its world position, treating a block that spans several
 * cells as one piece centred across them; GetCell is the inverse of GetPosition.
 */
using System;
using UnityEngine;

[Serializable]
public class BlockModel {
	
	public GameModel GameModel;
	
	public StageModel StageModel;
	
	public int Number;
	
	public BlockType Type;
	
	public int Size;
	
	public Cell Cell;
	
	public int Rows { get { return Type == BlockType.Vertical ? Size : 1; } }
	
	public int Cols { get { return Type == BlockType.Horizontal ? Size : 1; } }

	public Vector2 GetPosition() { return GetPosition(this.Cell); }

	public Vector2 GetPosition(Cell cell) {
		Vector2 ret = StageModel.GetPosition(cell);
		// A Horizontal block of Size 3 has Cols 3, so x moves right by one full cell width, from
		// its first cell's position to the middle of the three; a Vertical block moves down
		// instead.
		ret.x += (Cols - 1) * 0.5f * Cell.Width;
		ret.y -= (Rows - 1) * 0.5f * Cell.Height;
		
		return ret;
	}
	
	public Cell GetCell(Vector2 pos) {
		pos.x -= (Cols - 1) * 0.5f * Cell.Width;
		pos.y += (Rows - 1) * 0.5f * Cell.Height;
		
		var col = Mathf.FloorToInt((pos.x - StageModel.Rect.xMin) / Cell.Width);
		// Rows are counted from the top while y grows upward, so the floored row is flipped: with
		// 8 stage rows, the bottom band gives row 7.
		var row = (StageModel.Rows - 1) - Mathf.FloorToInt((pos.y - StageModel.Rect.yMin) / Cell.Height);
		
		return new Cell(row, col);
	}
}
