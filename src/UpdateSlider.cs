/*
 * Drives a Slider from UpdateValue's animation with value set to prev/max, so 25 of 100 gives
 * 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateSlider: UpdateValue
{
	protected Slider _slider;

	protected override void Setup()
	{
		_slider = GetComponent<Slider>();
	}
	
	protected override void UpdateValueInternal(float prev, float max)
	{
		_slider.value = prev / max;
	}
}
