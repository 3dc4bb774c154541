// Stand-in for the Unity engine (UnityEngine.Camera, UnityEngine.DepthTextureMode): camera settings and
// the projections between the screen (Screen.width x Screen.height pixels, origin bottom-left, z = distance
// along the camera's forward axis) and the world, perspective or orthographic, from the camera's transform.
// Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    public class Camera : Behaviour
    {
        // Every camera made, in order; destroyed ones are dropped when the list is next read.
        private static readonly List<Camera> ms_All = new List<Camera>();

        public Camera()
        {
            ms_All.Add(this);
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; } = 0.3f;
        public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }

        // Width over height of the screen.
        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        // GameObjects have no tags in this stand-in (src sets none), so no camera is tagged "MainCamera" and this
        // is the first camera that is enabled on an active GameObject.
        public static Camera main
        {
            get
            {
                ms_All.RemoveAll(c => c == null);
                for (int i = 0; i < ms_All.Count; i++)
                {
                    if (ms_All[i].ActiveAndEnabled) return ms_All[i];
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float depth = local.z;
            float halfH, halfW;
            if (orthographic)
            {
                halfH = orthographicSize;
                halfW = halfH * aspect;
            }
            else
            {
                float d = Math.Abs(depth) < 1e-6f ? 1e-6f : depth;
                halfH = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * d;
                halfW = halfH * aspect;
            }
            float sx = (local.x / halfW + 1f) * 0.5f * Screen.width;
            float sy = (local.y / halfH + 1f) * 0.5f * Screen.height;
            return new Vector3(sx, sy, depth);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            return t.position + t.rotation * ScreenToLocal(position.x, position.y, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector3 origin = t.position + t.rotation * ScreenToLocal(position.x, position.y, nearClipPlane);
            Vector3 direction = orthographic ? t.rotation * Vector3.forward : origin - t.position;
            return new Ray(origin, direction);
        }

        // The point in the camera's own space (forward +z) seen at screen pixel (x, y) at the given depth.
        private Vector3 ScreenToLocal(float x, float y, float depth)
        {
            float nx = x / Screen.width * 2f - 1f;
            float ny = y / Screen.height * 2f - 1f;
            float halfH = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * depth;
            float halfW = halfH * aspect;
            return new Vector3(nx * halfW, ny * halfH, depth);
        }
    }
}
