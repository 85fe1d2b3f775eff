// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine): the hierarchy
// (parent, children, sibling order, Find by path) and local/world position, rotation, scale;
// RectTransform's anchors, pivot, size and rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTr == null ? m_LocalPosition : parentTr.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTr == null ? m_LocalRotation : parentTr.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr == null ? m_LocalScale : Vector3.Scale(parentTr.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get => parentTr; set => SetParent(value, true); }

        public Transform root
        {
            get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; }
        }

        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws a UnityException for a child index out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTr) return;
            for (Transform t = newParent; t != null; t = t.parentTr)
                if (t == this) throw new InvalidOperationException("Cannot parent a transform under itself");
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            GameObject oldRoot = root.gameObject;
            parentTr?.children.Remove(this);
            parentTr = newParent;
            if (newParent != null) newParent.children.Add(this);
            else
            {
                gameObject.sceneHandle = oldRoot.sceneHandle;
                gameObject.isAsset = oldRoot.isAsset;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            Lifecycle.Refresh(gameObject);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetAsLastSibling()
        {
            if (parentTr == null) return;
            parentTr.children.Remove(this);
            parentTr.children.Add(this);
        }

        // Moves hierarchy and local values over when a GameObject's Transform becomes a RectTransform.
        internal void TakeOver(Transform old)
        {
            parentTr = old.parentTr;
            if (parentTr != null) parentTr.children[parentTr.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTr = this;
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            old.destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        Vector2 ParentSize => parentTr is RectTransform p ? p.rect.size : Vector2.zero;

        Vector2 AnchorReference
        {
            get
            {
                if (!(parentTr is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                Vector2 size = new Vector2(ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // offsetMin/offsetMax: the lower-left / upper-right corner relative to the anchors.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
