/*
 * Stand-in for Unity's Transform and RectTransform. The hierarchy, paths and sibling order are
 * kept as in Unity; a RectTransform computes its rect and position from its anchors, pivot,
 * anchoredPosition and sizeDelta against its parent's rect, and a root that holds a Canvas fills
 * the Screen. Rotation is not modelled.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Positions are kept in local terms, so worldPositionStays changes nothing here.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }

        /// <summary>
        /// Finds a descendant by a path of child names such as "A/B/C", or null.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(child => child.gameObject.name == part);
                if (ReferenceEquals(current, null)) return null;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return parent == null ? 0 : parent.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Mathf.Clamp(index, 0, parent.children.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform current = this; !ReferenceEquals(current, null); current = current.parent)
            {
                if (ReferenceEquals(current, ancestor)) return true;
            }
            return false;
        }

        /// <summary>
        /// Where this transform's origin lies in its parent's space.
        /// </summary>
        internal virtual Vector2 Origin => Vector2.zero;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = (Vector3)Origin + new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = (parent == null ? point : parent.InverseTransformPoint(point)) - (Vector3)Origin;
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private bool ScreenRoot => parent == null && GetComponent<Canvas>() != null;
        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);
        private Vector2 Size => ScreenRoot ? new Vector2(Screen.width, Screen.height)
            : Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;

        /// <summary>
        /// The rectangle in local space, with the pivot at the origin.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override Vector2 Origin
        {
            get
            {
                if (ScreenRoot) return Vector2.Scale(pivot, Size);
                Rect area = ParentRect;
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return area.min + Vector2.Scale(area.size, anchor) + anchoredPosition;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        /// <summary>
        /// Sets sizeDelta so the rect has the given size on that axis under the current anchors.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 stretch = Vector2.Scale(ParentRect.size, anchorMax - anchorMin);
            Vector2 delta = sizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - stretch.x;
            else delta.y = size - stretch.y;
            sizeDelta = delta;
        }
    }
}
