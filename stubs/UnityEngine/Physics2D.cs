// Stand-in for Unity's 2D physics: axis-aligned BoxCollider2D and Physics2D.RaycastAll against
// them. No bodies, forces or contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Impulse
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 point;
        public Vector2 normal;
    }

    public static class Physics2D
    {
        /// <summary>Every enabled box on a live, active object that the ray crosses within distance, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            // Only BoxCollider2D instances are searched here, whereas Unity's RaycastAll tests
            // every 2D collider type.
            foreach (BoxCollider2D box in Object.FindObjectsOfType<BoxCollider2D>())
            {
                if (box.enabled && Intersect(box, origin, dir, distance, out RaycastHit2D hit))
                    hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool Intersect(BoxCollider2D box, Vector2 origin, Vector2 dir, float maxDistance, out RaycastHit2D hit)
        {
            hit = default(RaycastHit2D);
            Vector3 scale = box.transform.lossyScale;
            Vector2 center = (Vector2)box.transform.position + new Vector2(box.offset.x * scale.x, box.offset.y * scale.y);
            // The box ignores the transform's rotation and stays axis-aligned, while Unity turns a
            // BoxCollider2D with its object.
            Vector2 half = new Vector2(Math.Abs(box.size.x * scale.x), Math.Abs(box.size.y * scale.y)) * 0.5f;
            Vector2 min = center - half;
            Vector2 max = center + half;

            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            Vector2 normal = Vector2.zero;
            float[] o = { origin.x, origin.y };
            float[] d = { dir.x, dir.y };
            float[] lo = { min.x, min.y };
            float[] hi = { max.x, max.y };
            for (int axis = 0; axis < 2; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                        return false;
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis];
                float t2 = (hi[axis] - o[axis]) / d[axis];
                float near = Math.Min(t1, t2);
                float far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    normal = axis == 0 ? new Vector2(-Math.Sign(d[0]), 0f) : new Vector2(0f, -Math.Sign(d[1]));
                }
                exit = Math.Min(exit, far);
            }
            if (exit < Math.Max(enter, 0f) || enter > maxDistance)
                return false;

            bool inside = enter <= 0f;
            hit.collider = box;
            hit.distance = inside ? 0f : enter;
            hit.point = origin + dir * hit.distance;
            hit.normal = inside ? -dir : normal;
            return true;
        }
    }
}
