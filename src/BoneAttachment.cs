/*
 * Places a cloned item on a named bone of a character so that it keeps the pose this marker object
 * had relative to that bone when the scene woke. Awake records the marker's offset in bone space
 * and the inverse bone rotation. Attach clones an item, parents it to the bone through the
 * animator and applies those recorded values, and Remove destroys the clone. The static
 * ShowAttachment and HideAttachment pick, among a receiver's markers, the first one whose object
 * name the item's specification lists.
 */
using UnityEngine;

public class BoneAttachment : MonoBehaviour {
	public PelvivioMecanimAnimator m_AttachToAnimator;
	public string m_AttachBone = "root";
	
	private GameObject m_AttachmentInstance;

	private Quaternion m_InverseBoneRotation;
	private Quaternion m_InitialWorldAttachRotation;
	private Vector3 m_OffsetBS;

	/// <summary>
	/// Searches inactive children too. Only the first matching marker receives the clone, and
	/// nothing happens if the item carries no specification.
	/// </summary>
	public static void ShowAttachment(GameObject receiver, GameObject item_to_attach) {
		BoneAttachmentSpecification bone_attachment = item_to_attach.GetComponent<BoneAttachmentSpecification>();
		
		if(bone_attachment != null) {
			foreach(BoneAttachment attachment in receiver.GetComponentsInChildren<BoneAttachment>(true)) {
				if(bone_attachment.CanAttachTo(attachment)) {
					attachment.Attach(bone_attachment.m_Attachment);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same first-match rule as ShowAttachment, so it clears the marker that
	/// ShowAttachment would have filled for the same item.
	/// </summary>
	public static void HideAttachment(GameObject receiver, GameObject item_to_attach) {
		BoneAttachmentSpecification bone_attachment = item_to_attach.GetComponent<BoneAttachmentSpecification>();
		
		if(bone_attachment != null) {
			foreach(BoneAttachment attachment in receiver.GetComponentsInChildren<BoneAttachment>(true)) {
				if(bone_attachment.CanAttachTo(attachment)) {
					attachment.Remove();
					break;
				}
			}
		}
	}
	
	// Use this for initialization
	void Awake () {
		if(m_AttachToAnimator == null) {
			Debug.Log("BoneAttachment requires an PelvivioMecanimAnimator specified for Attatch To Animator - none picked, so will search sibling components.");
			// Falls back to the first animator found under this object's parent, so the object
			// needs a parent transform.
			GameObject family_parent = gameObject.transform.parent.gameObject;
			m_AttachToAnimator = family_parent.GetComponentInChildren<PelvivioMecanimAnimator>();
		}
		Pelvivio.Debug.Assert(m_AttachToAnimator != null, "BoneAttachment requires an PelvivioMecanimAnimator specified for Attatch To Animator");
		Transform bone_l = m_AttachToAnimator.GetBoneTransform(m_AttachBone);
		Vector3 bone_p = bone_l.position;
		Quaternion bone_r = bone_l.rotation;
		Vector3 attach_p = transform.position;
		m_InitialWorldAttachRotation = transform.rotation;

		// work out offset of attachment transform in bone space
		Vector3 offset = attach_p - bone_p;
		// The vector converts with a w of zero, so the matrix applies the bone's inverse rotation
		// and scale but not its translation, which the subtraction already removed; the offset is
		// fixed at Awake, so moving the marker later changes nothing.
		m_OffsetBS = bone_l.worldToLocalMatrix * offset;

		// get bones rotation in model space
		m_InverseBoneRotation = Quaternion.Inverse(bone_r);
	}
	
	public void Attach (GameObject item_to_clone) {
		if(m_AttachmentInstance != null) {
			Debug.LogWarning("Attaching item to BoneAttachment that is already occupied, will remove existing attachment.");
			Remove();
		}
		m_AttachmentInstance = Instantiate(item_to_clone);
		// The prefab's own rotation is applied after the marker's initial world rotation, and the
		// inverse bone rotation re-expresses the result in the bone's frame, so once parented the
		// clone matches that rotation while the bone is posed as it was at Awake.
		Quaternion expected_rot = m_InverseBoneRotation * m_InitialWorldAttachRotation * m_AttachmentInstance.transform.localRotation;
		// Parenting comes before position, rotation and scale are written, because those local
		// values are relative to the bone.
		m_AttachToAnimator.Attach(m_AttachBone, m_AttachmentInstance);
		m_AttachmentInstance.transform.localPosition = m_OffsetBS;
		m_AttachmentInstance.transform.localRotation = expected_rot;
		// Multiplies the prefab's scale component-wise by the marker's local scale, e.g. (1,1,1)
		// with a marker of (2,1,1) gives (2,1,1).
		m_AttachmentInstance.transform.localScale = Vector3.Scale(m_AttachmentInstance.transform.localScale, transform.localScale);
	}
	
	public void Remove () {
		if(m_AttachmentInstance != null) {
			// Deactivating first hides the clone at once, since Destroy only takes effect at the
			// end of the frame.
			m_AttachmentInstance.SetActive(false);
			Destroy(m_AttachmentInstance);
			m_AttachmentInstance = null;
		}
	}
}
