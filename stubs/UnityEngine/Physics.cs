// Stand-in for the Unity engine (UnityEngine.Physics, Collider, BoxCollider, Rigidbody): raycasts over the
// colliders that exist. A collider counts while it is enabled, not destroyed, and its GameObject is active in
// the hierarchy. A BoxCollider is the box `center` +- `size`/2 in its transform's local space (so it moves, turns
// and scales with the transform and its parents); a ray hits it only from outside, as in Unity, and the nearest
// hit wins. Nothing moves by itself: there is no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        // Every layer but "Ignore Raycast" (2), as in Unity.
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider collider in Collider.Live())
            {
                if (!collider.Counts()) continue;
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                float distance;
                if (collider.Intersect(ray, maxDistance, out distance) && (!found || distance < hitInfo.m_Distance))
                {
                    hitInfo = Collider.MakeHit(collider, ray, distance);
                    found = true;
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        // Every collider made; destroyed ones are dropped when the list is next read.
        private static readonly List<Collider> ms_All = new List<Collider>();

        public Collider()
        {
            ms_All.Add(this);
        }

        public bool enabled { get; set; } = true;

        // World-space axis-aligned box around the collider; a shapeless collider is a point at its transform.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float distance;
            if (Counts() && Intersect(ray, maxDistance, out distance))
            {
                hitInfo = MakeHit(this, ray, distance);
                return true;
            }
            hitInfo = new RaycastHit();
            return false;
        }

        // Distance along the ray (its direction has length 1) to where it enters the shape, if within maxDistance.
        internal virtual bool Intersect(Ray ray, float maxDistance, out float distance)
        {
            distance = 0f;
            return false;
        }

        internal bool Counts()
        {
            return this != null && enabled && gameObject != null && gameObject.activeInHierarchy;
        }

        internal static RaycastHit MakeHit(Collider collider, Ray ray, float distance)
        {
            RaycastHit hit = new RaycastHit();
            hit.m_Collider = collider;
            hit.m_Distance = distance;
            hit.m_Point = ray.GetPoint(distance);
            return hit;
        }

        internal static List<Collider> Live()
        {
            ms_All.RemoveAll(c => c == null);
            return new List<Collider>(ms_All);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                // The world box around the eight corners.
                Transform t = transform;
                Vector3 half = size * 0.5f;
                Bounds b = new Bounds(t.TransformPoint(center - half), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
                    b.Encapsulate(t.TransformPoint(center + corner));
                }
                return b;
            }
        }

        internal override bool Intersect(Ray ray, float maxDistance, out float distance)
        {
            distance = 0f;
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            if (scale.x == 0f || scale.y == 0f || scale.z == 0f) return false;
            // The ray in the box's own space; distances along it stay those of the world ray.
            Vector3 origin = t.InverseTransformPoint(ray.origin);
            Vector3 direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
            origin -= center;
            Vector3 half = size * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));

            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], h = half[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < -h || o > h) return false;
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                if (t1 > enter) enter = t1;
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            // Starting inside (enter < 0) is no hit, as in Unity.
            if (enter < 0f || enter > maxDistance) return false;
            distance = enter;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
        }
    }
}
