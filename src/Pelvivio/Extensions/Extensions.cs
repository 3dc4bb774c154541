using System;
using UnityEngine;

namespace Pelvivio.Extensions
{
	public static class Extensions
	{
		/// <summary>
		/// Instantiates the prefab, places it at the position and rotation that are given, and puts
		/// it under parentObj; worldPositionStays as in Transform.SetParent (true keeps the world
		/// pose, false keeps the local one, as UI children need). A missing prefab gives null.
		/// </summary>
		public static GameObject InstantiateObject(this MonoBehaviour self, GameObject prefab, Vector3? position = null, Quaternion? rotation = null, GameObject parentObj = null, bool worldPositionStays = true)
		{
			if (prefab == null)
			{
				return null;
			}

			GameObject instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
			if (position.HasValue)
			{
				instance.transform.position = position.Value;
			}
			if (rotation.HasValue)
			{
				instance.transform.rotation = rotation.Value;
			}
			if (parentObj != null)
			{
				instance.transform.SetParent(parentObj.transform, worldPositionStays);
			}
			return instance;
		}

		/// <summary>
		/// Countdown text: hours:minutes:seconds, e.g. 01:05:09; hours go past 24 rather than
		/// showing days. A span below zero shows 00:00:00.
		/// </summary>
		public static string ToPelvivioString(this TimeSpan span)
		{
			if (span < TimeSpan.Zero)
			{
				span = TimeSpan.Zero;
			}
			return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
		}

		/// <summary>
		/// The first transform named name in a depth-first search of root and its descendants, or
		/// null.
		/// </summary>
		public static Transform Search(this Transform root, string name)
		{
			return attachmentSlots.SearchHierarchyForBone(root, name);
		}

		public static bool Contains(this TileNode.TileType mask, TileNode.TileType flag)
		{
			return (mask & flag) == flag;
		}
	}
}
