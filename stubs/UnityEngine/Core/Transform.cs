// Stand-in for UnityEngine.Transform (engine stand-in): position, rotation and scale of a GameObject relative
// to its parent, the parent/child hierarchy, and the conversions between local and world space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform()
		{
		}

		// ---- Hierarchy ----

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent)
			{
				return;
			}
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("Cannot make " + name + " a child of its own descendant " + p.name + ".");
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = m_gameObject.activeInHierarchy;
			if (m_parent != null)
			{
				GameObject.RemoveReference(m_parent.m_children, this);
			}
			m_parent = p;
			if (p != null)
			{
				p.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
			}
			if (wasActive != m_gameObject.activeInHierarchy)
			{
				GameObject.HierarchyActivationChanged(this, !wasActive);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the List's ArgumentOutOfRangeException; Unity throws a
			// UnityException saying the child is out of bounds.
			return m_children[index];
		}

		// Finds a direct child by name, or a descendant by a path "a/b/c".
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string n)
		{
			return Find(n);
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == (object)p)
				{
					return true;
				}
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform child in m_children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public int GetSiblingIndex()
		{
			// A root object always gives 0 here; Unity gives its position among the scene's root
			// objects.
			return m_parent != null ? m_parent.m_children.FindIndex(x => ReferenceEquals(x, this)) : 0;
		}

		public void SetSiblingIndex(int index)
		{
			// A root object is left where it is; Unity reorders it among the scene's root objects.
			if (m_parent == null)
			{
				return;
			}
			List<Transform> siblings = m_parent.m_children;
			GameObject.RemoveReference(siblings, this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(m_children).GetEnumerator();
		}

		// ---- Local values ----

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		// ---- World values ----

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (m_parent == null)
				{
					return m_localScale;
				}
				return Vector3.Scale(m_parent.lossyScale, m_localScale);
			}
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		// ---- Conversions ----

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
			return new Vector3(SafeDiv(v.x, m_localScale.x), SafeDiv(v.y, m_localScale.y), SafeDiv(v.z, m_localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);
		}

		// ---- Movement ----

		// Moves along the object's own axes.
		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public void Translate(Vector3 translation)
		{
			position = position + TransformDirection(translation);
		}

		// Rotates about the object's own axes.
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		public void Rotate(Vector3 eulers)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(eulers);
		}

		// Rotates about an axis given in the object's own space.
		public void Rotate(Vector3 axis, float angle)
		{
			m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f)
			{
				rotation = Quaternion.LookRotation(dir, worldUp);
			}
		}

		private static float SafeDiv(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}
