/*
 * Wraps a Unity Animator for bone lookup, parenting objects onto bones and forwarding animation
 * events. Bones are found by name under this transform, and "root" means this transform itself.
 * Animation events calling _OnAnimationComplete or _OnAnimationEvent become events for the shared
 * handler.
 */
using UnityEngine;
using Pelvivio;
using Pelvivio.Extensions;

public class PelvivioMecanimAnimator : MonoBehaviour {
	public Animator _animator;
	private PelvivioAnimatorEventHandler m_EventHandler = new PelvivioAnimatorEventHandler();

	public PelvivioAnimatorEventHandler EventHandler {
		get { return m_EventHandler; }
	}
	
	private Transform FindBone(string bone_name) {
		// "root" returns this transform without searching, so a child named root is never reached
		// through this method.
		if(bone_name == "root") {
			return transform;
		}
		// When nothing is found, GetBonePosition returns zero, GetBoneTransform asserts and Attach
		// does nothing.
		return transform.Search(bone_name);
	}
	
	public Vector3 GetBonePosition(string bone_name) {
		Transform tr = FindBone(bone_name);
		return (tr != null) ? tr.position : Vector3.zero;
	}
	
	public Transform GetBoneTransform(string bone_name) {
		Transform tr = FindBone(bone_name);
		Pelvivio.Debug.Assert(tr!=null, "Tried to get bone ["+bone_name+"] for Animator ["+_animator+"], but it doesn't exist!");
		return tr;
	}
	
	public void Attach(string bone_name, GameObject attachment) {
		Transform tr = FindBone(bone_name);
		if(tr != null) {
			attachment.transform.parent = tr;
			// Only position is zeroed; rotation and scale are left to the caller, as
			// BoneAttachment.Attach sets them.
			attachment.transform.localPosition = Vector3.zero;
		}
	}
	 
	// Use this for initialization
	void Start () {
		// Replaces any Animator assigned in the inspector with the one on this object.
		_animator = GetComponent<Animator>();
		Pelvivio.Debug.Assert(_animator);
	}

	void _OnAnimationComplete(AnimationEvent argument) {
		// The event's string parameter serves both as the handler key and as the event name, and
		// the int parameter travels with it.
		m_EventHandler.CompletionHandler(argument.stringParameter, new PelvivioAnimatorEventHandler.Event(argument.stringParameter, argument.intParameter));
	}

	void _OnAnimationEvent(AnimationEvent argument) {
		m_EventHandler.EventHandler(argument.stringParameter, new PelvivioAnimatorEventHandler.Event(argument.stringParameter, argument.intParameter));
	}
}
