/*
 * On start, builds a continuous spline through the world positions of this object's direct
 * children in hierarchy order, sampled into segments pieces (segments + 1 points). It draws the
 * spline in 3D with the locked-level material, using the assigned camera as the line camera, and
 * destroys the line with this object.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;


public class DrawSplineBetweenChildren : MonoBehaviour
{

    public float width = 20.0F;
    public int segments = 300;
    public Material lockedLevelMaterial;
	public Material clearedLevelMaterial;
	public Camera lineFacingCamera;
  
    VectorLine m_spline;

    void Start()
    {
		lineFacingCamera.enabled = false;
        m_spline = new VectorLine("Spline", new Vector3[segments + 1], lockedLevelMaterial, width, LineType.Continuous);
        List<Vector3> points = new List<Vector3>();
        foreach (Transform t in transform)
        {
            points.Add(t.position);
        }
        m_spline.MakeSpline(points.ToArray(), segments, false);
        m_spline.textureScale = 1.0f; // How many times the material is repeated.
		VectorLine.SetCamera3D(lineFacingCamera);
        m_spline.Draw3D();
		
    }
	
	void OnDestroy()
    {
        VectorLine.Destroy(ref m_spline);
    }
}
