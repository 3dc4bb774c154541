using UnityEngine;

public class hextest : MonoBehaviour {

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		DrawHex(Vector3.zero);
		DrawHex(new Vector3(1,0,0));
	}

	void DrawHex(Vector3 pos)
	{
		float size = 0.5f;
		float size2 = 0.25f;
		
		float c = 0.8660254f;
		
		// Half of sqrt(3)/2, about 0.433, so each diagonal spoke (z 0.25) is 0.5 long like the
		// vertical spokes.
		float xOffset = c / 2;
		
		//Top Line, center square
		Gizmos.DrawLine(pos, pos+new Vector3(0,0,size));
		
		//Bottom Line, center square
		Gizmos.DrawLine(pos, pos+new Vector3(0,0,-size));
		
		//Top Right line
		Gizmos.DrawLine(pos, pos+new Vector3(xOffset,0,size2));
		
		//Bottom Right Line
		Gizmos.DrawLine(pos, pos+new Vector3(xOffset,0,-size2));
		
		//Top Left Line
		Gizmos.DrawLine(pos, pos+new Vector3(-xOffset,0,size2));
		
		//Bottom Left Line
		Gizmos.DrawLine(pos, pos+new Vector3(-xOffset,0,-size2));
	}
}
