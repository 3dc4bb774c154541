/// <summary>
/// Small helpers shared by the UI and the cameras.
/// </summary>
public static class PelvivioUtils
{
	/// <summary>
	/// Quadratic ease-in-out: t time elapsed, b start value, c change, d duration. Gives b at t = 0
	/// and b + c at t = d, slow at both ends.
	/// </summary>
	public static float EaseInOutQuad(float t, float b, float c, float d)
	{
		t /= d / 2;
		if (t < 1)
		{
			return c / 2 * t * t + b;
		}
		t--;
		return -c / 2 * (t * (t - 2) - 1) + b;
	}

	/// <summary>
	/// Whether the mouse or the first touch is over a UI element, so that a tap there is not also
	/// taken as a tap on the world. The engine this build runs on has no UI event system (nothing
	/// is drawn or laid out, so no UI element can be under the pointer): always false.
	/// </summary>
	public static bool IsInputOverGameObject()
	{
		return false;
	}
}
