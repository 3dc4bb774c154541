// Stand-in for the Unity engine (UnityEngine.Space, SendMessageOptions, PrimitiveType): the enums the scripts name.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5
	}
}
