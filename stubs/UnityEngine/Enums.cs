// Stand-in for the Unity engine (UnityEngine.Space, SendMessageOptions, PrimitiveType): the enums the scripts name.
namespace UnityEngine
{
	public enum Space
	{
		Self = 1
	}

	public enum SendMessageOptions
	{
		DontRequireReceiver = 1
	}

	public enum PrimitiveType
	{
		Quad = 5
	}
}
