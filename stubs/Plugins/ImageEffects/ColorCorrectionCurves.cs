// Stand-in for the ColorCorrectionCurves image effect (Unity standard assets): a renderer; it holds its settings and
// draws nothing.
using UnityEngine;

public class ColorCorrectionCurves : MonoBehaviour
{
	public float saturation = 1.0f;

	/// <summary>Would rebuild the colour curves from the settings; nothing is drawn here.</summary>
	public void UpdateParameters()
	{
	}
}
