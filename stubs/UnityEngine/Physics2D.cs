// Stand-in for UnityEngine.Physics2D and the 2D colliders: queries answered from the colliders that exist
// (enabled, on active GameObjects) by position and layer mask; boxes are axis-aligned, scaled by their transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal static List<Collider2D> s_All = new List<Collider2D>();

        public Vector2 offset { get; set; }

        public Collider2D()
        {
            s_All.Add(this);
        }

        internal override Object CloneObject()
        {
            Object copy = base.CloneObject();
            s_All.Add((Collider2D)copy);
            return copy;
        }

        internal Vector2 WorldCenter { get { return transform.TransformPoint(offset); } }

        // The collider's extent as a box in world space.
        internal virtual Rect WorldBox { get { Vector2 c = WorldCenter; return new Rect(c.x, c.y, 0f, 0f); } }

        public virtual bool OverlapPoint(Vector2 point) { return WorldBox.Contains(point); }

        internal virtual bool OverlapCircle(Vector2 center, float radius)
        {
            Rect r = WorldBox;
            float dx = Math.Max(r.xMin - center.x, Math.Max(0f, center.x - r.xMax));
            float dy = Math.Max(r.yMin - center.y, Math.Max(0f, center.y - r.yMax));
            return dx * dx + dy * dy <= radius * radius;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public BoxCollider2D()
        {
            size = Vector2.one;
        }

        public Vector2 size { get; set; }

        internal override Rect WorldBox
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
                Vector2 c = WorldCenter;
                return new Rect(c.x - w / 2f, c.y - h / 2f, w, h);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public CircleCollider2D()
        {
            radius = 0.5f;
        }

        public float radius { get; set; }

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override Rect WorldBox
        {
            get
            {
                float r = WorldRadius;
                Vector2 c = WorldCenter;
                return new Rect(c.x - r, c.y - r, r * 2f, r * 2f);
            }
        }

        public override bool OverlapPoint(Vector2 point) { return (point - WorldCenter).sqrMagnitude <= WorldRadius * WorldRadius; }

        internal override bool OverlapCircle(Vector2 center, float r)
        {
            float d = WorldRadius + r;
            return (center - WorldCenter).sqrMagnitude <= d * d;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static List<Collider2D> Live(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            Collider2D.s_All.RemoveAll(delegate(Collider2D c) { return c.m_Destroyed; });
            foreach (Collider2D c in Collider2D.s_All)
            {
                if (!c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                list.Add(c);
            }
            return list;
        }

        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Live(layerMask))
                if (c.OverlapPoint(point)) return c;
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers); }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> r = new List<Collider2D>();
            foreach (Collider2D c in Live(layerMask))
                if (c.OverlapCircle(point, radius)) r.Add(c);
            return r.ToArray();
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB) { return OverlapAreaAll(pointA, pointB, DefaultRaycastLayers); }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Rect area = Rect.MinMaxRect(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y), Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            List<Collider2D> r = new List<Collider2D>();
            foreach (Collider2D c in Live(layerMask))
            {
                // A circle is tested by its bounding square here, so a circle that reaches the
                // area only with a corner of that square is still counted, whereas Unity tests the
                // circle's own shape.
                Rect box = c.WorldBox;
                if (box.xMin <= area.xMax && box.xMax >= area.xMin && box.yMin <= area.yMax && box.yMax >= area.yMin) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
