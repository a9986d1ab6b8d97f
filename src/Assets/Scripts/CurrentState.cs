/*
 * Holds game-wide mutable state in static fields that any code can read or change: the clear flag,
 * the coin count and the review flag that DBManager mirrors from GameState, the per-slot save
 * display data, and text settings. The slot arrays have ConstUtil.SaveSlot.MAX_SLOT entries.
 */
using UnityEngine;

public static class CurrentState {
	public static bool GameClear = false;
	public static int Coin = 0;
	public static bool Review = false;
	public static bool[] SaveSlotUse = new bool[ConstUtil.SaveSlot.MAX_SLOT];
	/// <summary>
	/// The size and the initializer must agree, so MAX_SLOT has to be a constant equal to the eight
	/// listed entries.
	/// </summary>
	public static string[] SaveSlotTitle = new string[ConstUtil.SaveSlot.MAX_SLOT] {
		string.Empty, string.Empty, string.Empty, string.Empty
		, string.Empty, string.Empty, string.Empty, string.Empty
	};
	public static string[] SaveSlotDate = new string[ConstUtil.SaveSlot.MAX_SLOT] {
		string.Empty, string.Empty, string.Empty, string.Empty
		, string.Empty, string.Empty, string.Empty, string.Empty
	};
	public static bool IsNewGame = false;
	public static float screenRatio = 9.0f;
	public static float fontScale = 1.0f;
	public static bool didAdjustFontSize = false;
	public static string Language = "JP";
}
