/*
 * Stores an integer drag index on a GameObject for other components.
 */
using UnityEngine;

public class DragUnit : MonoBehaviour {

    public int _dragIndex;
}
