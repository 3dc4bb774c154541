using UnityEngine;
using System.Collections.Generic;

// Generate a mesh plane that makes up a line from a set of points
// Will be a standard unity mesh filter

// Based on : http://gamedev.stackexchange.com/questions/28142/how-to-make-lines-with-given-thickness-in-2d-or-3d-with-triangles

[ExecuteInEditMode]
public class PelvivioLineRenderer : MonoBehaviour 
{
	// Our mesh copmonent to fill with the renderer data
	private MeshFilter m_LineMesh;

	// The set of points we want to draw the set of lines through
	public Vector3[] m_LinePoints;

	// The normal of the plane we want to generate (makes it look better if we orientate our plane perpendicular to the surface we are drawing on)
	public Vector3 m_PlaneNormal = Vector3.up;

	// The thickness of the line to draw
	public float m_Thickness = 0.1f;
				
	/// <summary>
	/// Needs at least two points: index 0 reads m_LinePoints[1], and two vertices are emitted per
	/// point, giving (n-1) quads.
	/// </summary>
	private void GenerateMesh()
	{
		Mesh mesh = new Mesh();
		List<Vector3> verticies = new List<Vector3> { };
		List<int> triangles = new List<int> { };

		int point_count = m_LinePoints.Length;
		int max_index = point_count - 1;

		for(int i = 0; i < point_count; ++i)
		{
			if(i == 0)
			{
				// The first set of verticies are special cases, we just want to generate a plane perpendicular to the first segment
				// We have no previous segment to base off
				{
					Vector3 v1 = m_LinePoints[i];
					Vector3 v2 = m_LinePoints[i + 1];
					// The cross product with the plane normal gives the sideways direction;
					// thickness is applied each side, so the full width is twice m_Thickness.
					Vector3 v = Vector3.Cross((v1 - v2), m_PlaneNormal).normalized;
					Vector3 v3 = v1 + (v * m_Thickness);
					Vector3 v4 = v1 - (v * m_Thickness);
					
					verticies.Add(v3);
					verticies.Add(v4);
				}
			}
			else if(i == max_index)
			{
				// The final verticies are also special cases - we want to generate a segment orientated perpendicular to the last segment in the set
				// We have no next segment to base off
				{
					Vector3 v1 = m_LinePoints[i - 1];
					Vector3 v2 = m_LinePoints[i];
					Vector3 v = Vector3.Cross((v1 - v2), m_PlaneNormal).normalized;
					Vector3 v3 = v2 + (v * m_Thickness);
					Vector3 v4 = v2 - (v * m_Thickness);
					
					verticies.Add(v3);
					verticies.Add(v4);
				}
			}
			else
			{
				// Generate a segment that lies in the mid-point between the previous and next segment
				// This will look really good as the lines line up
				{
					Vector3 v1 = m_LinePoints[i - 1];
					Vector3 v2 = m_LinePoints[i];
					Vector3 v3 = m_LinePoints[i + 1];
					
					// The averaged direction bisects the corner so both neighbouring quads share
					// the same edge vertices.
					Vector3 mid_line = ((v3 - v2).normalized + (v2 - v1).normalized).normalized;
					
					Vector3 ortho_mid = Vector3.Cross (mid_line, m_PlaneNormal);
					Vector3 ortho_v1 = Vector3.Cross((v1 - v2).normalized, m_PlaneNormal);
					
					// Scale the thickness by the amount the vector deltas vary against our mid point deltas
					// This means when lines bend at extreme values we scale up heavily to try and meet both corners
					// and vice versa - when the lines are straight we have standard value
					float scale = m_Thickness / Vector3.Dot (ortho_mid, ortho_v1);

					Vector3 v4 = v2 + (ortho_mid * scale);
					Vector3 v5 = v2 - (ortho_mid * scale);
					
					verticies.Add (v4);
					verticies.Add (v5);
				}
			}
		}
		
		// Link the verticies together - each set of verticies makes up a quad for that segment
		for(int i = 0; i < m_LinePoints.Length - 1; i++)
		{
			// Vertices 2i and 2i+1 belong to point i, so each quad joins them with 2i+2 and 2i+3
			// of the next point.
			int v = i * 2;
			
			triangles.Add (v);
			triangles.Add (v + 1);
			triangles.Add (v + 3);
			
			triangles.Add (v);
			triangles.Add (v + 3);
			triangles.Add (v + 2);
		}
		
		mesh.vertices = verticies.ToArray ();
		mesh.triangles = triangles.ToArray ();
		mesh.RecalculateBounds ();
		mesh.RecalculateNormals ();
		
		m_LineMesh.mesh = mesh;
	}

	private void Start () 
	{
		m_LineMesh = gameObject.GetComponent<MeshFilter> ();
		if(m_LineMesh == null)
        {
			m_LineMesh = gameObject.AddComponent<MeshFilter> ();
        }

		GenerateMesh ();
	}
	
	private void Update () 
	{
		// Rebuilds every frame in the editor so edits to points show immediately; at runtime the
		// mesh is built once in Start.
		if(Application.isEditor)
        {
			GenerateMesh ();
        }
	}
}
