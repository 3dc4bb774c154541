// Stand-in for the tile-grid navigation kit (RadiusMarker): the range overlay. Nothing is drawn; it records the
// rings that are shown until HideAll.
using System.Collections.Generic;
using UnityEngine;

public class RadiusMarker : MonoBehaviour
{
	public struct Ring
	{
		public Vector3 position;
		public int radius;
		public int playerId;
		public int layer;
	}

	// The rings currently shown.
	public List<Ring> shown = new List<Ring>();

	public void Show(Vector3 position, int radius, int playerId, int layer)
	{
		shown.Add(new Ring { position = position, radius = radius, playerId = playerId, layer = layer });
	}

	public void HideAll()
	{
		shown.Clear();
	}
}
