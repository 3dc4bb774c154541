/*
 * Reads mouse and single-finger touch input in one place for the brawl view, treating the left
 * mouse button as a first touch, plus a pinch scale helper.
 */
using UnityEngine;

public class BrawlTouch
{
    /// <summary>
    /// Reports no touch while an inventory drag is active; an ended or cancelled first touch also
    /// counts as not touching.
    /// </summary>
    public static bool IsTouching()
    {
        if (InventoryControl.IsDragActive)
            return false;

        if (Input.GetMouseButton(0))
        {
            return true;
        }
        else if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            return touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary;
        }


        return false;
    }
    public static Vector3 GetTouchDelta()
    {
        if (Input.touchCount > 0)
        {
            return Input.GetTouch(0).deltaPosition;
        }
        return new Vector3(0f, 0f, 0f);
    }
    public static int GetTouchCount()
    {
        if (Input.touchCount > 0)
        {
            return Input.touchCount;
        }
        if (Input.GetMouseButton(0))
        {
            return 1;
        }
        return 0;
    }
    public static Vector3 GetTouchPosition()
    {

        if (Input.GetMouseButton(0))
        {
            return Input.mousePosition;
        }

        else if (Input.touchCount > 0)
        {
            return Input.GetTouch(0).position;
        }

        return new Vector3(0f, 0f, 0f);
    }

    /// <summary>
    /// Ratio of the current to the previous finger distance, so 150 over 100 gives 1.5; a zero
    /// distance returns 1 to avoid dividing by zero.
    /// </summary>
    public static float GetScaleFactor(Vector2 position1, Vector2 position2, Vector2 oldPosition1, Vector2 oldPosition2)
    {
        float dist = Vector2.Distance(position1, position2);
        float oldDist = Vector2.Distance(oldPosition1, oldPosition2);
        if (oldDist == 0 || dist == 0)
            return 1;
        return dist / oldDist;
    }
}
