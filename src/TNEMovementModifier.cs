/*
 * Stores a serialized list of entries, each pairing a tile type with an integer moves modifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class TNEMovementModifier : MonoBehaviour {

	[System.Serializable]
	public class MovementInfo
	{
		public TileNode.TileType tileType = TileNode.TileType.Normal;
		public int movesModifier = 0;
	}

	public List<MovementInfo> moveInfos = new List<MovementInfo>();
}
