// Stand-in for the Unity engine (UnityEngine): the Transform hierarchy, with local and world
// position, rotation and scale. Not the engine; see README.md.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPositionField;
        Quaternion localRotationField = Quaternion.identity;
        Vector3 localScaleField = Vector3.one;
        Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        internal void CopyFrom(Transform other)
        {
            localPositionField = other.localPositionField;
            localRotationField = other.localRotationField;
            localScaleField = other.localScaleField;
            parentField = other.parentField;
            children.AddRange(other.children);
            if (parentField != null) parentField.children[parentField.children.IndexOf(other)] = this;
            foreach (Transform child in children) child.parentField = this;
        }

        public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; } }
        public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; } }
        public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; } }

        public Vector3 localEulerAngles
        {
            get { return localRotationField.eulerAngles; }
            set { localRotationField = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentField == null ? this : parentField.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return parentField == null ? 0 : parentField.children.IndexOf(this); }

        public void SetAsLastSibling()
        {
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Insert(0, this);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            if (parentField != null) parentField.children.Remove(this);
            else Engine.RemoveRoot(gameObject);
            parentField = p;
            if (p != null)
            {
                p.children.Add(this);
                Engine.SetAsset(gameObject, p.gameObject.asset);
            }
            else Engine.AddRoot(gameObject);

            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.HierarchyActiveChanged(gameObject, wasActive);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 position
        {
            get { return parentField == null ? localPositionField : parentField.TransformPoint(localPositionField); }
            set { localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? localRotationField : parentField.rotation * localRotationField; }
            set { localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
            return parentField == null ? v : parentField.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentField == null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationField) * (local - localPositionField);
            return new Vector3(Div(v.x, localScaleField.x), Div(v.y, localScaleField.y), Div(v.z, localScaleField.z));
        }

        /// <summary>Scale and rotation applied, position ignored.</summary>
        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 r = localRotationField * Vector3.Scale(localScaleField, v);
            return parentField == null ? r : parentField.TransformVector(r);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 local = parentField == null ? v : parentField.InverseTransformVector(v);
            Vector3 r = Quaternion.Inverse(localRotationField) * local;
            return new Vector3(Div(r.x, localScaleField.x), Div(r.y, localScaleField.y), Div(r.z, localScaleField.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotationField = localRotationField * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotationField = localRotationField * q;
            else rotation = q * rotation;
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo ? relativeTo.TransformDirection(translation) : translation;
        }

        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }

        /// <summary>A child by name, or by a path of names ("a/b").</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentField)
            {
                if (t == p) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.SetParent(null, true);
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;

        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }
}
