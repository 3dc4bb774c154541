/*
 * An Image whose raycasts always fail, so pointer events pass through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PenetrableImage : Image
{
	public override bool Raycast(Vector2 sp, Camera eventCamera)
	{
		return false;
	}
}
