/*
 * Every frame, in the editor as well as in play, immediately destroys each Animator on this object
 * and its children.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RemoveAnimators : MonoBehaviour
{
	void Update ()
	{
			Animator[] animators = GetComponentsInChildren<Animator>();
			Debug.Log(animators);

			foreach (Animator animator in animators) {
				DestroyImmediate(animator);
			}
		}
	
}
