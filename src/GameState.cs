/*
 * Plain data holder for bubble game state, record, best level and top table.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

[Obfuscation(Exclude = true)]
public class GameState {
	public BubbleState bubbleState;
	public int bubbleGameRecord;
	public int bubbleGameBestLevel;
	/// <summary>
	/// Starts empty rather than null.
	/// </summary>
	public List<BubbleRecord> topTable = new List<BubbleRecord>();
}
