// Stands in for UnityEngine.Transform: a hierarchy with local poses composed through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform p;
		internal List<Transform> kids = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return (object)p == null ? lp : p.TransformPoint(lp); }
			set { lp = (object)p == null ? value : p.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)p == null ? lr : p.rotation * lr; }
			set { lr = (object)p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		/// <summary>
		/// Internal in this stub, unlike Unity, where lossyScale is a public read-only property
		/// that game code can read.
		/// </summary>
		internal Vector3 lossyScale { get { return (object)p == null ? ls : Scale(p.lossyScale, ls, false); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		static Vector3 Scale(Vector3 a, Vector3 b, bool divide)
		{
			return divide ? new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)) : new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public Transform parent
		{
			get { return p; }
			set
			{
				if ((object)value == p) return;
				Vector3 wp = position, wsc = lossyScale;
				Quaternion wr = rotation;
				bool was = go.Live;
				if ((object)p != null) p.kids.Remove(this);
				p = value;
				if ((object)p != null) p.kids.Add(this);
				ls = (object)p == null ? wsc : Scale(wsc, p.lossyScale, true);
				rotation = wr;
				position = wp;
				StandIn.Changed(go, was);
			}
		}

		public int childCount { get { return kids.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, unlike
		/// Unity, which throws its own exception for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return kids[index]; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform k in t.kids) {
					if (k.go.name == part) {
						next = k;
						break;
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		// True for the transform itself and anything below it.
		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.p) if (t == parent) return true;
			return false;
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			for (Transform t = this; t != null; t = t.p) position = t.lr * Scale(position, t.ls, false) + t.lp;
			return position;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if ((object)p != null) position = p.InverseTransformPoint(position);
			return Scale(Quaternion.Inverse(lr) * (position - lp), ls, true);
		}

		public void Rotate(Vector3 eulerAngles) { lr = lr * Quaternion.Euler(eulerAngles); }
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
		public void Rotate(Vector3 axis, float angle) { lr = lr * Quaternion.AngleAxis(angle, axis); }
		public void RotateAroundLocal(Vector3 axis, float angle) { Rotate(axis, angle * Mathf.Rad2Deg); }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
		}
	}
}
