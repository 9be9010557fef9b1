/*
 * Builds and drives one puzzle board. InitStage destroys old blocks, resets the table and move
 * count, then creates a goal block plus one block per group of equal table values, keyed in
 * blockPresenterMap (-1 for the goal). Player moves collect in moveLogList, and RevertBlock and
 * ResetBlocks undo them with reversed moves. The hint feature resets the board, then walks
 * stageData.MoveLogs by hintIndex: it frames the target cell, animates an arrow and unlocks only
 * the block to move.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class StagePresenter : PresenterBase {
  [SerializeField]
  private RectTransform hintPanelRT;
  [SerializeField]
  private Image hintRectImage;
  [SerializeField]
  private GameObject hintArrowGO;
  [SerializeField]
  private Image hintArrowImage;
  [SerializeField]
  private GameObject blockV2Prafab;
  [SerializeField]
  private GameObject blockV3Prafab;
  [SerializeField]
  private GameObject blockH2Prafab;
  [SerializeField]
  private GameObject blockH3Prafab;

  private StageData stageData;
  private int hintIndex;

  // Model
  public StageModel Model = new StageModel();

  // 子供になるPresenter
  protected override IPresenter[] Children {
    // The children are the blocks created at runtime, so the set changes with each InitStage.
    get { return blockPresenterMap.Values.ToArray(); }
  }

  private List<MoveLog> moveLogList = new List<MoveLog>();
  private Dictionary<int, BlockPresenter> blockPresenterMap = new Dictionary<int, BlockPresenter>();

  // 初期化。
  protected override void BeforeInitialize() {
  }

  // 初期化。
  protected override void Initialize() {
  }

  // 破棄。
  private void OnDestroy() {
    // LeanTween.cancelAll stops every running tween, including the looping hint arrow, when this
    // board is destroyed.
    LeanTween.cancelAll();
  }

  /**
   * ステージを初期化する
   */
  public void InitStage(StageData stageData) {
    this.stageData = stageData;
    // Destroys the previous stage's blocks and resets hintIndex before the table and the blocks
    // are rebuilt.
    clearStageBlocks();
    Model.InitTable();
    moveLogList.Clear();
    (Parent as GameScene).Model.MoveCount.Value = 0;
    createStageBlocks();
  }

  /**
   * 移動ログを追加する
   */
  public void AddMoveLog(MoveLog log) {
    moveLogList.Add(log);
  }

  /**
   * ブロックを戻す
   */
  public void RevertBlock(int idx = -1, System.Action completion = null) {
    MoveLog moveLog;
    // idx -1 undoes the latest move; Last throws on an empty list, so at least one move must be
    // recorded.
    if (idx == -1) {
      moveLog = moveLogList.Last();
    } else {
      moveLog = moveLogList[idx];
    }

    BlockPresenter blockPresenter = blockPresenterMap[moveLog.BlockNum];
    // The block still sits where the move left it, so the reversed move gives its earlier cell.
    Cell moveCell = getMoveToCell(moveLog, true);
    // ヒントのセルを全解除
    stageData.MoveLogs.ToList().ForEach(l => { blockPresenterMap[l.BlockNum].ClearHintCell(); });

    LockBlocks();
    blockPresenter.RevertMoveBlock(moveCell, () => {
      UnLockBlocks();
      if (completion != null) completion();
      // Subtracting two, after which ShowNextHint adds one, leaves the index one lower: 3 drops to
      // 1, hint 1 is shown and the index ends at 2.
      if (hintIndex > 1) {
        hintIndex -= 2;
        ShowNextHint();
      }
    });
    // The log is removed and the move count lowered right away, before the animation finishes.
    moveLogList.Remove(moveLog);
    (Parent as GameScene).Model.MoveCount.Value--;
  }

  /**
   * ブロックの配置を最初に戻す。
   */
  public void ResetBlocks(System.Action completion = null) {
    // With no logs the completion runs at once, because the loop below never runs.
    if (moveLogList.Count == 0 && completion != null) completion();
    // Walks from the newest log down to index 0 so each removal leaves the lower indices valid;
    // only the index-0 call receives the completion.
    for (var i = moveLogList.Count-1; i >= 0; i--) {
      if (i == 0) {
        RevertBlock(i, completion);
      } else {
        RevertBlock(i, null);
      }
    }
  }

  /**
   * おてつだい機能を発動する
   */
  public void ShowHint() {
    ResetBlocks(() => {
      ShowNextHint();
    });
  }

  /*
   * お手伝いを一つ出す
   */
  public void ShowNextHint() {
    BlockPresenter blockPresenter;
    Cell cell;
    char direction;
    // Once all recorded hint moves are used, the hint sends the goal block (key -1) right, to the
    // goal cell.
    if (hintIndex >= stageData.MoveLogs.Length) {
      blockPresenter = blockPresenterMap[-1];
      cell = Model.GoalCell;
      direction = 'r';
    } else {
      var moveLog = stageData.MoveLogs[hintIndex];
      blockPresenter = blockPresenterMap[moveLog.BlockNum];
      cell = getMoveToCell(moveLog);
      direction = moveLog.Direction;
    }
    showHintRect(blockPresenter, cell);
    showHintArrow(blockPresenter, direction);
    // Locks all blocks, then unlocks only the hinted one.
    LockBlocks();
    blockPresenter.Draggable2d.Lock = false;
    blockPresenter.SetHintCell(cell);
    hintIndex++;
  }

  // おてつだい機能の枠を表示する
  private void showHintRect(BlockPresenter blockPresenter, Cell cell) {
    Vector2 panelSize = hintPanelRT.sizeDelta;
    // Cell size is the panel size divided by the table size. A 600 by 600 panel with a 6 by 6
    // table puts row 2, column 3 at x 300, y -200, and a two-column, one-row block gets a 200 by
    // 100 frame; y is negative because rows count downward.
    var x = (panelSize.x / Model.Cols) * cell.Col;
    var y = -(panelSize.y / Model.Rows) * cell.Row;
    var width = (panelSize.x / Model.Cols) * blockPresenter.Model.Cols;
    var height = (panelSize.y / Model.Rows) * blockPresenter.Model.Rows;
    hintRectImage.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    hintRectImage.gameObject.SetActive(true);
    hintRectImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
  }

  // おてつだい機能の矢印を表示する
  private void showHintArrow(BlockPresenter blockPresenter, char direction) {
    // Stops the previous ping-pong tween so it no longer drives the arrow from its old position.
    LeanTween.cancel(hintArrowGO);

    RectTransform imageRT = hintArrowImage.GetComponent<RectTransform>();
    RectTransform arrowRT = hintArrowGO.GetComponent<RectTransform>();

    Vector2 panelSize = hintPanelRT.sizeDelta;
    var blockWidth = panelSize.x / Model.Cols;
    var blockHeight = panelSize.y / Model.Rows;
    var x = blockWidth * blockPresenter.Model.Cell.Col;
    var y = -blockHeight * blockPresenter.Model.Cell.Row;

    // The arrow starts at the block's top-left cell; for down or right it shifts to the bottom row
    // or the rightmost column, the edge it points across.
    if (direction == 'b') {
      y -= blockHeight * (blockPresenter.Model.Rows - 1);
    } else if (direction == 'r') {
      x += blockWidth * (blockPresenter.Model.Cols - 1);
    }
    arrowRT.anchoredPosition = new Vector2(x, y);

    Vector2 dPos = Vector2.zero;
    // Rotation 0 points right, 90 up, 180 left and 270 down, and the arrow bobs half a cell in
    // that direction.
    switch (direction) {
    case 't':
      imageRT.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
      dPos.y += blockHeight * 0.5f;
      break;
    case 'b':
      imageRT.localRotation = Quaternion.Euler(new Vector3(0, 0, 270));
      dPos.y -= blockHeight * 0.5f;
      break;
    case 'r':
      imageRT.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
      dPos.x += blockWidth * 0.5f;
      break;
    case 'l':
      imageRT.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
      dPos.x -= blockWidth * 0.5f;
      break;
    }
    LeanTween.move(arrowRT, arrowRT.anchoredPosition + dPos, 1.0f).setLoopPingPong();

    hintArrowGO.SetActive(true);
  }

  // おてつだい機能などに対応するためにブロックを操作不可にする
  public void LockBlocks() {
    blockPresenterMap.Values.ToList().ForEach((p) => { p.Draggable2d.Lock = true; });
  }

  // おてつだい機能などに対応するためにブロックを操作不可を解除
  public void UnLockBlocks() {
    blockPresenterMap.Values.ToList().ForEach((p) => { p.Draggable2d.Lock = false; });
  }

  /**
   * ボードを空にする
   */
  private void clearStageBlocks() {
    foreach (var p in blockPresenterMap) {
      Destroy(p.Value.gameObject);
    }
    blockPresenterMap.Clear();
    hintIndex = 0;
  }

  /**
   * ボード上にブロックを設置する
   */
  private void createStageBlocks() {
    // ゴールブロック作成
    GameObject row2Block = Instantiate(blockH2Prafab);
    row2Block.transform.SetParent(this.transform);
    row2Block.GetComponent<SpriteRenderer>().color = ColorCode.GetColor(Model.GameModel.Mode.Value, Model.GameModel.Level.Value);
    Cell goalBlockPosition = new Cell(Model.CenterRow, 0);
    // The goal block is a two-cell horizontal block at the centre row, column 0, stored under key
    // -1.
    var goalBlockPresenter = addBlockPresenter(row2Block, BlockType.Horizontal, 2, goalBlockPosition, -1);
    blockPresenterMap.Add(-1, goalBlockPresenter);
    Model.SetBlock(goalBlockPosition, goalBlockPresenter.Model);
    // 値が0より大きいセルをブロック化
    var blockCellValueList = Enumerable.Range(0, Model.Rows * Model.Cols).ToList()
    .Select((i) => {
      var row = i / Model.Rows;
      var col = i % Model.Rows;
      return new CellValue(row, col, stageData.Table[row, col]);
    })
    .Where((cellVal) => cellVal.Value > 0)
    .GroupBy((cellVal) => cellVal.Value)
    .Select((v, i) => new { v, i })
    .ToList();

    // Each group becomes one block keyed by its position plus one, not by its table value, so the
    // first group found gets key 1.
    blockCellValueList.ForEach((group) => {
      var cellValues = group.v.OrderBy((cellVal) => cellVal.Row * cellVal.Col);
      var number = group.i + 1;
      var garbageBlockPresenter = createGarbageBlock(cellValues.First(), cellValues.Last(), number);
      blockPresenterMap.Add(number, garbageBlockPresenter);
      Model.SetBlock(cellValues.First(), garbageBlockPresenter.Model);
    });
  }

  // ゴミブロック生成
  private BlockPresenter createGarbageBlock(Cell minCell, Cell maxCell, int number) {
    // A block whose end cells differ in row is vertical; its size counts cells end to end, e.g.
    // (1,2) to (3,2) gives 5 - 3 + 1 = 3.
    var blockType = minCell.Row < maxCell.Row ? BlockType.Vertical : BlockType.Horizontal;
    var blockSize = maxCell.Row + maxCell.Col - (minCell.Row + minCell.Col) + 1;
    var blockObject = CreateGarbageBlockObject(blockType, blockSize);
    blockObject.transform.SetParent(this.transform);
    return addBlockPresenter(blockObject, blockType, blockSize, minCell, number);
  }

  // ブロック追加
  private BlockPresenter addBlockPresenter(GameObject go, BlockType blockType, int size, Cell minCell, int number) {
    BlockPresenter presenter = go.AddComponent<BlockPresenter>();
    presenter.Model.Type = blockType;
    presenter.Model.Size = size;
    presenter.Model.Cell = minCell;
    presenter.Model.GameModel = Model.GameModel;
    presenter.Model.StageModel = Model;
    presenter.Model.Number = number;
    presenter._Parent = this;
    return presenter;
  }

  // ゴミブロック生成
  public GameObject CreateGarbageBlockObject(BlockType blockType, int size) {
    // Size 3 selects a three-cell prefab; any other size selects the two-cell one.
    if (blockType == BlockType.Vertical) {
      if (size == 3) {
        return Instantiate(blockV3Prafab);
      } else {
        return Instantiate(blockV2Prafab);
      }
    } else {
      if (size == 3) {
        return Instantiate(blockH3Prafab);
      } else {
        return Instantiate(blockH2Prafab);
      }
    }
  }

  private Cell getMoveToCell(MoveLog log, bool reverse = false) {

    var cell = blockPresenterMap[log.BlockNum].Model.Cell;
    // reverse flips the sign: a block at row 2, column 3 with 'r' and length 2 gives column 5, and
    // reversed gives column 1.
    var moveToCell = new Cell(cell.Row, cell.Col);
    switch (log.Direction) {
    case 't':
      moveToCell.Row -= log.Length * (reverse ? -1 : 1);
      break;
    case 'b':
      moveToCell.Row += log.Length * (reverse ? -1 : 1);
      break;
    case 'l':
      moveToCell.Col -= log.Length * (reverse ? -1 : 1);
      break;
    case 'r':
      moveToCell.Col += log.Length * (reverse ? -1 : 1);
      break;
    }
    return moveToCell;
  }

  // デバッグ用
  public void PrintTable() {
    var table = Model.Table;
    var tableString = string.Empty;
    for (var i = 0; i < table.GetLength(0); i++) {
      for (var j = 0; j < table.GetLength(1); j++) {
        // Single-character values get a leading space so the columns line up.
        if (table[i, j].ToString().Length == 1) {
          tableString += " " + table[i, j] + ", ";
        } else {
          tableString += table[i, j] + ", ";
        }
      }
      tableString += "\n";
    }
    Debug.Log(tableString);
  }
}
