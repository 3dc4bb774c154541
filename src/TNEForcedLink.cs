/*
 * Collects TileNode links; LinkWith skips a node already in the list.
 */
using UnityEngine;

public class TNEForcedLink : MonoBehaviour {

	public System.Collections.Generic.List<TileNode> links = new System.Collections.Generic.List<TileNode>();

	public void LinkWith(TileNode node)
	{
		if(!links.Contains(node))
			links.Add(node);
	}
}
