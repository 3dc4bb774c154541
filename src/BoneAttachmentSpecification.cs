/*
 * Declares which attachment markers an item may go on, as a space-separated list of marker object
 * names, together with the prefab to clone onto them.
 */
using UnityEngine;

public class BoneAttachmentSpecification : MonoBehaviour {
	public string m_ValidAttachmentPoints;
	public GameObject m_Attachment;
	
	private string[] m_ValidAttachmentPointList;
	
	// Use this for initialization
	void Awake () {
		// Split once here, so changing the string after Awake does not change the matches; "hand_l
		// hand_r" gives two names.
		m_ValidAttachmentPointList = m_ValidAttachmentPoints.Split(' ');
	}
	
	/// <summary>
	/// Names are compared exactly and case-sensitively.
	/// </summary>
	public bool CanAttachTo(BoneAttachment bone_attachment) {
		foreach(string attach_pt in m_ValidAttachmentPointList){
			if(bone_attachment.gameObject.name == attach_pt) {
				return true;
			}
		}
		
		return false;
	}
}
