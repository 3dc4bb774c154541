using UnityEngine;

public class attachmentSlots : MonoBehaviour {
  public GameObject m_AttachPoint;

  public GameObject[] m_MeshObjectList;
  
  internal static Transform SearchHierarchyForBone(Transform current, string name) {
    if(current.name == name) {
      return current;
    }
    
    for(int i = 0; i < current.childCount; ++i) {
      Transform found = SearchHierarchyForBone(current.GetChild(i), name);
      
      if(found != null) {
        return found;
      }
    }
    
    return null;
  }
  
  /// <summary>
  /// Needs a non-empty m_MeshObjectList; Range with an int maximum excludes Length.
  /// </summary>
  void Awake() {
    // Pick one item randomly from the mesh object list and instantiate
    // this as a child under the attach point.
    int random_index = UnityEngine.Random.Range(0, m_MeshObjectList.Length);
    GameObject new_item = Instantiate(m_MeshObjectList[random_index]);
    
    // Get hold of the skinned mesh renderer
    SkinnedMeshRenderer smr = new_item.GetComponentInChildren<SkinnedMeshRenderer>();
    if(smr != null)
    {
      // THIS FIX ONLY APPLIES WHEN USING AN INTERCEPTION ATTACH POINT ON CHARACTERS
      // THAT HAVE BEEN MIXED AND MATCHED.
      GameObject new_smr_item = Instantiate(smr.gameObject);
      new_smr_item.transform.parent = m_AttachPoint.transform;

      SkinnedMeshRenderer new_smr = new_smr_item.GetComponent<SkinnedMeshRenderer>();
      // Any bone name missing under the attach point becomes null.
      new_smr.rootBone = SearchHierarchyForBone(m_AttachPoint.transform, new_smr.rootBone.name);
      Transform[] bones = new Transform[new_smr.bones.Length];
      for(int i = 0; i < new_smr.bones.Length; ++i) {
        bones[i] = SearchHierarchyForBone(m_AttachPoint.transform, new_smr.bones[i].name);
      }
      new_smr.bones = bones;
      
      // The first instance was only a source for the renderer; the copy keeps the rendering.
      DestroyImmediate(new_item);
    }
    else {
      // just drop the new_item under the attach point
      new_item.transform.position = transform.position;
      new_item.transform.rotation = m_MeshObjectList[random_index].transform.rotation;
      new_item.transform.parent = m_AttachPoint.transform;
      new_item.name = m_MeshObjectList[random_index].gameObject.name;
    }
  }
}
