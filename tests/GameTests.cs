/*
 * Plays stages through the real GameScene and checks board rules, undo, reset, hints, pause,
 * clearing and records, then checks the bundled stage data and StageModel directly. Drag, Solve,
 * Play, Block and the other helpers come from GameTest; Drag moves a block by cells along its own
 * axis, and the assertions read back cells through At. Expected blocks are derived from each
 * stage's 6x6 table by TableBlocks, and the player block is numbered -1 and starts at (2,0). Saved
 * records are read and preset through DataUtils with the StageStatusDict and BestMoveCountDict
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Mode = StageParam.ModeValue;
using Level = StageParam.LevelValue;

public class GameTests : GameTest
{
	const string Statuses = "StageStatusDict", Bests = "BestMoveCountDict";

	static GameScene Open(Mode mode, Level level, int stage)
	{
		return Navigate<GameScene>(new StageParam { Mode = mode, Level = level, Stage = stage });
	}

	/// <summary>
	/// Reads the top-left cell of block n from its model as (row, column).
	/// </summary>
	static (int, int) At(int n)
	{
		var c = Block(n).Model.Cell;
		return (c.Row, c.Col);
	}

	/// <summary>
	/// Reads the named Button field of the open GameScene.
	/// </summary>
	static bool Enabled(string button) { return Field<Button>(Find<GameScene>(), button).interactable; }

	static IEnumerable<BlockPresenter> Blocks { get { return UnityEngine.Object.FindObjectsOfType<BlockPresenter>(); } }

	/// <summary>Each table block as StagePresenter numbers and builds it: number, top-left cell, type, size, cell count.</summary>
	static IEnumerable<(int N, Cell Cell, BlockType Type, int Size, int Count)> TableBlocks(int[,] t)
	{
		// Cells are scanned in reading order, index i at row i/6 and column i%6; GroupBy keeps
		// first-seen order, so blocks are numbered 1, 2, ... by their first cell, whatever value
		// the table holds.
		return Enumerable.Range(0, 36).Where(i => t[i / 6, i % 6] > 0).GroupBy(i => t[i / 6, i % 6]).Select((g, n) => {
			// a and b are the first and last cell index; the block is vertical when they lie on
			// different rows. For cells (1,2), (2,2), (3,2), a is 8 and b is 20, giving a vertical
			// block of size 3 at (1,2).
			int a = g.Min(), b = g.Max(), v = b / 6 > a / 6 ? 1 : 0;
			return (n + 1, new Cell(a / 6, a % 6), v == 1 ? BlockType.Vertical : BlockType.Horizontal, v == 1 ? b / 6 - a / 6 + 1 : b - a + 1, g.Count());
		});
	}

	/// <summary>Job 5: board from the table, axis-only drags stopped by edges and blocks, snapping, counts, header.</summary>
	[Fact]
	public void PlaysAStage()
	{
		// A best of 9 is stored first, so the header shows it.
		DataUtils.SetData(Bests, 9, Mode.Expert, Level.Level_1, 1);
		var scene = Open(Mode.Expert, Level.Level_1, 1);
		var data = StageOf(Mode.Expert, Level.Level_1, 1);
		var expected = TableBlocks(data.Table).ToList();
		// One more presenter than table blocks: the player block.
		Assert.Equal(expected.Count + 1, Blocks.Count());
		foreach (var b in expected) {
			var m = Block(b.N).Model;
			Assert.Equal((b.N, b.Cell.Row, b.Cell.Col, b.Type, b.Size), (b.N, m.Cell.Row, m.Cell.Col, m.Type, m.Size));
			Assert.Equal(m.GetPosition(), (Vector2)Block(b.N).transform.localPosition);
		}
		Assert.Equal((2, 0), At(-1));
		Assert.Equal(BlockType.Horizontal, Block(-1).Model.Type);
		// The second number is the optimal count: the solution's moves plus the final slide to the
		// goal.
		Assert.Equal("BEST 9/" + (data.MoveLogs.Length + 1), Text(scene, "bestCountText"));
		Assert.Equal(ColorCode.GetColor(Mode.Expert, Level.Level_1), Field<Image>(scene, "headerBGImage").color);

		// Block 11 starts at (5,1), so a drag of 1.6 cells snaps to two columns and lands on
		// (5,3).
		Drag(11, 1.6f, 0);
		Assert.Equal((5, 3), At(11));
		Assert.Equal(Block(11).Model.GetPosition(), (Vector2)Block(11).transform.localPosition);
		// A negative y moves toward higher rows; block 7 stops after one row here, while in
		// UndoesAndResets, with 11 back at (5,1), the same drag reaches (4,3).
		Drag(7, 0, -3);
		Assert.Equal((3, 3), At(7));
		// Block 9 is vertical, so the x part of this drag is dropped and it moves from (3,0) to
		// (4,0).
		Drag(9, 1, -1);
		Assert.Equal((4, 0), At(9));
		// Long drags stop at the first edge or block: -5 ends at column 1, +5 at column 4.
		Drag(11, -5, 0);
		Assert.Equal((5, 1), At(11));
		Drag(11, 5, 0);
		Assert.Equal((5, 4), At(11));
		Drag(-1, 5, 0);
		Assert.Equal((2, 2), At(-1));
		Drag(10, 0, 2);
		// The second, short drag of block 10 is part of the final (3,4) checked below.
		Drag(10, 0, -0.3f);
		Assert.Equal((3, 4), At(10));
		Assert.Equal(6, scene.Model.MoveCount.Value);
		Assert.Equal("6", Text(scene, "moveCountText"));
	}

	/// <summary>Job 6: undo steps back one move, reset restores the start layout and grid; both off at 0 moves; a new board drops the old moves.</summary>
	[Fact]
	public void UndoesAndResets()
	{
		var scene = Open(Mode.Expert, Level.Level_1, 1);
		// At 0 moves both undo and reset are off.
		Assert.False(Enabled("revertButton") || Enabled("resetButton"));
		Drag(11, 1, 0);
		Drag(9, 0, -1);
		Assert.True(Enabled("revertButton") && Enabled("resetButton"));
		Play("click revertButton");
		// Undo reverts only the last move, block 9, and block 11 keeps the first.
		Assert.Equal((3, 0), At(9));
		Assert.Equal((5, 2), At(11));
		Assert.Equal("1", Text(scene, "moveCountText"));
		Drag(7, 0, -3);
		Assert.Equal((3, 3), At(7));
		Play("click resetButton");
		// Reset returns every moved block to its start cell.
		Assert.Equal(new[] { (5, 1), (2, 3), (3, 0) }, new[] { At(11), At(7), At(9) });
		Assert.Equal(0, scene.Model.MoveCount.Value);
		Assert.False(Enabled("revertButton") || Enabled("resetButton"));
		Drag(7, 0, -3);
		Assert.Equal((4, 3), At(7));
		// Building the board again drops the earlier moves, so a later reset goes back to the new
		// start rather than replaying old history.
		scene.StagePresenter.InitStage(StageOf(Mode.Expert, Level.Level_1, 1));
		EngineLoop.Frame();
		Drag(11, 1, 0);
		Play("click resetButton");
		Assert.Equal(new[] { (5, 1), (2, 3) }, new[] { At(11), At(7) });
		Assert.Equal(0, scene.Model.MoveCount.Value);
	}

	/// <summary>Job 7: a hint resets the board, frames the next move, only that block moves, undo steps back, hints reach the goal.</summary>
	[Fact]
	public void HintLeadsToTheGoal()
	{
		var scene = Open(Mode.Expert, Level.Level_1, 1);
		var data = StageOf(Mode.Expert, Level.Level_1, 1);
		Drag(11, 1, 0);
		// Asking for a hint also resets the board: block 11 returns to (5,1) and the count to 0.
		Play("click hintButton");
		Assert.Equal((5, 1), At(11));
		Assert.Equal(0, scene.Model.MoveCount.Value);
		Assert.False(Enabled("hintButton"));
		Assert.True(Field<Image>(scene.StagePresenter, "hintRectImage").gameObject.activeSelf);
		// Only the block of the next solution move, 7, stays unlocked.
		Assert.Equal(new[] { 7 }, Blocks.Where(b => !b.Draggable2d.Lock).Select(b => b.Model.Number));
		// Block 11 is locked, so this drag leaves it in place.
		Drag(11, 1, 0);
		Assert.Equal((5, 1), At(11));
		Drag(7, 0, -3);
		Assert.Equal((3, 3), At(7));
		// After the hinted move only the player block is unlocked, as the next move.
		Assert.Equal(new[] { -1 }, Blocks.Where(b => !b.Draggable2d.Lock).Select(b => b.Model.Number));
		Play("click revertButton");
		Assert.Equal((2, 3), At(7));
		Assert.Equal(new[] { 7 }, Blocks.Where(b => !b.Draggable2d.Lock).Select(b => b.Model.Number));
		// Even a 0.3-cell drag of the hinted block lands on the hinted cell.
		Drag(7, 0, -0.3f);
		Assert.Equal((3, 3), At(7));
		Solve(data);
		Assert.Contains("ResultScene", Scenes);
		// Following the hints to the end gives the optimal move count.
		Assert.Equal(data.MoveLogs.Length + 1, Find<ResultScene>().Model.MoveCount.Value);
	}

	/// <summary>Job 7: a skipped or failed video opens its alert and locks the board until it is closed.</summary>
	[Theory]
	[InlineData("skipped", "GameHintSkipAlertScene")]
	[InlineData("failed", "GameHintFailAlertScene")]
	public void UnwatchedVideoShowsAlert(string outcome, string alert)
	{
		Open(Mode.Beginner, Level.Level_2, 1);
		// The variable sets how the hint video ends in these tests, skipped or failed.
		Environment.SetEnvironmentVariable("AD_VIDEO_RESULT", outcome);
		Play("click hintButton");
		Assert.Contains(alert, Scenes);
		// While the alert is open every block is locked; closing it unlocks them and turns the
		// hint button back on.
		Assert.All(Blocks, b => Assert.True(b.Draggable2d.Lock));
		Play("click closeButton");
		Assert.DoesNotContain(alert, Scenes);
		Assert.All(Blocks, b => Assert.False(b.Draggable2d.Lock));
		Assert.True(Enabled("hintButton"));
	}

	/// <summary>Job 8: pause freezes and locks, resume restores; stage select and top keep the mode and level.</summary>
	[Fact]
	public void PausesAndLeaves()
	{
		Open(Mode.Expert, Level.Level_2, 1);
		Play("click pauseButton");
		Assert.Contains("GamePauseScene", Scenes);
		// Pause stops game time by setting timeScale to 0.
		Assert.Equal(0f, Time.timeScale);
		Assert.All(Blocks, b => Assert.True(b.Draggable2d.Lock));
		Play("click resumeButton");
		Assert.Equal(new[] { "GameScene" }, Scenes);
		Assert.Equal(1f, Time.timeScale);
		Assert.All(Blocks, b => Assert.False(b.Draggable2d.Lock));

		Play("click pauseButton");
		Play("click selectStageButton");
		// wait 2 lets the scene change finish before the scene list is checked.
		Play("wait 2");
		Assert.Equal(new[] { "StageSelectScene" }, Scenes);
		var select = Find<StageSelectScene>();
		Assert.Equal((Mode.Expert, Level.Level_2), (select.Model.Mode.Value, select.Model.Level.Value));

		Open(Mode.Expert, Level.Level_2, 1);
		Play("click pauseButton");
		Play("click topButton");
		Play("wait 2");
		Assert.Equal(new[] { "TopScene" }, Scenes);
		Assert.Equal(1f, Time.timeScale);
		// The top screen opens on the panel of the mode left, numbered from 0.
		Assert.Equal((int)Mode.Expert - 1, Find<TopScene>().Model.PanelNumber.Value);
		Assert.DoesNotContain("AdManager: ShowLaunchInterstitial", Log);
	}

	/// <summary>Job 8: over a minute away opens the pause screen and the interstitial once on resume; under a minute nothing.</summary>
	[Fact]
	public void LongAbsencePauses()
	{
		var scene = Open(Mode.Beginner, Level.Level_1, 1);
		Play("pause");
		// A short pause and resume opens no screen.
		Play("resume");
		Assert.Equal(new[] { "GameScene" }, Scenes);
		Play("pause");
		// Moving the private pause start 61 s back in UTC ticks makes the absence longer than a
		// minute.
		typeof(GameScene).GetField("pauseStartTime", BindingFlags.Instance | BindingFlags.NonPublic)
			.SetValue(scene, DateTime.UtcNow.Ticks - 61 * TimeSpan.TicksPerSecond);
		Play("resume");
		Assert.Contains("GamePauseScene", Scenes);
		// The interstitial waits until the pause screen is resumed.
		Assert.DoesNotContain("AdManager: ShowLaunchInterstitial", Log);
		Play("click resumeButton");
		Play("click pauseButton");
		Play("click resumeButton");
		// Only the resume after the long absence shows the interstitial; the later pause and
		// resume do not.
		Assert.Single(Log, "AdManager: ShowLaunchInterstitial");
	}

	/// <summary>Job 9 and issue 9: stars by count, best kept, status never lowered, next stages opened up to 100, scores, result texts.</summary>
	[Fact]
	public void ClearsAndRecords()
	{
		var (mode, level, stage) = (Mode.Beginner, Level.Level_1, 98);
		var data = StageOf(mode, level, stage);
		var n = data.MoveLogs.Length + 1;
		// Stage 99 is preset to STAR2 so the test can check that opening it later does not lower
		// it.
		DataUtils.SetData(Statuses, StageParam.StageStatus.STAR2, mode, level, 99);
		// Each round is extra moves, expected status, result text and stored best: 3 extra gives
		// STAR1 and CLEAR, 2 extra STAR2 and GREAT, 0 extra STAR3 and PERFECT; the last round
		// repeats 3 extra to show that the STAR3 status and the best of n are kept.
		foreach (var (extra, status, text, best) in new[] {
			(3, StageParam.StageStatus.STAR1, "CLEAR", n + 3), (2, StageParam.StageStatus.STAR2, "GREAT", n + 2),
			(0, StageParam.StageStatus.STAR3, "PERFECT", n), (3, StageParam.StageStatus.STAR3, "CLEAR", n) }) {
			Open(mode, level, stage);
			// Moving block 8 right then back adds two moves and changes nothing.
			if (extra > 0) { Drag(8, 1, 0); Drag(8, -1, 0); }
			// A third extra move for the rounds with 3 extra.
			if (extra > 2) Drag(5, 0, 1);
			Solve(data);
			var result = Find<ResultScene>();
			Assert.Equal((text, (n + extra).ToString(), "BEST " + best + "/" + n),
				(Text(result, "resultText"), Text(result, "moveCountText"), Text(result, "bestCountText")));
			Assert.Equal(status, DataUtils.GetData<StageParam.StageStatus>(Statuses, mode, level, stage));
			Assert.Equal(best, DataUtils.GetData<int>(Bests, mode, level, stage));
		}
		// The result screen covers the board's buttons.
		var moves = Find<GameScene>().Model.MoveCount.Value;
		Play("click revertButton");
		Assert.Equal(moves, Find<GameScene>().Model.MoveCount.Value);
		// The result screen's next button opens stage 99.
		Play("click nextButton");
		Assert.Equal(stage + 1, Find<GameScene>().Model.Stage.Value);
		Assert.Equal(StageParam.StageStatus.STAR2, DataUtils.GetData<StageParam.StageStatus>(Statuses, mode, level, 99));
		// Clearing 98 opens 100 but never creates an entry for 101, past the last stage.
		Assert.Equal(StageParam.StageStatus.OPEN, DataUtils.GetData<StageParam.StageStatus>(Statuses, mode, level, 100));
		Assert.False(DataUtils.ExistsData(Statuses, mode, level, 101));
		var reported = DataSerializer.GetData<Dictionary<GameCenterManager.LeaderBoards, long>>("ReportedRankingDict");
		// The reported counts fit 2 cleared stages, 98 and the preset 99, and 5 stars, 3 for 98
		// plus 2 for 99.
		Assert.Equal(2, reported[GameCenterManager.LeaderBoards.ClearedStage]);
		Assert.Equal(5, reported[GameCenterManager.LeaderBoards.StarCount]);
	}

	/// <summary>Issue 7: every bundled stage's solution, then the goal slide, is legal under StageModel's rules.</summary>
	[Fact]
	public void EveryStageSolves()
	{
		foreach (Mode mode in Enum.GetValues(typeof(Mode)))
		foreach (Level level in Enum.GetValues(typeof(Level)))
		for (var s = 1; s <= 100; s++) {
			var data = StageOf(mode, level, s);
			var where = mode + " " + level + " " + s;
			var stage = new StageModel();
			var blocks = new Dictionary<int, BlockModel>();
			// The player block needs (2,0) and (2,1) free at the start.
			Assert.True(data.Table[2, 0] == 0 && data.Table[2, 1] == 0, where);
			foreach (var b in TableBlocks(data.Table).Append((N: -1, Cell: new Cell(2, 0), Type: BlockType.Horizontal, Size: 2, Count: 2))) {
				// A size equal to the cell count means each block is one unbroken run of 2 or 3
				// cells.
				Assert.True(b.Size == b.Count && b.Size >= 2 && b.Size <= 3, where);
				blocks[b.N] = new BlockModel { StageModel = stage, Number = b.N, Type = b.Type, Size = b.Size, Cell = b.Cell };
				stage.SetBlock(b.Cell, blocks[b.N]);
			}
			void step(BlockModel block, int dr, int dc) {
				var to = new Cell(block.Cell.Row + dr, block.Cell.Col + dc);
				// Every cell of the target position must be free or hold this block's own number.
				for (var k = 0; k < block.Size; k++)
					Assert.True(stage.IsSettable(block.Type == BlockType.Vertical ? new Cell(to.Row + k, to.Col) : new Cell(to.Row, to.Col + k), block.Number), where);
				// The block is lifted before moving so its old cells are cleared and only the new
				// ones hold its number.
				stage.UnSetBlock(block);
				block.Cell = to;
				stage.SetBlock(to, block);
			}
			foreach (var log in data.MoveLogs) {
				var block = blocks[log.BlockNum];
				// Vertical blocks may only move t or b, horizontal ones only l or r; each log
				// moves one cell at a time, so 'b' with length 2 checks two single steps down.
				Assert.True((block.Type == BlockType.Vertical) == (log.Direction == 't' || log.Direction == 'b'), where);
				for (var i = 0; i < log.Length; i++)
					step(block, log.Direction == 'b' ? 1 : log.Direction == 't' ? -1 : 0, log.Direction == 'r' ? 1 : log.Direction == 'l' ? -1 : 0);
			}
			while (blocks[-1].Cell.Col < stage.GoalCell.Col) step(blocks[-1], 0, 1);
			// After the logs the player block must slide right, cell by cell, to the goal.
			Assert.Equal(stage.GoalCell, blocks[-1].Cell);
		}
	}
}

public class StageRuleTests
{
	static void Near(float x, float y, Vector2 v)
	{
		// Both coordinates are rounded to 3 places before comparing.
		Assert.Equal((x, y), ((float)Math.Round(v.x, 3), (float)Math.Round(v.y, 3)));
	}

	/// <summary>Cell and block centre maths, both ways, for each type and size.</summary>
	[Fact]
	public void PositionsAndCellsRoundTrip()
	{
		var stage = new StageModel();
		// Cell (0,0) is centred at (-4.55, 4.55), which fits a cell pitch of 1.82 with 4.55 being
		// 2.5 cells.
		Near(-4.55f, 4.55f, stage.GetPosition(new Cell(0, 0)));
		// The goal is (2,4), where a 2-cell player block touches the right edge.
		Assert.Equal((2, 4), (stage.GoalCell.Row, stage.GoalCell.Col));
		var h3 = new BlockModel { StageModel = stage, Type = BlockType.Horizontal, Size = 3 };
		var v2 = new BlockModel { StageModel = stage, Type = BlockType.Vertical, Size = 2 };
		// A 3-wide block's centre sits one cell right of its first cell: -4.55 + 1.82 = -2.73.
		Near(-2.73f, 4.55f, h3.GetPosition(new Cell(0, 0)));
		// A 2-tall block at (4,5) is centred at x -4.55 + 5 × 1.82 = 4.55 and y 4.55 - 4.5 × 1.82
		// = -3.64.
		Near(4.55f, -3.64f, v2.GetPosition(new Cell(4, 5)));
		foreach (var type in new[] { BlockType.Horizontal, BlockType.Vertical })
		foreach (var size in new[] { 2, 3 }) {
			var block = new BlockModel { StageModel = stage, Type = type, Size = size };
			// Every top-left cell that keeps the block on the 6x6 board is tried.
			for (var r = 0; r <= 6 - block.Rows; r++)
			for (var c = 0; c <= 6 - block.Cols; c++) {
				var cell = block.GetCell(block.GetPosition(new Cell(r, c)));
				Assert.Equal((r, c), (cell.Row, cell.Col));
				cell = stage.GetCell(stage.GetPosition(new Cell(r, c)));
				Assert.Equal((r, c), (cell.Row, cell.Col));
			}
		}
	}

	/// <summary>IsSettable bounds and same number; SetBlock fills the block's cells, UnSetBlock clears only them.</summary>
	[Fact]
	public void GridRules()
	{
		var stage = new StageModel();
		var v3 = new BlockModel { StageModel = stage, Number = 5, Type = BlockType.Vertical, Size = 3 };
		var h2 = new BlockModel { StageModel = stage, Number = 6, Type = BlockType.Horizontal, Size = 2 };
		stage.SetBlock(new Cell(1, 2), v3);
		stage.SetBlock(new Cell(4, 4), h2);
		// SetBlock writes the block's number into each of its cells: rows 1 to 3 of column 2 for
		// the vertical block.
		Assert.Equal(new[] { 0, 5, 5, 5, 0, 0 }, Enumerable.Range(0, 6).Select(r => stage.Table[r, 2]));
		Assert.Equal(new[] { 0, 0, 0, 0, 6, 6 }, Enumerable.Range(0, 6).Select(c => stage.Table[4, c]));
		// Cells outside 0 to 5 on either axis are never settable.
		Assert.All(new[] { new Cell(-1, 0), new Cell(0, -1), new Cell(6, 0), new Cell(0, 6) }, c => Assert.False(stage.IsSettable(c)));
		Assert.True(stage.IsSettable(new Cell(0, 2)) && stage.IsSettable(new Cell(5, 5)) && stage.IsSettable(new Cell(2, 2), 5));
		// An occupied cell is settable only for the number that holds it.
		Assert.False(stage.IsSettable(new Cell(2, 2)) || stage.IsSettable(new Cell(2, 2), 6));
		stage.UnSetBlock(v3);
		// Only the 2 cells of the other block remain set.
		Assert.Equal(2, stage.Table.Cast<int>().Count(v => v != 0));
		Assert.True(stage.IsSettable(new Cell(2, 2)));
	}
}
