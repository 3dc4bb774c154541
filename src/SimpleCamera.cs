/*
 * Keeps the shared camera stack in step with this object: its camera is pushed on enable, and on
 * disable every entry above it is popped, then the top entry once more.
 */
using UnityEngine;

public class SimpleCamera : MonoBehaviour
{
    public void OnEnable()
    {
        PelvivioCamera.CameraStack.Push(GetComponent<Camera>());
    }

    public void OnDisable()
    {
        while (PelvivioCamera.CameraStack.Count > 1 && PelvivioCamera.CameraStack.Peek() != GetComponent<Camera>())
        {
            PelvivioCamera.CameraStack.Pop();
        }

        PelvivioCamera.CameraStack.Pop();
    }
}
