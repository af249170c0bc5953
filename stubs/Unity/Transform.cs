// Stand-in for the Unity engine (UnityEngine): the Transform hierarchy, with local and world
// position, rotation and scale. Not the engine; see README.md.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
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

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentField == null ? this : parentField.root; } }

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

        public void Rotate(Vector3 eulers)
        {
            localRotationField = localRotationField * Quaternion.Euler(eulers);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotationField = localRotationField * Quaternion.AngleAxis(angle, axis);
        }

        public void Translate(Vector3 translation)
        {
            position += TransformDirection(translation);
        }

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

        /// <summary>
        /// Enumerates a copy of the child list taken at the call, so adding or reparenting children
        /// inside a foreach doesn't change that loop. Unity's own enumerator reads the live child
        /// list by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields here and move nothing. In Unity, setting anchoredPosition or
        /// sizeDelta changes the rect and its placement; in this stub neither touches localPosition
        /// or anything else.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }
}
