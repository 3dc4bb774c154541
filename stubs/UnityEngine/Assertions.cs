// Stand-in for the Unity engine (UnityEngine.Assertions): InboxScreen imports the namespace and calls nothing in it;
// a compiled namespace needs one type.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
