/*
 * Lists the kinds of puzzle tile, marked for serialization.
 */
using System;

[Serializable]
public enum TileType{
	STANDARD,
	REVERSED,
	LOCKED,
	UNLOCKING,
	IMMOBILE,
	FIND
}
