// Stand-in for Unity's 2D physics: Rigidbody2D moves by its velocity each fixed step, walls stop it and push it out when it is inside (no other collision response); Physics2D queries answer from the active colliders by plain geometry.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's 2D physics: Step(dt) turns the queued force and drag into velocity, pushes
    /// the body out of any wall it overlaps, then moves it axis by axis. It halves the step ten
    /// times to stop each axis at a wall. Circle and box colliders answer overlap, nearest-point
    /// and ray tests from their transforms. Physics2D queries scan the enabled colliders of active
    /// objects in the mask.
    /// </summary>
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        Vector2 force;
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool isKinematic { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }

        internal void Step(float dt)
        {
            // A kinematic body does not move at all in this stub, unlike Unity, where a kinematic
            // Rigidbody2D still moves by the velocity set on it and only ignores forces.
            if (isKinematic) { force = Vector2.zero; return; }
            // No gravity is ever added here, unlike Unity, where a dynamic Rigidbody2D is pulled
            // by Physics2D.gravity every step.
            velocity += force / mass * dt;
            force = Vector2.zero;
            velocity *= 1f / (1f + drag * dt);
            Vector2 move = velocity * dt;
            var own = GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
            if (own.Count == 0) { transform.position += (Vector3)move; return; }
            // A wall (an enabled non-trigger collider with no body) stops the body: along each axis it moves only as far as
            // it can without going into a wall, coming to rest against it, and its velocity along that axis goes.
            var walls = StandIn.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>())
                .Where(w => w.enabled && !w.isTrigger && w.attachedRigidbody == null).ToList();
            // A body that overlaps a wall is first pushed out of it the shortest way, and its velocity into it goes.
            foreach (var w in walls) foreach (var c in own)
            {
                Vector2 push = c.PushOut(w);
                if (push == Vector2.zero) continue;
                transform.position += (Vector3)push;
                Vector2 n = push.normalized;
                velocity -= n * Math.Min(0f, Vector2.Dot(velocity, n));
                move -= n * Math.Min(0f, Vector2.Dot(move, n));
            }
            for (int axis = 0; axis < 2; axis++)
            {
                Vector3 step = axis == 0 ? new Vector3(move.x, 0) : new Vector3(0, move.y), from = transform.position;
                if (step == Vector3.zero) continue;
                bool Blocked(float part)
                {
                    transform.position = from + step * part;
                    return walls.Any(w => own.Any(c => c.Overlaps(w)));
                }
                if (!Blocked(1f)) continue;
                float free = 0f, hit = 1f;
                for (int i = 0; i < 10; i++) if (Blocked((free + hit) / 2f)) hit = (free + hit) / 2f; else free = (free + hit) / 2f;
                transform.position = from + step * free;
                velocity = axis == 0 ? new Vector2(0, velocity.y) : new Vector2(velocity.x, 0);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        public Vector2 Center => transform.TransformPoint(offset);
        public virtual bool OverlapPoint(Vector2 p) => false;
        internal virtual float Reach => 0f;
        /// <summary>The point of this collider nearest to <paramref name="p"/> (p itself when inside).</summary>
        internal virtual Vector2 Closest(Vector2 p) => Center;
        /// <summary>Whether the two shapes overlap (touching is not overlapping): a circle against either shape, two boxes by their world bounds.</summary>
        internal bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D c) return (Closest(c.Center) - c.Center).magnitude < c.Reach - 1e-4f;
            if (this is CircleCollider2D) return other.Overlaps(this);
            var (a, b) = (Bounds(), other.Bounds());
            return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
        }
        internal virtual Rect Bounds() => new Rect(Center.x - Reach, Center.y - Reach, 2 * Reach, 2 * Reach);
        /// <summary>The shortest move that takes this collider just out of <paramref name="wall"/>; zero when they do not overlap.</summary>
        internal Vector2 PushOut(Collider2D wall)
        {
            const float margin = 1e-3f;
            if (!Overlaps(wall)) return Vector2.zero;
            if (this is CircleCollider2D)
            {
                Vector2 p = Center, q = wall.Closest(p);
                if (q != p) return (p - q).normalized * (Reach - (p - q).magnitude + margin);
                if (wall is CircleCollider2D) return (p == wall.Center ? Vector2.right : (p - wall.Center).normalized) * (wall.Reach + Reach - (p - wall.Center).magnitude + margin);
                return Out(new Rect(p.x, p.y, 0, 0), wall.Bounds(), Reach + margin);
            }
            if (wall is CircleCollider2D) return -wall.PushOut(this);
            return Out(Bounds(), wall.Bounds(), margin);
        }

        /// <summary>The shortest of the four axis moves that take rect a out of rect b, and on by the margin.</summary>
        static Vector2 Out(Rect a, Rect b, float margin) => new[]
        {
            new Vector2(b.xMax - a.xMin + margin, 0), new Vector2(b.xMin - a.xMax - margin, 0),
            new Vector2(0, b.yMax - a.yMin + margin), new Vector2(0, b.yMin - a.yMax - margin),
        }.OrderBy(v => v.magnitude).First();
        /// <summary>Distance along the ray to the collider's edge, or -1 when it misses.</summary>
        internal virtual float RayDistance(Vector2 origin, Vector2 dir, out Vector2 normal) { normal = -dir; return -1f; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
        internal override float Reach => WorldRadius;
        internal override Vector2 Closest(Vector2 p) => OverlapPoint(p) ? p : Center + (p - Center).normalized * WorldRadius;
        public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
        internal override float RayDistance(Vector2 o, Vector2 d, out Vector2 normal)
        {
            Vector2 m = o - Center;
            float r = WorldRadius, b = Vector2.Dot(m, d), c = m.sqrMagnitude - r * r;
            normal = -d;
            if (c <= 0) return 0f;
            float disc = b * b - c;
            if (b > 0 || disc < 0) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            normal = (o + d * t - Center).normalized;
            return t;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override float Reach => Vector3.Scale(size, transform.lossyScale).magnitude / 2f;
        internal override Vector2 Closest(Vector2 p)
        {
            Vector2 l = (Vector2)transform.InverseTransformPoint(p) - offset;
            l = new Vector2(Mathf.Clamp(l.x, -size.x / 2f, size.x / 2f), Mathf.Clamp(l.y, -size.y / 2f, size.y / 2f));
            return transform.TransformPoint(l + offset);
        }
        internal override Rect Bounds()
        {
            var corners = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.Select(y => (Vector2)transform.TransformPoint(offset + new Vector2(x * size.x, y * size.y) / 2f))).ToList();
            float xMin = corners.Min(q => q.x), yMin = corners.Min(q => q.y);
            return new Rect(xMin, yMin, corners.Max(q => q.x) - xMin, corners.Max(q => q.y) - yMin);
        }
        public override bool OverlapPoint(Vector2 p)
        {
            Vector2 l = (Vector2)transform.InverseTransformPoint(p) - offset;
            return Math.Abs(l.x) <= size.x / 2f && Math.Abs(l.y) <= size.y / 2f;
        }
        internal override float RayDistance(Vector2 o, Vector2 d, out Vector2 normal)
        {
            normal = -d;
            if (OverlapPoint(o)) return 0f;
            Vector2 lo = (Vector2)transform.InverseTransformPoint(o) - offset;
            Vector2 ld = (Vector2)transform.InverseTransformPoint((Vector3)(o + d)) - offset - lo;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 2; i++)
            {
                float p = i == 0 ? lo.x : lo.y, v = i == 0 ? ld.x : ld.y, h = (i == 0 ? size.x : size.y) / 2f;
                if (Math.Abs(v) < 1e-9f) { if (Math.Abs(p) > h) return -1f; continue; }
                float t1 = (-h - p) / v, t2 = (h - p) / v;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Math.Min(tMax, t2);
            }
            if (tMin > tMax || tMin < 0) return -1f;
            Vector3 ln = axis == 0 ? new Vector3(-Math.Sign(ld.x), 0) : new Vector3(0, -Math.Sign(ld.y));
            normal = ((Vector2)transform.TransformDirection(ln)).normalized;
            // The local parameter is a world distance, since ld is one world unit of the ray seen locally.
            return tMin;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        /// <summary>The other object's collider; otherCollider is this object's own.</summary>
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
    }

    /// <summary>A contact as the host delivers it: <c>other</c> is the object this one touched.</summary>
    public class Collision2D
    {
        public Collision2D(GameObject self, GameObject other)
        {
            gameObject = other;
            collider = other.GetComponent<Collider2D>();
            otherCollider = self.GetComponent<Collider2D>();
            // This stub gives one made-up contact: the point is halfway between the two transforms
            // and the normal points from the other's position toward this one. Unity instead
            // reports the points where the colliders' surfaces actually touch.
            Vector2 n = ((Vector2)(self.transform.position - other.transform.position)).normalized;
            contacts = new[] { new ContactPoint2D { point = (self.transform.position + other.transform.position) / 2f, normal = n, collider = collider, otherCollider = otherCollider } };
        }
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody => gameObject.GetComponent<Rigidbody2D>();
        public ContactPoint2D[] contacts { get; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody2D rigidbody => collider?.attachedRigidbody;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static System.Collections.Generic.IEnumerable<Collider2D> Colliders(int mask) =>
            StandIn.objects.Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            Vector2 d = direction.normalized;
            foreach (var c in Colliders(layerMask))
            {
                float t = c.RayDistance(origin, d, out var n);
                if (t >= 0 && t <= distance && t < best.distance)
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n };
            }
            if (best.collider == null) best.distance = 0;
            return best;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Colliders(layerMask).FirstOrDefault(c => c.OverlapPoint(point) ||
                (c.Center - point).magnitude <= radius + c.Reach && c.OverlapPoint(point + (c.Center - point).normalized * Math.Min(radius, (c.Center - point).magnitude)));

        /// <summary>Where a 3D ray crosses each collider's plane (its z), the first collider there.</summary>
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            if (Math.Abs(ray.direction.z) < 1e-6f) return Raycast(ray.origin, ray.direction, distance, layerMask);
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            foreach (var c in Colliders(layerMask))
            {
                float t = (c.transform.position.z - ray.origin.z) / ray.direction.z;
                Vector3 p = ray.GetPoint(t);
                if (t >= 0 && t <= distance && t < bestT && c.OverlapPoint(p))
                {
                    bestT = t;
                    best = new RaycastHit2D { collider = c, point = p, distance = t, normal = -(Vector2)ray.direction };
                }
            }
            return best;
        }
    }
}
