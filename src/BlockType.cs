/// <summary>
/// ブロックの向き
/// </summary>
public enum BlockType {
	Vertical,
	Horizontal
}
