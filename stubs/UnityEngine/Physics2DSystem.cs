// Stand-in for the Unity engine: the 2D physics step's trigger detection. Each frame it finds the
// pairs of live colliders on different objects that overlap with at least one trigger, and sends
// OnTriggerEnter2D(other) to both objects for each pair that did not overlap the frame before.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Physics2DSystem
    {
        private static HashSet<(Collider2D, Collider2D)> overlapping = new HashSet<(Collider2D, Collider2D)>();

        internal static IEnumerable<Collider2D> OverlapsOf(Collider2D c)
        {
            return overlapping.Where(p => p.Item1 == c || p.Item2 == c).Select(p => p.Item1 == c ? p.Item2 : p.Item1).Where(o => o != null);
        }

        internal static void Step()
        {
            List<Collider2D> live = Runtime.Live<Collider2D>().ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (a.gameObject != b.gameObject && (a.isTrigger || b.isTrigger) && Overlap(a, b)) now.Add((a, b));
                }
            }
            var entered = now.Where(p => !overlapping.Contains(p)).ToList();
            overlapping = now;
            foreach (var (a, b) in entered)
            {
                if (a != null && b != null) Runtime.Send(a.gameObject, "OnTriggerEnter2D", b);
                if (a != null && b != null) Runtime.Send(b.gameObject, "OnTriggerEnter2D", a);
            }
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a.Radius >= 0f && b.Radius >= 0f) return Vector2.Distance(a.Center, b.Center) < a.Radius + b.Radius;
            if (a.Radius >= 0f) return Overlap(b, a);
            if (b.Radius >= 0f)
            {
                Vector2 min = a.Center - a.HalfSize, max = a.Center + a.HalfSize;
                Vector2 closest = new Vector2(Mathf.Clamp(b.Center.x, min.x, max.x), Mathf.Clamp(b.Center.y, min.y, max.y));
                return Vector2.Distance(closest, b.Center) < b.Radius;
            }
            Vector2 d = a.Center - b.Center, reach = a.HalfSize + b.HalfSize;
            return Mathf.Abs(d.x) < reach.x && Mathf.Abs(d.y) < reach.y;
        }
    }
}
