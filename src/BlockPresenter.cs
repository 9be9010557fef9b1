/*
 * Drives one sliding block on a puzzle stage. While the block is dragged, each pointer move
 * becomes a from/to pair that passes in turn through an axis filter, a stage-bounds clamp, a clamp
 * against unsettable cells and a hint clamp. On release it runs the same first three filters, then
 * snaps to a cell, updates the shared stage model and animates the block into place. The block is
 * removed from the stage model when a drag starts and registered again on release, so those two
 * calls stay paired. hintCell, set by the parent presenter, limits movement to one suggested
 * destination and sends completion to ShowNextHint instead of unlocking.
 */
using UnityEngine;
using UniRx;

public class BlockPresenter : PresenterBase
{
	public StagePresenter _Parent;

	public Draggable2D Draggable2d;

	private Cell hintCell;

	#region Rx Model Variables
	public BlockModel Model = new BlockModel();
	#endregion

	#region Lifecyle
	protected override IPresenter[] Children { get { return EmptyChildren; } }
	protected override void BeforeInitialize()
	{
		// The view is placed at the model's cell before any subscription, so the first drag's
		// from-position matches the model.
		transform.localPosition = Model.GetPosition();
		Draggable2d = this.gameObject.AddComponent<Draggable2D>();
		Draggable2d.OnDragStartObservable.Subscribe(_ =>
		{
			// Any snap or revert tween still running is cancelled so it does not fight the drag.
			// The block is then taken out of the stage model for the whole drag; the release
			// handler puts it back with SetBlock.
			LeanTween.cancel(this.gameObject);
			Model.StageModel.UnSetBlock(Model);
		});
		Draggable2d.OnDragObservable
			.Select(dragInfo => {
				var from = transform.localPosition;
				// Both screen points are converted to world space and subtracted, so each event
				// moves the block by the pointer's incremental movement, not by the total drag.
				var diff = Camera.main.ScreenToWorldPoint(dragInfo.ToPosition) - Camera.main.ScreenToWorldPoint(dragInfo.FromPosition);
				//ドラッグ後Blockの位置を返却
				var to = transform.localPosition + diff;
				return new Tuple<Vector2, Vector2>(from, to);
			})
			.Select(fromToPos => filterVHPosition(fromToPos))
			.Select(fromToPos => filterInRectPosition(fromToPos))
			.Select(fromToPos => filterNoOverlapPosition(fromToPos))
			.Select(fromToPos => filterPositionForHint(fromToPos))
			.Subscribe(fromToPos =>
			{
				// Only the filtered target is applied; Item1 keeps the pre-event position, which
				// the overlap and hint filters use to tell the drag direction.
				transform.localPosition = fromToPos.Item2;
			});
		Draggable2d.OnDragEndObservable
			.Select(dragInfo => {
				var from = transform.localPosition;
				var diff = Camera.main.ScreenToWorldPoint(dragInfo.ToPosition) - Camera.main.ScreenToWorldPoint(dragInfo.FromPosition);
				//ドラッグ後Blockの位置を返却
				var to = transform.localPosition + diff;
				return new Tuple<Vector2, Vector2>(from, to);
			})
			.Select(fromToPos => filterVHPosition(fromToPos))
			.Select(fromToPos => filterInRectPosition(fromToPos))
			.Select(fromToPos => filterNoOverlapPosition(fromToPos))
			.Select(fromToPos => filterPositionForHintEnd(fromToPos))
			.Subscribe(fromToPos =>
			{
				// The filtered release point is rounded to a cell-aligned centre, and that centre
				// is turned into the destination cell.
				var toPos = getNearCellPosition(fromToPos.Item2);
				var toCell = Model.GetCell(toPos);
				// Blocks stay locked while the block animates. The non-goal tween unlocks them, or
				// ShowNextHint takes over when a hint is active; the goal branch issues no unlock
				// here.
				_Parent.LockBlocks();
				if (isGoal(toCell))
				{
					// Exiting through the goal uses 40% of the usual distance-based duration.
					var moveTime = getMoveTime(Model.StageModel.GoalAfterPosition) * 0.4f;
					AudioManager.PlaySE(AudioManager.SE.BlockThrough);
					LeanTween.moveLocal(this.gameObject, Model.StageModel.GoalAfterPosition, moveTime)
						.setOnComplete(() => {
							((GameScene)_Parent.Parent).ClearStage();
						});
				}else
				{
					// The stage model is updated at once, before the animation, so the occupancy
					// is correct even while the view is still moving.
					Model.StageModel.SetBlock(toCell, Model);
					var moveTime = getMoveTime(toPos);
					LeanTween.moveLocal(this.gameObject, toPos, moveTime)
						.setOnComplete(_ =>
						{
							AudioManager.PlaySE(AudioManager.SE.BlockHit);
							// With no hint, release just unlocks. With a hint, the hint is used up
							// and the parent moves on to the next one.
							if (hintCell == null)
							{
								_Parent.UnLockBlocks();
							}else
							{
								hintCell = null;
								_Parent.ShowNextHint();
							}
						});
					// Model.Cell still holds the origin cell here, because it is reassigned below.
					// Moving that assignment above this check would make both cells equal and
					// nothing would be logged.
					if (!Model.Cell.Equals(toCell))
					{
						var moveLog = getMoveLog(Model.Cell, toCell);
						_Parent.AddMoveLog(moveLog);
					}
				}

				// Goal moves are counted too; a release that lands back on the same cell adds no
				// move.
				if (!Model.Cell.Equals(toCell))
				{
					((GameScene)_Parent.Parent).Model.MoveCount.Value++;
					Model.Cell = toCell;
				}
			});
	}
	protected override void Initialize()
	{
	}
	#endregion

	#region Publicメソッド

	/// <summary>
	/// 動かしたブロックを元の位置に戻す
	///ブロックの動きを戻すときに使用
	/// </summary>
	/// <param name="toCell">元の場所</param>
	public void RevertMoveBlock(Cell toCell, System.Action completion = null)
	{
		// Animates back over 0.2 seconds, but the model's cell and the stage occupancy change
		// immediately, not when the tween ends.
		var toPos = Model.GetPosition(toCell);
		LeanTween.moveLocal(this.gameObject, toPos, 0.2f)
			.setOnComplete(_ => {
				_Parent.UnLockBlocks();
			})
			.setOnComplete(() => {
				if (completion != null)
					completion();
			});
		Model.Cell = toCell;
		// Unsetting before setting re-registers the block at toCell.
		Model.StageModel.UnSetBlock(Model);
		Model.StageModel.SetBlock(toCell, Model);
	}

	//次のブロックの位置を記録
	public void SetHintCell(Cell cell)
	{
		// Restricts the next drag and release to this cell; the release tween clears it when it
		// completes.
		hintCell = cell;
	}

	//次のブロックの位置記録をクリアする
	public void ClearHintCell()
	{
		hintCell = null;
	}
	#endregion

	#region Privateメソッド
	/// <summary>
	/// 横のブロックの場合、横移動に調整する
	/// </summary>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterVHPosition(Tuple<Vector2, Vector2> fromToPos)
	{
		// Vertical blocks keep their original x. Every other type keeps its original y and so
		// slides horizontally. For example, a vertical block dragged from (1, 2) to (1.5, 3.1)
		// ends up at (1, 3.1).
		var toPos = fromToPos.Item2;
		if (Model.Type == BlockType.Vertical)
		{
			toPos.x = fromToPos.Item1.x;
		}
		else
		{
			toPos.y = fromToPos.Item1.y;
		}

		return new Tuple<Vector2, Vector2>(fromToPos.Item1, toPos);
	}

	/// <summary>
	/// ブロックがステージ内を超えた場所に移動しない
	/// </summary>
	/// <returns>The in rect position.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterInRectPosition(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;

		var r = Model.StageModel.Rect;
		// The block's centre is clamped by its half-size, so its edges stay inside the stage rect.
		// For a block 2 columns wide with a Width of 1.82, the centre x is at least xMin + 1.82.
		toPos.x = Mathf.Max(r.xMin + Model.Cols * Cell.Width * 0.5f, toPos.x);
		toPos.x = Mathf.Min(r.xMax - Model.Cols * Cell.Width * 0.5f, toPos.x);

		toPos.y = Mathf.Max(r.yMin + Model.Rows * Cell.Height * 0.5f, toPos.y);
		toPos.y = Mathf.Min(r.yMax - Model.Rows * Cell.Height * 0.5f, toPos.y);

		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	private Tuple<Vector2, Vector2> filterNoOverlapPosition(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		// Picks a scan by block type and drag direction. A drag with no movement along the allowed
		// axis, or a type that is neither Vertical nor Horizontal, passes through unchanged.
		if (Model.Type == BlockType.Vertical)
		{
			if (toPos.y > fromPos.y)
			{
				return filterNoOverlapPositionTop(fromToPos);
			}else if (toPos.y < fromPos.y)
			{
				return filterNoOverlapPositionBottom(fromToPos);
			}
		}else if (Model.Type == BlockType.Horizontal)
		{
			if (toPos.x > fromPos.x)
			{
				return filterNoOverlapPositionRight(fromToPos);
			}else if (toPos.x < fromPos.x)
			{
				return filterNoOverlapPositionLeft(fromToPos);
			}
		}
		return fromToPos;
	}

	/// <summary>
	/// セルとセルの間にはまって動けなくならない
	///上方向
	/// </summary>
	/// <returns>The no overlap position.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterNoOverlapPositionTop(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		// Both positions are measured at the block's top edge (centre plus half its height). The
		// scan walks rows with decreasing index, which is upward. At the first unsettable row, the
		// block's top row becomes the row below it (row + 1), and the centre is moved down by
		// (Rows - 1) / 2 cell heights.
		var fromY = fromPos.y + (Model.Rows) * 0.5f * Cell.Height;
		var toY = toPos.y + (Model.Rows) * 0.5f * Cell.Height;
		var fromCell = Model.StageModel.GetCell(new Vector2(transform.localPosition.x, fromY));
		var toCell = Model.StageModel.GetCell(new Vector2(transform.localPosition.x, toY));
		for (int row = fromCell.Row; row >= toCell.Row; row--)
		{
			if (!Model.StageModel.IsSettable(new Cell(row, Model.Cell.Col), 0))
			{
				var pos = Model.StageModel.GetPosition(new Cell(row+1, Model.Cell.Col));
				pos.y = pos.y - (Model.Rows-1) * 0.5f * Cell.Height;
				toPos = pos;
				break;
			}
		}
		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	/// <summary>
	/// セルとセルの間にはまって動けなくならない
	///下方向
	/// </summary>
	/// <returns>The no overlap position.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterNoOverlapPositionBottom(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		var fromY = fromPos.y + Model.Rows * 0.5f * Cell.Height;
		var toY = toPos.y + Model.Rows * 0.5f * Cell.Height;
		var fromCell = Model.StageModel.GetCell(new Vector2(transform.localPosition.x, fromY));
		// Adding Rows to the top-edge row gives the row just below the block's bottom, so the
		// downward scan starts at the first row the block would newly enter.
		fromCell.Row += Model.Rows;
		var toCell = Model.StageModel.GetCell(new Vector2(transform.localPosition.x, toY));
		toCell.Row += Model.Rows;
		for (int row = fromCell.Row; row <= toCell.Row; row++)
		{
			if (!Model.StageModel.IsSettable(new Cell(row, Model.Cell.Col), Model.Number))
			{
				// The row above the blocked one becomes the block's bottom row, so the centre is
				// moved up by (Rows - 1) / 2 cell heights.
				var pos = Model.StageModel.GetPosition(new Cell(row - 1, Model.Cell.Col));
				pos.y = pos.y + (Model.Rows - 1) * 0.5f * Cell.Height;
				toPos = pos;
				break;
			}
		}
		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	/// <summary>
	/// セルとセルの間にはまって動けなくならない
	///右方向
	/// </summary>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterNoOverlapPositionRight(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		// Both positions are measured at the block's right edge, and the columns are scanned
		// rightward. At the first blocked column, the column before it becomes the rightmost
		// column, and the centre is moved left by (Cols - 1) / 2 cell widths.
		var fromX = fromPos.x + Model.Cols * 0.5f * Cell.Width;
		var toX = toPos.x + Model.Cols * 0.5f * Cell.Width;
		var fromCell = Model.StageModel.GetCell(new Vector2(fromX, transform.localPosition.y));
		var toCell = Model.StageModel.GetCell(new Vector2(toX, transform.localPosition.y));
		for (int col = fromCell.Col; col <= toCell.Col; col++)
		{
			if (!Model.StageModel.IsSettable(new Cell(Model.Cell.Row, col), 0))
			{
				var pos = Model.StageModel.GetPosition(new Cell(Model.Cell.Row, col - 1));
				pos.x = pos.x - (Model.Cols - 1) * 0.5f * Cell.Width;
				toPos = pos;
				break;
			}
		}
		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	/// <summary>
	/// セルとセルの間にはまって動けなくならない
	///左方向
	/// </summary>
	/// <returns>The no overlap position.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterNoOverlapPositionLeft(Tuple<Vector2, Vector2> fromToPos)
	{
		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		var fromX = fromPos.x + Model.Cols * 0.5f * Cell.Width;
		var toX = toPos.x + Model.Cols * 0.5f * Cell.Width;
		var fromCell = Model.StageModel.GetCell(new Vector2(fromX, transform.localPosition.y));
		// The right-edge column is moved Cols to the left to reach the leading side, and the scan
		// then walks leftward.
		fromCell.Col -= Model.Cols;
		var toCell = Model.StageModel.GetCell(new Vector2(toX, transform.localPosition.y));
		toCell.Col -= Model.Cols;
		for (int col = fromCell.Col; col >= toCell.Col; col--)
		{
			if (!Model.StageModel.IsSettable(new Cell(Model.Cell.Row, col), 0))
			{
				var pos = Model.StageModel.GetPosition(new Cell(Model.Cell.Row, col + 1));
				pos.x = pos.x + (Model.Cols - 1) * 0.5f * Cell.Width;
				toPos = pos;
				break;
			}
		}
		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	/// <summary>
	/// 次に動かす候補のブロック以外が動かないようにする。
	/// </summary>
	/// <returns>The position for hint.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterPositionForHint(Tuple<Vector2, Vector2> fromToPos)
	{
		// The position is clamped on the hint's axis between the block's current cell position and
		// the hint cell position, so it can neither go backward nor pass the hint. The row is
		// checked before the column. For example, with the block at row 4 and the hint at row 2, y
		// is held between the two positions.
		if (hintCell == null)
		{
			return fromToPos;
		}

		var fromPos = fromToPos.Item1;
		var toPos = fromToPos.Item2;
		var fromHintPos = Model.GetPosition();
		var toHintPos = Model.GetPosition(hintCell);

		if (hintCell.Row < Model.Cell.Row) {
			if (toPos.y < fromHintPos.y)
			{
				toPos.y = fromHintPos.y;
			}
			else if (toPos.y > toHintPos.y)
			{
				toPos.y = toHintPos.y;
			}
		}else if (hintCell.Row > Model.Cell.Row) {
			if (toPos.y > fromHintPos.y)
			{
				toPos.y = fromHintPos.y;
			}
			else if (toPos.y < toHintPos.y)
			{
				toPos.y = toHintPos.y;
			}
		}else if (hintCell.Col < Model.Cell.Col) {
			if (toPos.x > fromHintPos.x)
			{
				toPos.x = fromHintPos.x;
			}
			else if (toPos.x < toHintPos.x)
			{
				toPos.x = toHintPos.x;
			}
		}else if (hintCell.Col > Model.Cell.Col) {
			if (toPos.x < fromHintPos.x)
			{
				toPos.x = fromHintPos.x;
			}
			else if (toPos.x > toHintPos.x)
			{
				toPos.x = toHintPos.x;
			}
		}

		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	/// <summary>
	/// 次に動かす候補のブロック以外が動かないようにする。
	/// ドラッグ終了時用
	/// </summary>
	/// <returns>The position for hint end.</returns>
	/// <param name="fromToPos">From to position.</param>
	private Tuple<Vector2, Vector2> filterPositionForHintEnd(Tuple<Vector2, Vector2> fromToPos)
	{
		if (hintCell == null)
		{
			return fromToPos;
		}

		var fromPos = fromToPos.Item1;
		// Where the pointer ended is ignored, so any release completes exactly the hinted move.
		var toPos = Model.GetPosition(hintCell);

		return new Tuple<Vector2, Vector2>(fromPos, toPos);
	}

	// ドラッグ終了時にBlockの位置を調整する。
	// 例 2x2のブロック
	//+-+-+-+-+-+-+
	//| |a|a|b|b| | <-- Cellの境目に収まるようにAをずらす
	//+-+-+-+-+-+-+
	//| | | |b|b| |
	//+-+-+-+-+-+-+
	private Vector2 getNearCellPosition(Vector2 vec2)
	{
		// When the stage and the block differ in row or column parity, cell-aligned centres fall
		// on half-cell offsets, so the offset is removed before rounding and added back after.
		// With a Width of 1.82 and differing parity, x = 2.5 gives round(1.59 / 1.82) = 1, so x
		// becomes 2.73.
		var adjustmentPos = Vector2.zero;
		if (Model.StageModel.Rows % 2 != Model.Rows % 2)
		{
			adjustmentPos.y = Cell.Height * 0.5f;
		}
		if (Model.StageModel.Cols % 2 != Model.Cols % 2)
		{
			adjustmentPos.x = Cell.Width * 0.5f;
		}

		vec2.x = Mathf.RoundToInt((vec2.x - adjustmentPos.x) / Cell.Width) * Cell.Width + adjustmentPos.x;
		vec2.y = Mathf.RoundToInt((vec2.y + adjustmentPos.y) / Cell.Height) * Cell.Height - adjustmentPos.y;
		return vec2;
	}

	//目的地がゴールセルならtrue
	private bool isGoal(Cell toCell)
	{
		// Only the block numbered -1 can finish the stage, and only by landing on the goal cell.
		return Model.Number == -1 && Model.StageModel.GoalCell.Equals(toCell);
	}

	//移動ログにためる情報を返却する
	private MoveLog getMoveLog(Cell fromCell, Cell toCell)
	{
		int move;
		char direction;
		// A vertical move records its row distance, with 'b' for an increasing row and 't'
		// otherwise. A horizontal move records 'r' or 'l' by column. For example, moving from row
		// 2 to row 5 gives ('b', 3).
		if (Model.Type == BlockType.Vertical)
		{
			move = Mathf.Abs(fromCell.Row - toCell.Row);
			direction = fromCell.Row < toCell.Row ? 'b' : 't';
		}else
		{
			move = Mathf.Abs(fromCell.Col - toCell.Col);
			direction = fromCell.Col < toCell.Col ? 'r' : 'l';
		}
		return new MoveLog(Model.Number, direction, move);
	}

	//移動距離により、移動にかかる時間を算出する
	private float getMoveTime(Vector2 toPosition)
	{
		// The duration is the Manhattan distance times 0.15, halved when the distance is more than
		// one cell width. With a Width of 1.82, one cell takes 0.273 seconds, and two cells give
		// 3.64 × 0.15 × 0.5, also 0.273 seconds.
		var diff = Mathf.Abs(transform.localPosition.x - toPosition.x) + Mathf.Abs(transform.localPosition.y -toPosition.y);
		var time = diff * 0.15f;
		if (diff > Cell.Width)
		{
			time *= 0.5f;
		}
		return time;
	}
	#endregion

}
