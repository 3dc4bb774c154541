// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): parent and children in order, local values,
// world values computed through the parent chain, Find/FindChild by name or path, SetParent, LookAt, Rotate.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
		Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

		protected Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = Normalized(value); }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// World scale as the product of the local scales up the chain (exact without rotated non-uniform scale).
		public Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward
		{
			get { return RotateVector(rotation, new Vector3(0f, 0f, 1f)); }
		}

		// Moving keeps the world position, rotation and scale (Unity's parent setter).
		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		// Maps a world point into this transform's local space (the inverse of its local-to-world matrix).
		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 o = InverseTransformPoint(new Vector3(0f, 0f, 0f));
				Vector3 x = InverseTransformPoint(new Vector3(1f, 0f, 0f)) - o;
				Vector3 y = InverseTransformPoint(new Vector3(0f, 1f, 0f)) - o;
				Vector3 z = InverseTransformPoint(new Vector3(0f, 0f, 1f)) - o;
				Matrix4x4 m = new Matrix4x4();
				m.m00 = x.x; m.m01 = y.x; m.m02 = z.x; m.m03 = o.x;
				m.m10 = x.y; m.m11 = y.y; m.m12 = z.y; m.m13 = o.y;
				m.m20 = x.z; m.m21 = y.z; m.m22 = z.z; m.m23 = o.z;
				m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
				return m;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_LocalPosition + RotateVector(m_LocalRotation, Vector3.Scale(m_LocalScale, position));
			return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			Vector3 q = RotateVector(Quaternion.Inverse(m_LocalRotation), p - m_LocalPosition);
			return new Vector3(Divide(q.x, m_LocalScale.x), Divide(q.y, m_LocalScale.y), Divide(q.z, m_LocalScale.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		// A direct child by name, or a path of names ("a/b").
		public Transform Find(string name)
		{
			if (name == null)
				return null;
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (Transform child in t.m_Children)
				{
					if (child.m_GameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		// Objects whose active state changes with the move get OnEnable/OnDisable, as in Unity.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_Parent) || m_Destroyed)
				return;
			for (Transform p = parent; (object)p != null; p = p.m_Parent)
			{
				if (p == this)
				{
					Debug.LogError("SetParent: '" + name + "' cannot become a child of its own child.");
					return;
				}
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;

			if ((object)m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = null;
			if ((object)parent != null)
				AttachTo(parent);

			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = (object)m_Parent == null ? new Vector3(1f, 1f, 1f) : m_Parent.lossyScale;
				m_LocalScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
			}
			if ((object)m_GameObject != null)
				m_GameObject.SyncTree();
		}

		internal void AttachTo(Transform parent)
		{
			m_Parent = parent;
			parent.m_Children.Add(this);
		}

		internal virtual void CopyLocalFrom(Transform other)
		{
			m_LocalPosition = other.m_LocalPosition;
			m_LocalRotation = other.m_LocalRotation;
			m_LocalScale = other.m_LocalScale;
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.x == 0f && dir.y == 0f && dir.z == 0f)
				return;
			rotation = Quaternion.LookRotation(dir);
		}

		public void LookAt(Transform target)
		{
			if ((object)target != null)
				LookAt(target.position);
		}

		// Space has only Self here: the rotation is about the object's own axes.
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			localRotation = m_LocalRotation * Quaternion.Euler(eulerAngles);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
		}

		// The children at the time of the call, in order.
		public IEnumerator GetEnumerator()
		{
			return m_Children.ToArray().GetEnumerator();
		}

		// q * v without relying on an operator of the math part: v' = v + 2w(u x v) + 2u x (u x v), u = (x, y, z).
		internal static Vector3 RotateVector(Quaternion q, Vector3 v)
		{
			float ux = q.x, uy = q.y, uz = q.z, w = q.w;
			float cx = uy * v.z - uz * v.y;
			float cy = uz * v.x - ux * v.z;
			float cz = ux * v.y - uy * v.x;
			float ccx = uy * cz - uz * cy;
			float ccy = uz * cx - ux * cz;
			float ccz = ux * cy - uy * cx;
			return new Vector3(v.x + 2f * (w * cx + ccx), v.y + 2f * (w * cy + ccy), v.z + 2f * (w * cz + ccz));
		}

		static Quaternion Normalized(Quaternion q)
		{
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (n == 0f)
				return new Quaternion(0f, 0f, 0f, 1f);
			if (Math.Abs(n - 1f) < 1e-6f)
				return q;
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}
	}

	public class RectTransform : Transform
	{
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		protected RectTransform()
		{
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		// Corners in world space (bottom-left, top-left, top-right, bottom-right) of a rectangle of sizeDelta centred
		// on the transform (pivot in the middle), through its world position, rotation and scale.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			float hw = m_SizeDelta.x * 0.5f;
			float hh = m_SizeDelta.y * 0.5f;
			fourCornersArray[0] = TransformPoint(new Vector3(-hw, -hh, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(-hw, hh, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(hw, hh, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(hw, -hh, 0f));
		}

		internal override void CopyLocalFrom(Transform other)
		{
			base.CopyLocalFrom(other);
			RectTransform rt = other as RectTransform;
			if ((object)rt != null)
				m_SizeDelta = rt.m_SizeDelta;
		}
	}
}
