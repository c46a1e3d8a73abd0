// Stand-in for the Unity engine: 2D colliders. The shapes are axis-aligned boxes and circles in
// world space (rotation ignored); Physics2DSystem tests them for overlap each frame.
using System;

namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal Vector2 Center => transform.position;
        internal Vector2 Scale => new Vector2(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
        internal virtual Vector2 HalfSize => Scale * 0.5f;
        internal virtual float Radius => -1f;

        public int GetContacts(ContactPoint2D[] contacts)
        {
            int count = 0;
            foreach (Collider2D other in Physics2DSystem.OverlapsOf(this))
            {
                if (count == contacts.Length) break;
                Vector2 min = Center - HalfSize, max = Center + HalfSize, otherMin = other.Center - other.HalfSize, otherMax = other.Center + other.HalfSize;
                // Each point here is the centre of the overlap of the two colliders' axis-aligned
                // bounding boxes, circles included, unlike Unity, which returns contact points
                // from its physics solver.
                Vector2 point = new Vector2(MathF.Max(min.x, otherMin.x) + MathF.Min(max.x, otherMax.x), MathF.Max(min.y, otherMin.y) + MathF.Min(max.y, otherMax.y));
                contacts[count++] = new ContactPoint2D { point = point * 0.5f };
            }
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 HalfSize => new Vector2(size.x * Scale.x, size.y * Scale.y) * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Radius => radius * Mathf.Max(Scale.x, Scale.y);
        internal override Vector2 HalfSize => new Vector2(Radius, Radius);
    }

    public class PolygonCollider2D : Collider2D
    {
    }
}
