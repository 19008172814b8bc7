// Stand-in for UnityEngine.Physics2D: the fixed-step simulation, contact messages and the queries src uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        /// <summary>Colliders closer than this keep touching, so a body resting against a wall stays in contact.</summary>
        const float ContactOffset = 0.01f;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        /// <summary>Bit j of collisionMasks[i]: layers i and j collide.</summary>
        static readonly int[] collisionMasks = new int[32];
        static int nextId;

        sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger;
        }

        struct Entry
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public RigidbodyType2D type;
            public int layer;
            public Shape2D shape;
        }

        static Physics2D()
        {
            Clear();
            EngineLoop.Resetting += Clear;
        }

        static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            contacts.Clear();
            for (int i = 0; i < 32; i++) collisionMasks[i] = -1;
            // The project's collision matrix: an invincible player passes through enemies, and corpses touch
            // neither players nor enemies.
            foreach (string other in new[] { "Enemy", "Spawner" })
                IgnoreLayerCollision(LayerMask.NameToLayer("PlayerInvincible"), LayerMask.NameToLayer(other));
            foreach (string other in new[] { "Player", "PlayerInvincible", "Enemy", "Spawner" })
                IgnoreLayerCollision(LayerMask.NameToLayer("Dead"), LayerMask.NameToLayer(other));
        }

        /// <summary>Stand-in extra for host and tests (the project's collision matrix).</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { collisionMasks[layer1] &= ~(1 << layer2); collisionMasks[layer2] &= ~(1 << layer1); }
            else { collisionMasks[layer1] |= 1 << layer2; collisionMasks[layer2] |= 1 << layer1; }
        }

        #region Registration

        internal static void Register(Collider2D c)
        {
            if (c.id == 0) c.id = ++nextId;
            if (!colliders.Contains(c)) colliders.Add(c);
        }

        /// <summary>A disabled, deactivated or destroyed collider ends its contacts with Exit messages.</summary>
        internal static void Unregister(Collider2D c)
        {
            colliders.Remove(c);
            var ended = new List<Contact>();
            foreach (var pair in contacts)
                if (ReferenceEquals(pair.Value.a, c) || ReferenceEquals(pair.Value.b, c)) ended.Add(pair.Value);
            foreach (Contact k in ended)
            {
                contacts.Remove(Key(k.a, k.b));
                Send(k, "Exit");
            }
        }

        internal static void Register(Rigidbody2D rb) { if (!bodies.Contains(rb)) bodies.Add(rb); }
        internal static void Unregister(Rigidbody2D rb) => bodies.Remove(rb);

        static long Key(Collider2D a, Collider2D b) =>
            a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;

        #endregion

        #region Simulation

        /// <summary>One fixed step (called by EngineLoop): move bodies, push dynamic bodies out of solid colliders, send contact messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in bodies.ToArray())
                if (rb != null) rb.Step(dt);

            Entry[] entries = Snapshot(out int moving);
            for (int i = 0; i < moving; i++)
                for (int j = i + 1; j < entries.Length; j++)
                    if (Interacts(in entries[i], in entries[j]) && !entries[i].collider.isTrigger && !entries[j].collider.isTrigger)
                        PushApart(entries, i, j);

            var previous = new Dictionary<long, Contact>(contacts);
            var events = new List<(Contact, string)>();
            contacts.Clear();
            for (int i = 0; i < moving; i++)
                for (int j = i + 1; j < entries.Length; j++)
                {
                    ref Entry a = ref entries[i], b = ref entries[j];
                    if (!Interacts(in a, in b)) continue;
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    float separation = Shape2D.Separation(a.shape, b.shape, out _);
                    if (separation >= (trigger ? 0f : ContactOffset)) continue;
                    long key = Key(a.collider, b.collider);
                    if (previous.Remove(key, out Contact old) && old.trigger == trigger)
                    {
                        contacts[key] = old;
                        events.Add((old, "Stay"));
                    }
                    else
                    {
                        if (old != null) events.Add((old, "Exit"));
                        var k = new Contact { a = a.collider, b = b.collider, trigger = trigger };
                        contacts[key] = k;
                        events.Add((k, "Enter"));
                    }
                }
            foreach (Contact old in previous.Values) events.Add((old, "Exit"));
            foreach (var (k, phase) in events) Send(k, phase);
        }

        /// <summary>The registered colliders with their bodies and world shapes; the moving ones (non-static) first.</summary>
        static Entry[] Snapshot(out int moving)
        {
            var movers = new List<Entry>();
            var statics = new List<Entry>();
            foreach (Collider2D c in colliders)
            {
                if (c == null) continue;
                Rigidbody2D rb = c.attachedRigidbody;
                var e = new Entry { collider = c, body = rb, type = rb != null ? rb.bodyType : RigidbodyType2D.Static, layer = c.gameObject.layer, shape = c.WorldShape() };
                (e.type == RigidbodyType2D.Static ? statics : movers).Add(e);
            }
            moving = movers.Count;
            movers.AddRange(statics);
            return movers.ToArray();
        }

        /// <summary>
        /// Pairs that get contacts: not the same body, not both static, layers that collide; solid pairs only
        /// with a dynamic side (kinematic bodies get trigger contacts only, as by default in the engine).
        /// </summary>
        static bool Interacts(in Entry a, in Entry b)
        {
            if (a.body != null && ReferenceEquals(a.body, b.body)) return false;
            if (a.type == RigidbodyType2D.Static && b.type == RigidbodyType2D.Static) return false;
            if ((collisionMasks[a.layer] & (1 << b.layer)) == 0) return false;
            return a.collider.isTrigger || b.collider.isTrigger
                || a.type == RigidbodyType2D.Dynamic || b.type == RigidbodyType2D.Dynamic;
        }

        /// <summary>
        /// Moves the dynamic side(s) out along the shortest way and drops the velocity into the other collider;
        /// the shapes of the colliders that moved along are brought up to date for the contact pass.
        /// </summary>
        static void PushApart(Entry[] entries, int i, int j)
        {
            float separation = Shape2D.Separation(entries[i].shape, entries[j].shape, out Vector2 normal);
            if (separation >= 0f) return;
            bool moveA = entries[i].type == RigidbodyType2D.Dynamic, moveB = entries[j].type == RigidbodyType2D.Dynamic;
            float share = moveA && moveB ? 0.5f : 1f;
            if (moveA) Push(entries, entries[i].body, normal * (-separation * share));
            if (moveB) Push(entries, entries[j].body, normal * (separation * share));
        }

        static void Push(Entry[] entries, Rigidbody2D rb, Vector2 delta)
        {
            rb.transform.position += (Vector3)delta;
            Vector2 n = delta.normalized, v = rb.velocity;
            float into = Vector2.Dot(v, n);
            if (into < 0f) rb.velocity = v - n * into;
            for (int k = 0; k < entries.Length; k++)
                if (IsUnder(entries[k].collider.transform, rb.transform)) entries[k].shape = entries[k].collider.WorldShape();
        }

        static bool IsUnder(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }

        /// <summary>
        /// Sends OnTrigger/OnCollision + phase + 2D to both sides: to each collider's object and, if different,
        /// its rigidbody's object.
        /// </summary>
        static void Send(Contact k, string phase)
        {
            Send(k.a, k.b, k.trigger, phase);
            Send(k.b, k.a, k.trigger, phase);
        }

        static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            string method = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg = trigger ? other : new Collision2D(other);
            GameObject go = self.gameObject;
            Rigidbody2D rb = self.attachedRigidbody;
            if (go != null) go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
            if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }

        #endregion

        #region Queries

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, 0f, direction, distance, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) =>
            Cast(origin, radius, direction, distance, layerMask);

        /// <summary>The first collider overlapping the circle, or null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            var circle = new Shape2D(point, Vector2.zero, radius);
            foreach (Collider2D c in colliders)
                if (Queryable(c, layerMask) && Shape2D.Separation(circle, c.WorldShape(), out _) < 0f) return c;
            return null;
        }

        /// <summary>Fills results with the colliders overlapping the circle that the filter accepts; returns how many.</summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            var circle = new Shape2D(point, Vector2.zero, radius);
            int count = 0;
            foreach (Collider2D c in colliders)
            {
                if (count >= results.Length) break;
                if (c != null && contactFilter.Accepts(c) && Shape2D.Separation(circle, c.WorldShape(), out _) < 0f) results[count++] = c;
            }
            return count;
        }

        static bool Queryable(Collider2D c, int layerMask) =>
            c != null && (layerMask & (1 << c.gameObject.layer)) != 0;

        /// <summary>The nearest hit of a ray (radius 0) or a swept circle; a miss has a null collider.</summary>
        static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var best = new RaycastHit2D();
            float bestDistance = float.PositiveInfinity;
            foreach (Collider2D c in colliders)
            {
                if (!Queryable(c, layerMask)) continue;
                if (!c.WorldShape().Cast(origin, dir, distance, radius, out float d, out Vector2 normal) || d >= bestDistance) continue;
                bestDistance = d;
                best = new RaycastHit2D(c, origin + dir * d - normal * radius, normal, d);
            }
            return best;
        }

        #endregion
    }
}
