/*
 * Spins the object every frame by `rotation` degrees per second in `rotSpace`, and moves it on
 * each axis according to that axis's hoverState. Sin or Cos make the axis oscillate around the
 * start position, with amplitude `translate` and angular frequency `freq`. Off makes it drift at
 * `translate` units per second, and a zero `translate` component holds the axis at its start.
 * Start records the start position and picks the space: World unparents the object and writes
 * `position`, while Local keeps the parent and writes `localPosition`. Update then rebuilds
 * `newPos` from `oldPos` and applies it.
 */
using UnityEngine;

public class CFX_AutoRotateSolrenia : MonoBehaviour {

    public Vector3 rotation;
    public Vector3 translate;
    public localTrans tranSpace;
    public hoverState sinCosX;
    public hoverState sinCosY;
    public hoverState sinCosZ;
    public Space rotSpace = Space.Self;

    public float freqX = 1.0f;
    public float freqY = 1.0f;
    public float freqZ = 1.0f;

    /// <summary>
    /// Start position in the chosen space; oscillations are centred on it, and axes with zero
    /// translate snap back to it each frame.
    /// </summary>
    Vector3 oldPos;
    Vector3 worldPos;
    /// <summary>
    /// Kept across frames, because Off axes add to last frame's value instead of recomputing from
    /// oldPos.
    /// </summary>
    Vector3 newPos;
    Vector3 localPos;
    Transform currentParent;

    // Use this for initialization
    void Start () {

        currentParent = transform.parent;
        localPos      = transform.localPosition;
        worldPos      = transform.position;

        if (tranSpace == localTrans.Local) {
            transform.parent = currentParent;
            oldPos           = transform.localPosition;
            localPos         = transform.localPosition;
            newPos           = localPos;
        }
        else if (tranSpace == localTrans.World) {
            // After unparenting the object keeps its world position but no longer follows its
            // former parent.
            transform.parent = null;
            oldPos           = transform.position;
            worldPos         = transform.position;
            newPos           = worldPos;
        }
    }

    // Update is called once per frame
    void Update () {

        if (sinCosX == hoverState.Sin && translate.x != 0) {
            // Example: freqX = 1 and translate.x = 0.5 give an offset between -0.5 and 0.5, with a
            // period of 2π ≈ 6.28 seconds.
            newPos.x = sineIt(freqX, translate.x) + oldPos.x;
        }
        else if (sinCosX == hoverState.Cos && translate.x != 0) {
            newPos.x = cosIt(freqX, translate.x) + oldPos.x;
        }
        else if (sinCosX == hoverState.Off && translate.x != 0) {
            // Frame-rate independent drift: translate.x = 2 moves 2 units per second with no
            // limit.
            newPos.x += (translate.x * Time.deltaTime);
        }
        else {
            newPos.x = oldPos.x;
        }

        if (sinCosY == hoverState.Sin && translate.y != 0) {
            newPos.y = sineIt(freqY, translate.y) + oldPos.y;
        }
        else if (sinCosY == hoverState.Cos && translate.y != 0) {
            newPos.y = cosIt(freqY, translate.y) + oldPos.y;
        }
        else if (sinCosY == hoverState.Off && translate.y != 0) {
            newPos.y += (translate.y * Time.deltaTime);
        }
        else {
            newPos.y = oldPos.y;
        }

        if (sinCosZ == hoverState.Sin && translate.z != 0) {
            newPos.z = sineIt(freqZ, translate.z) + oldPos.z;
        }
        else if (sinCosZ == hoverState.Cos && translate.z != 0) {
            newPos.z = cosIt(freqZ, translate.z) + oldPos.z;
        }
        else if (sinCosZ == hoverState.Off && translate.z != 0) {
            newPos.z += (translate.z * Time.deltaTime);
        }
        else {
            newPos.z = oldPos.z;
        }

        transform.Rotate(rotation * Time.deltaTime, rotSpace);

        if (tranSpace == localTrans.Local) {
            transform.localPosition = newPos;
        }
        else if (tranSpace == localTrans.World) {
            transform.position = newPos;
        }
        
    }

    /// <summary>
    /// Based on Time.time, so the phase depends on time since the game started; instances with
    /// equal freq oscillate in step.
    /// </summary>
    float sineIt(float freq, float trans) {
        return Mathf.Sin(Time.time * freq) * trans;
    }

    float cosIt(float freq, float trans) {
        return Mathf.Cos(Time.time * freq) * trans;
    }
    
}
