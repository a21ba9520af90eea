/// <summary>
/// Names the seven tile groups, such as bamboo, winds and dragons.
/// </summary>
public enum TileSet{
	BAMBOO,
	COINS,
	CHARACTERS,
	WINDS,
	SEASONS,
	DRAGONS,
	FLOWERS
}
