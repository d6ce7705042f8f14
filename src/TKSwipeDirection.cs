/*
 * A flags enum of eight swipe directions, one bit each with values 1 to 128, plus named unions of
 * them. WallExtent lists four sides.
 */
using UnityEngine;

[System.Flags]
public enum TKSwipeDirection {
	Left = 1 << 0,
	Right = 1 << 1,
	Up = 1 << 2,
	Down = 1 << 3,
	UpLeft = 1 << 4,
	DownLeft = 1 << 5,
	UpRight = 1 << 6,
	DownRight = 1 << 7,

	Horizontal = Left | Right,
	Vertical = Up | Down,
	Cardinal = Horizontal | Vertical,

	DiagonalUp = UpLeft | UpRight,
	DiagonalDown = DownLeft | DownRight,
	DiagonalLeft = UpLeft | DownLeft,
	DiagonalRight = UpRight | DownRight,
	Diagonal = UpLeft | DownLeft | UpRight | DownRight,

	RightSide = Right | UpRight | DownRight,
	LeftSide = Left | UpLeft | DownLeft,
	TopSide = Up | UpLeft | UpRight,
	BottomSide = Down | DownLeft | DownRight,

	/// <summary>
	/// All covers all eight bits, value 255. For example, TopSide is Up | UpLeft | UpRight = 4 + 16
	/// + 64 = 84.
	/// </summary>
	All = Horizontal | Vertical | Diagonal,

}

public enum WallExtent {
    Up,
    Down,
    Left,
    Right
}
