/*
 * Swipe directions, one bit each, so Horizontal, Vertical and All are unions that can be tested
 * with &.
 */
using UnityEngine;


namespace Prime31
{
	public enum SwipeDirection
	{
		Left		= 1 << 0,
		Right		= 1 << 1,
		Up			= 1 << 2,
		Down		= 1 << 4,
		Horizontal	= Left | Right,
		Vertical	= Up | Down,
		All			= Horizontal | Vertical
	}
}
