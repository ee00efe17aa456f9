// Stand-in for Unity's Transform (hierarchy and poses): no Unity engine can run here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public virtual Quaternion localRotation { get => localRotationValue; set => localRotationValue = value.normalized; }
        public virtual Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        Matrix4x4 LocalMatrix => Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 localToWorldMatrix => parentValue == null ? LocalMatrix : parentValue.localToWorldMatrix * LocalMatrix;
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public virtual Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public virtual Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        /// <summary>
        /// Lossy scale here is the product of the local scales up the parent chain, with rotation
        /// ignored; Unity derives it from the full world matrix, so the two differ under a rotated
        /// parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                for (Transform p = parentValue; p != null; p = p.parentValue) s = Vector3.Scale(s, p.localScale);
                return s;
            }
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            OnParentChanged();
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) StandIn.ActiveChanged(gameObject, isActive);
        }
        static float Div(float a, float b) => b == 0f ? a : a / b;

        protected internal virtual void OnParentChanged() { }

        /// <summary>
        /// A transform without a parent always reports index 0 here, and SetSiblingIndex leaves it
        /// unchanged, whereas Unity orders root objects among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentValue) if (t == p) return true;
            return false;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
