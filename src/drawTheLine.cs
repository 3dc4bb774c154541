/*
 * At start, adds a LineRenderer with a new multiply-shader material, the c1 to c2 colours and a
 * fixed width, and gives it one vertex per child. Each vertex takes the position of the child
 * named MapObjective plus its index, such as MapObjective0.
 */
using UnityEngine;
using Vectrosity;

public class drawTheLine : MonoBehaviour
{
	public Color c1 = Color.yellow;
	public Color c2 = Color.red;
	public Material lineMaterial;
	public float width = 0.5f;
	public Transform[] points;

	private int pointCount;

	Vector3 pos;

	// Use this for initialization
	void Start ()
	{
		lineMaterial = new Material(Shader.Find("Particles/Multiply"));
		LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.material = lineMaterial;
		lineRenderer.SetColors(c1,c2);
		lineRenderer.SetWidth (width, width);
		pointCount = transform.childCount;
		lineRenderer.SetVertexCount (pointCount);
		points = new Transform[pointCount];
		for (int i = 0; i < pointCount; i++)
		{
			Transform childTransform = transform.Find("MapObjective" + i);
			if (childTransform != null)
			{
				points[i] = childTransform.transform;
			}
		}
		// When no child has the expected name for an index, that vertex is not set here, while the
		// vertex count still equals the child count.
		for (int i = 0; i < pointCount; i++)
		{
			if (points[i] != null)
			{
				lineRenderer.SetPosition (i, points[i].transform.position);
			}
		}
	}
	
	// Update is called once per frame

	void Update ()
	{
	
	}

}
