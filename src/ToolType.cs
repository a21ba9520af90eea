/// <summary>
/// The six tools, in the order of the tool buttons.
/// </summary>
public enum ToolType{
	UNDO,
	SHUFFLE,
	HINT,
	DRAGON,
	SMOKE,
	LUCK
}
