// Stand-in for the game engine's Transform and RectTransform: every object's transform is a RectTransform,
// whose anchoredPosition is its local x/y; position is the parent's position plus the local one.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }
        public Transform root { get { return parent == null ? this : parent.root; } }

        public Vector3 position {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            parentTo(parent);
            if (worldPositionStays) position = world;
        }

        // The old engine's name for Find: a direct child by name (a blank object gives a blank one, as its prefab would).
        public Transform FindChild(string name)
        {
            var child = children.FirstOrDefault(c => c.name == name);
            if (child != null || !gameObject.blank) return child;
            child = new GameObject(name) { blank = true }.transform;
            child.parentTo(this);
            return child;
        }

        internal void parentTo(Transform parent)
        {
            if (this.parent != null) this.parent.children.Remove(this);
            this.parent = parent;
            if (parent != null) parent.children.Add(this);
        }

        // This transform and all below it, parents first.
        internal IEnumerable<Transform> tree()
        {
            return new[] { this }.Concat(children.ToList().SelectMany(c => c.tree()));
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin { get; set; }

        public Vector2 anchoredPosition {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
