// Stand-in for Unity's Transform and RectTransform (hierarchy, local/world placement, UI rect maths), for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + m_LocalRotation * new Vector3(m_LocalScale.x * p.x, m_LocalScale.y * p.y, m_LocalScale.z * p.z);
            return m_Parent != null ? m_Parent.TransformPoint(local) : local;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            var q = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
            return new Vector3(Div(q.x, m_LocalScale.x), Div(q.y, m_LocalScale.y), Div(q.z, m_LocalScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root => m_Parent != null ? m_Parent.root : this;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (var t = p; t != null; t = t.m_Parent)
                if (t == this) throw new InvalidOperationException("Cannot parent a transform to its own child");
            var pos = position; var rot = rotation;
            Runtime.Reparent(this, p);
            if (worldPositionStays) { rotation = rot; position = pos; }
        }

        /// <summary>
        /// A root transform is left where it is here, unlike Unity, which reorders a root object
        /// among its scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.Find(c => !c.m_Destroyed && c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform o)
        {
            m_LocalPosition = o.m_LocalPosition; m_LocalRotation = o.m_LocalRotation; m_LocalScale = o.m_LocalScale;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);
        float m_Z;

        public Vector2 anchorMin { get => m_AnchorMin; set => Change(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Change(ref m_AnchorMax, value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Change(ref m_SizeDelta, value); }
        public Vector2 pivot { get => m_Pivot; set => Change(ref m_Pivot, value); }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta = m_SizeDelta - d;
                m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta = m_SizeDelta + d;
                m_AnchoredPosition += Vector2.Scale(d, m_Pivot);
            }
        }

        // Size of the parent's rect; the screen for a root (a canvas fills the screen).
        Rect ParentRect => m_Parent is RectTransform p ? p.rect
            : new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        // Where the pivot sits at anchoredPosition zero, as a fraction of the parent rect.
        Vector2 AnchorPoint => new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                           Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));

        public override Vector3 localPosition
        {
            get
            {
                var pr = ParentRect;
                var p = pr.min + Vector2.Scale(pr.size, AnchorPoint) + m_AnchoredPosition;
                return new Vector3(p.x, p.y, m_Z);
            }
            set
            {
                var pr = ParentRect;
                m_AnchoredPosition = (Vector2)value - pr.min - Vector2.Scale(pr.size, AnchorPoint);
                m_Z = value.z;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_SizeDelta;
            sd[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }
        /// <summary>
        /// The body is empty here because rect and localPosition are worked out from the fields on
        /// every read, so there is no cached layout to refresh, unlike Unity, which recomputes the
        /// rect data on this call.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        /// <summary>
        /// There is no length check here, so a null array or one with fewer than four entries
        /// throws, whereas Unity logs an error for such an array.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        void Change(ref Vector2 field, Vector2 value)
        {
            if (field == value) return;
            field = value;
            Runtime.DimensionsChanged(this);
        }

        internal override void CopyFrom(Transform o)
        {
            base.CopyFrom(o);
            if (o is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_AnchoredPosition = r.m_AnchoredPosition;
                m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot; m_Z = r.m_Z;
            }
        }
    }
}
