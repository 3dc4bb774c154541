// Stand-in for Vectrosity (4.x API shape: Vectrosity.VectorLine, LineType, Joins), a line renderer: a line holds its
// points and settings; MakeCircle, MakeRect and MakeSpline compute the points; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete
	}

	public enum Joins
	{
		None,
		Weld
	}

	public class VectorLine
	{
		public string name;
		public Vector2[] points2;
		public Vector3[] points3;
		public bool active = true;
		public Color color = Color.white;
		public float textureScale;

		/// <summary>
		/// The material, width, line type and joins are ignored in this stub, whereas Vectrosity
		/// uses them to build the line's mesh.
		/// </summary>
		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType = LineType.Continuous, Joins joins = Joins.None)
		{
			this.name = name;
			points3 = points;
		}

		public VectorLine(string name, Vector2[] points, Material material, float width, LineType lineType = LineType.Continuous, Joins joins = Joins.None)
			: this(name, (Vector3[])null, material, width, lineType, joins)
		{
			points2 = points;
		}

		int PointCount
		{
			get { return points2 != null ? points2.Length : (points3 != null ? points3.Length : 0); }
		}

		void SetPoint(int index, Vector3 point)
		{
			if (points2 != null)
			{
				points2[index] = new Vector2(point.x, point.y);
			}
			else
			{
				points3[index] = point;
			}
		}

		public void AddNormals()
		{
		}

		public void AddTangents()
		{
		}

		/// <summary>A closed circle over all the points of the line (the last point meets the first).</summary>
		public void MakeCircle(Vector3 origin, float radius)
		{
			int count = PointCount;
			if (count < 2)
			{
				UnityEngine.Debug.LogError("VectorLine.MakeCircle: line \"" + name + "\" needs at least 2 points");
				return;
			}
			int segments = count - 1;
			for (int i = 0; i < count; ++i)
			{
				double angle = 2.0 * Math.PI * (i % segments) / segments;
				SetPoint(i, new Vector3(origin.x + radius * (float)Math.Cos(angle), origin.y + radius * (float)Math.Sin(angle), origin.z));
			}
		}

		/// <summary>A closed rectangle in the first 5 points.</summary>
		public void MakeRect(Vector2 topLeft, Vector2 bottomRight)
		{
			if (PointCount < 5)
			{
				UnityEngine.Debug.LogError("VectorLine.MakeRect: line \"" + name + "\" needs at least 5 points");
				return;
			}
			SetPoint(0, new Vector3(topLeft.x, topLeft.y, 0));
			SetPoint(1, new Vector3(bottomRight.x, topLeft.y, 0));
			SetPoint(2, new Vector3(bottomRight.x, bottomRight.y, 0));
			SetPoint(3, new Vector3(topLeft.x, bottomRight.y, 0));
			SetPoint(4, new Vector3(topLeft.x, topLeft.y, 0));
		}

		/// <summary>A Catmull-Rom spline through the points, in segments + 1 points of the line.</summary>
		public void MakeSpline(Vector3[] splinePoints, int segments, bool loop)
		{
			if (splinePoints == null || splinePoints.Length < 2 || segments < 1 || PointCount < segments + 1)
			{
				UnityEngine.Debug.LogError("VectorLine.MakeSpline: line \"" + name + "\" needs 2 spline points and segments + 1 points");
				return;
			}
			int n = splinePoints.Length;
			int sections = loop ? n : n - 1;
			for (int i = 0; i <= segments; ++i)
			{
				float t = (float)i / segments * sections;
				int section = Math.Min((int)t, sections - 1);
				float u = t - section;
				Vector3 p0 = SplinePoint(splinePoints, section - 1, loop);
				Vector3 p1 = SplinePoint(splinePoints, section, loop);
				Vector3 p2 = SplinePoint(splinePoints, section + 1, loop);
				Vector3 p3 = SplinePoint(splinePoints, section + 2, loop);
				float u2 = u * u;
				float u3 = u2 * u;
				SetPoint(i, 0.5f * ((2.0f * p1) + (p2 - p0) * u + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * u2 + (3.0f * p1 - p0 - 3.0f * p2 + p3) * u3));
			}
		}

		static Vector3 SplinePoint(Vector3[] points, int index, bool loop)
		{
			int n = points.Length;
			if (loop)
			{
				return points[((index % n) + n) % n];
			}
			return points[Math.Max(0, Math.Min(n - 1, index))];
		}

		/// <summary>
		/// The body is empty here, unlike Vectrosity, where Draw builds and renders the line, so
		/// nothing appears on screen.
		/// </summary>
		public void Draw()
		{
		}

		public void Draw3D()
		{
		}

		/// <summary>
		/// This does nothing in this stub; in Vectrosity it sets the camera that 3D lines are drawn
		/// with.
		/// </summary>
		public static void SetCamera3D(Camera camera)
		{
		}

		/// <summary>
		/// This stub only marks the line inactive and nulls the reference; Vectrosity also destroys
		/// the line's game object.
		/// </summary>
		public static void Destroy(ref VectorLine line)
		{
			if (line != null)
			{
				line.active = false;
			}
			line = null;
		}

		public static void Destroy(VectorLine[] lines)
		{
			if (lines != null)
			{
				foreach (VectorLine line in lines)
				{
					if (line != null)
					{
						line.active = false;
					}
				}
			}
		}

		public static void Destroy(List<VectorLine> lines)
		{
			if (lines != null)
			{
				Destroy(lines.ToArray());
			}
		}
	}
}
