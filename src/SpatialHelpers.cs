using System.Collections.Generic;
using UnityEngine;

public static class SpatialHelpers
{
	/// <summary>
	/// The item nearest to the target's position (destroyed items are skipped), or null when there
	/// is none.
	/// </summary>
	public static T FindClosest<T>(IEnumerable<T> items, Transform target) where T : Component
	{
		T closest = null;
		float closest_distance = float.MaxValue;
		foreach (T item in items)
		{
			if (item == null)
			{
				continue;
			}
			float distance = (item.transform.position - target.position).sqrMagnitude;
			if (closest == null || distance < closest_distance)
			{
				closest = item;
				closest_distance = distance;
			}
		}
		return closest;
	}
}
