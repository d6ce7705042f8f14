/*
 * Saveable component holding one DateTime, saveTime, tagged with SaveProperty.
 */
using System;

public class SaveMetaData: SaveableBehaviour
{
	[SaveProperty]
	public DateTime saveTime;
}
