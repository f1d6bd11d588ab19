// Stand-in for the Unity engine (UnityEngine): plain physics. Raycasts against the colliders' world boxes,
// Rigidbody moved by its velocity and MovePosition, trigger and collision messages from overlapping boxes.
// No forces, gravity or friction.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }

        // the box in local space
        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox();
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 a = local.min, b = local.max;
                Bounds w = new Bounds(m.MultiplyPoint3x4(a), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    w.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? b.x : a.x, (i & 2) != 0 ? b.y : a.y, (i & 4) != 0 ? b.z : a.z)));
                return w;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            if (!bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d) };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalBox() { return new Bounds(m_Center, m_Size); }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override Bounds LocalBox() { return new Bounds(m_Center, Vector3.one * m_Radius * 2f); }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }
        internal override Bounds LocalBox()
        {
            Vector3 s = Vector3.one * m_Radius * 2f;
            s[m_Direction] = Math.Max(m_Height, m_Radius * 2f);
            return new Bounds(m_Center, s);
        }
    }

    public class MeshCollider : Collider
    {
        internal override Bounds LocalBox()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            Mesh mesh = f != null ? f.sharedMesh : null;
            return mesh != null && mesh.vertices.Length > 0 ? mesh.bounds : base.LocalBox();
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] Vector3 m_Velocity;
        [SerializeField] Vector3 m_AngularVelocity;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] bool m_UseGravity = true;
        internal Vector3? movePosition;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool freezeRotation { get; set; }

        public void MovePosition(Vector3 p) { movePosition = p; }
    }

    /// <summary>
    /// Only the other collider and its transform are carried here, while Unity's Collision also
    /// gives contact points, relative velocity, the other rigidbody and the other game object.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<KeyValuePair<Collider, Collider>> ignored = new HashSet<KeyValuePair<Collider, Collider>>();
        static Dictionary<KeyValuePair<Collider, Collider>, bool> contacts = new Dictionary<KeyValuePair<Collider, Collider>, bool>();

        internal static void Reset()
        {
            ignored.Clear();
            contacts.Clear();
        }

        static IEnumerable<Collider> Active()
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        // nearest hit first
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            // The sorting by distance belongs to this stub; Unity leaves the order of RaycastAll
            // results undefined.
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                // A collider whose box holds the ray's origin counts as a hit at distance 0 here,
                // while Unity's raycasts don't detect colliders that the ray starts inside.
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }
        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore) { ignored.Add(Pair(a, b)); ignored.Add(Pair(b, a)); }
            else { ignored.Remove(Pair(a, b)); ignored.Remove(Pair(b, a)); }
        }

        static KeyValuePair<Collider, Collider> Pair(Collider a, Collider b) { return new KeyValuePair<Collider, Collider>(a, b); }

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!rb.isKinematic)
                {
                    rb.transform.position += rb.velocity * dt;
                    // freezeRotation is not read here, so a set angularVelocity still turns the
                    // body, while in Unity a frozen rotation stops physics from rotating it.
                    if (rb.angularVelocity.sqrMagnitude > 0f)
                        rb.transform.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity) * rb.transform.rotation;
                }
                if (rb.movePosition.HasValue) rb.transform.position = rb.movePosition.Value;
                rb.movePosition = null;
            }
            Contacts();
        }

        static void Contacts()
        {
            // boxes and bodies by index, the box test before the pair lookups: a busy scene has hundreds of colliders
            Collider[] all = Active().ToArray();
            Bounds[] boxes = all.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Dictionary<KeyValuePair<Collider, Collider>, bool> now = new Dictionary<KeyValuePair<Collider, Collider>, bool>();
            for (int i = 0; i < all.Length; i++)
            {
                Collider a = all[i];
                Rigidbody ra = bodies[i];
                if (ReferenceEquals(ra, null)) continue;
                for (int j = 0; j < all.Length; j++)
                {
                    Collider b = all[j];
                    Rigidbody rb = bodies[j];
                    if (j == i || (!ReferenceEquals(rb, null) && j < i) || ReferenceEquals(ra, rb)) continue;
                    if (!boxes[i].Intersects(boxes[j]) || ignored.Contains(Pair(a, b))) continue;
                    // Non-trigger pairs where no rigidbody is non-kinematic still get collision
                    // messages here, while Unity sends OnCollision messages only when at least one
                    // side has a non-kinematic rigidbody.
                    now[Pair(a, b)] = a.isTrigger || b.isTrigger;
                }
            }
            foreach (KeyValuePair<KeyValuePair<Collider, Collider>, bool> kv in now)
            {
                bool trigger = kv.Value;
                bool existed = contacts.ContainsKey(kv.Key);
                string msg = trigger ? (existed ? "OnTriggerStay" : "OnTriggerEnter") : (existed ? "OnCollisionStay" : "OnCollisionEnter");
                Notify(kv.Key.Key, kv.Key.Value, msg, trigger);
            }
            foreach (KeyValuePair<KeyValuePair<Collider, Collider>, bool> kv in contacts)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Collider a = kv.Key.Key, b = kv.Key.Value;
                if (a == null || b == null) continue;
                Notify(a, b, kv.Value ? "OnTriggerExit" : "OnCollisionExit", kv.Value);
            }
            contacts = now;
        }

        static void Notify(Collider a, Collider b, string message, bool trigger)
        {
            Deliver(a, b, message, trigger);
            if (a != null && b != null) Deliver(b, a, message, trigger);
        }

        static void Deliver(Collider self, Collider other, string message, bool trigger)
        {
            if (self == null || other == null) return;
            object arg = trigger ? (object)other : new Collision { collider = other };
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && self != null && other != null)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
