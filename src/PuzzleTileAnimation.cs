/// <summary>
/// Names the animation states a puzzle tile can be put into.
/// </summary>
public enum PuzzleTileAnimation{
	NONE,
	DEFAULT,
	DEFAULT_SLOW,
	IMMOBILE,
	SELECT_HIGHLIGHT,
	UNSELECTABLE,
	SOLUTION_HIGHLIGHT,
	STOP_SOL_HIGHLIGHT,
	GREY,
	ROTATE_SHOW,
	ROTATE_HIDE,
	LOCK_TILE,
	UNLOCK_TILE,
	UNLOCKING_TILE,
	FIRE_DESTROY,
	FIRE_UNDESTROY
}
