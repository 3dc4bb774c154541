/*
 * Editor-time map preview. While not playing and with m_Update set, each Update destroys every
 * child and rebuilds the map from m_Map through Builder, parenting the result here.
 */
using UnityEngine;
using System.Collections.Generic;

using Pelvivio.Map;

[ ExecuteInEditMode ]

[ AddComponentMenu( "Pelvivio/Map/TMX Viewer" ) ]
public class TMXViewer : MonoBehaviour {
  public Asset m_Map;
  public bool m_Update;

  void ClearChildren() {
    List<GameObject> to_remove = new List<GameObject>();
    // Children are collected first, because destroying them inside this loop would shift the child
    // indices.
    for ( int child = 0; child < gameObject.transform.childCount; ++child ) {
      GameObject obj = gameObject.transform.GetChild(child).gameObject;
      if ( obj != null ) {
        if ( !to_remove.Contains(obj) ) {
          to_remove.Add(obj);
        }
      }
    }

    foreach ( GameObject obj in to_remove ) {
      DestroyImmediate(obj);
    }

		to_remove.Clear();
  }

  void Update() {
    if ( Application.isPlaying ) { /* DISABLE AT RUNTIME */
      return;
    }

    if ( !m_Update ) {
      return;
    }

    ClearChildren();
    {
      if ( m_Map != null ) {
        GameObject map = Builder.BuildMap(m_Map);
        map.transform.parent = gameObject.transform;
      }
    }
  }
}
