/*
 * On Awake, gives the renderer's own material an opaque colour, each channel drawn independently
 * between _minimumValue and _maximumValue.
 */
using UnityEngine;

public class RandomizeColor : MonoBehaviour
{
	
	public float _minimumValue = 0.4f;
	public float _maximumValue = 1.0f;

	void Awake()
	{
		if (GetComponent<Renderer>())
		{
			GetComponent<Renderer>().material.color = new Color(Random.Range(_minimumValue, _maximumValue), Random.Range(_minimumValue, _maximumValue), Random.Range(_minimumValue, _maximumValue), 1.0f);
		}
	}
}
