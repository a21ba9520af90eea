/// <summary>
/// Names the four game modes: classic, reversed, find and battle.
/// </summary>
public enum GameMode{
	CLASSIC,
	REVERSED,
	FIND,
	BATTLE
}
