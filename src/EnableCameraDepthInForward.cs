/*
 * Makes the attached camera render a depth texture on Start, unless a depth texture mode is
 * already set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
  private void Start()
  {
    Set();
  }

  private void Set()
  {
    if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
    {
      GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
  }
}
