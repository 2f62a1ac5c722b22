// Stand-in for the Unity engine (UnityEngine.dll): 2D physics, plain but working.
// Bodies integrate forces, gravity and velocity; colliders have world geometry; queries answer by layer mask;
// dynamic bodies are pushed out of what they overlap, with collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public static class LayerMask
    {
        /// The project's layers: Unity's built-in ones, then the game's own.
        static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Special Raycast", "",
            "Actor Overlap", "Actor Raycast", "Terrain Overlap", "Terrain Raycast", "Ragdoll", "Projectile", "Interactive", "Water Volume",
        };

        public static int NameToLayer(string name) => Array.IndexOf(Names, name) is var i && i >= 0 && name != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;
    }

    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }

    public class Rigidbody2D : Component
    {
        internal Vector2 _force;
        internal float _torque;
        /// Set by each step: inverse mass and inertia (0 unless dynamic), world centre of mass, the step it is live in.
        internal float _im, _ii;
        internal Vector2 _com;
        internal int _stamp, _shifted;
        [SerializeField] Vector2 _centerOfMass;
        [SerializeField] bool _centerOfMassSet;
        [SerializeField] float _inertia = -1f;

        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool isKinematic;
        public bool freezeRotation;
        public bool simulated = true;
        public Vector2 velocity;
        /// Degrees per second, as in Unity.
        public float angularVelocity;

        public Rigidbody2D() { Physics2DWorld.Bodies.Add(this); Physics2DWorld.BodyGeneration++; }

        public Vector2 centerOfMass
        {
            // Unless it is set, this stub gives the body's own origin (zero in local space), where
            // Unity computes the centre of mass from the shapes of the attached colliders.
            get => _centerOfMassSet ? _centerOfMass : Vector2.zero;
            set { _centerOfMass = value; _centerOfMassSet = true; }
        }

        public Vector2 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public float inertia
        {
            get => _inertia >= 0f ? _inertia : Physics2DWorld.DefaultInertia(this);
            set => _inertia = value;
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else _force += force;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position) => AddForceAtPosition(force, position, ForceMode2D.Force);
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            AddForce(force, mode);
            var r = position - worldCenterOfMass;
            var torque = r.x * force.y - r.y * force.x;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Mathf.Max(inertia, 1e-6f) * Mathf.Rad2Deg;
            else _torque += torque;
        }

        public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);
        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Mathf.Max(inertia, 1e-6f) * Mathf.Rad2Deg;
            else _torque += torque;
        }

    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        /// Where the world keeps it (Physics2DWorld.Slot), the last query that saw it, and the shape it was filed under.
        internal Physics2DWorld.Slot _slot;
        internal int _query;
        internal bool _moved;
        internal Shape _filed;
        int _version, _keyVersion, _bodyGeneration = -1;
        Shape _shape;
        Rigidbody2D _body;
        /// The transforms from this one up to the root, and their local values, then offset and Size, when the shape was built.
        Transform[] _chain = new Transform[0];
        float[] _key = new float[0];

        protected Collider2D() { Physics2DWorld.Register(this); }

        /// The geometry changed: refile it.
        internal void Reshaped() { _version++; Physics2DWorld.Refile(this); }

        /// attachedRigidbody, cached while the hierarchy (as of the last WorldShape) and the set of bodies stay the same.
        internal Rigidbody2D Body
        {
            get
            {
                if (_bodyGeneration != Physics2DWorld.BodyGeneration || !ReferenceEquals(_body, null) && _body._destroyed)
                    (_body, _bodyGeneration) = (attachedRigidbody, Physics2DWorld.BodyGeneration);
                return _body;
            }
        }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// The shape in world space, rebuilt only when a transform up the hierarchy or the geometry changed.
        internal Shape WorldShape()
        {
            if (_shape != null && PoseUnchanged()) return _shape;
            _shape = BuildShape();
            var chain = new List<Transform>();
            for (var t = transform; t != null; t = t._parent) chain.Add(t);
            _chain = chain.ToArray();
            _key = chain.SelectMany(t => new[] { t.localPosition.x, t.localPosition.y, t.localPosition.z, t.localRotation.x, t.localRotation.y,
                t.localRotation.z, t.localRotation.w, t.localScale.x, t.localScale.y, t.localScale.z }).Concat(new[] { offset.x, offset.y, Size.x, Size.y }).ToArray();
            (_keyVersion, _bodyGeneration) = (_version, -1);
            return _shape;
        }

        bool PoseUnchanged()
        {
            var k = _key;
            var j = _chain.Length * 10;
            Vector2 o = offset, s = Size;
            if (_version != _keyVersion || o.x != k[j] || o.y != k[j + 1] || s.x != k[j + 2] || s.y != k[j + 3]) return false;
            var t = transform;
            for (var i = 0; i < _chain.Length; i++, t = t._parent)
            {
                if (!ReferenceEquals(t, _chain[i])) return false;
                Vector3 p = t.localPosition, c = t.localScale;
                var q = t.localRotation;
                j = i * 10;
                if (p.x != k[j] || p.y != k[j + 1] || p.z != k[j + 2] || q.x != k[j + 3] || q.y != k[j + 4] || q.z != k[j + 5] || q.w != k[j + 6] ||
                    c.x != k[j + 7] || c.y != k[j + 8] || c.z != k[j + 9]) return false;
            }
            return ReferenceEquals(t, null);
        }

        internal abstract Shape BuildShape();
        internal virtual Vector2 Size => Vector2.zero;

        public Bounds bounds
        {
            get
            {
                var r = WorldShape().Bounds;
                return new Bounds(new Vector3(r.center.x, r.center.y, transform.position.z), new Vector3(r.width, r.height, 0));
            }
        }

        public bool OverlapPoint(Vector2 point) => WorldShape().Contains(point);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 Size => new Vector2(radius, 0f);

        internal override Shape BuildShape()
        {
            var s = transform.lossyScale;
            return Shape.Circle(transform.TransformPoint(offset), radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Size => size;

        internal override Shape BuildShape()
        {
            var h = size / 2f;
            return Shape.Polygon(new[]
            {
                (Vector2)transform.TransformPoint(offset + new Vector2(-h.x, -h.y)),
                (Vector2)transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                (Vector2)transform.TransformPoint(offset + new Vector2(h.x, h.y)),
                (Vector2)transform.TransformPoint(offset + new Vector2(-h.x, h.y)),
            });
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> _paths = new List<Vector2[]> { new Vector2[0] };

        public Vector2[] points { get => GetPath(0); set => SetPath(0, value); }
        public int pathCount { get => _paths.Count; set { Reshaped(); while (_paths.Count < value) _paths.Add(new Vector2[0]); if (_paths.Count > value) _paths.RemoveRange(value, _paths.Count - value); } }
        public Vector2[] GetPath(int index) => (Vector2[])_paths[index].Clone();
        public void SetPath(int index, Vector2[] path)
        {
            if (index >= _paths.Count) pathCount = index + 1;
            _paths[index] = (Vector2[])path.Clone();
            Reshaped();
        }

        internal override Shape BuildShape() =>
            Shape.Polygons(_paths.Select(p => p.Select(v => (Vector2)transform.TransformPoint(v + offset)).ToArray()));
    }

    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] _points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

        public Vector2[] points { get => (Vector2[])_points.Clone(); set { _points = (Vector2[])value.Clone(); Reshaped(); } }

        internal override Shape BuildShape() =>
            Shape.Chain(_points.Select(v => (Vector2)transform.TransformPoint(v + offset)).ToArray());
    }

    /// Joints are data only, but for a slider to the world (Physics2DWorld.Slide).
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
    }

    public class HingeJoint2D : AnchoredJoint2D { }

    public struct JointTranslationLimits2D { public float min, max; }

    public class SliderJoint2D : AnchoredJoint2D
    {
        /// The line's angle in the world, in degrees.
        public float angle;
        public bool useLimits;
        public JointTranslationLimits2D limits;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public static bool queriesStartInColliders = true;
        public static bool queriesHitTriggers = true;
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// The layer collision matrix of the project's physics settings.
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) => Physics2DWorld.IgnoreLayers(a, b, ignore);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Physics2DWorld.Cast(origin, direction, distance, layerMask, 0f, null);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Physics2DWorld.Cast(origin, direction, distance, layerMask, radius, null);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Physics2DWorld.Cast(origin, direction, distance, layerMask, 0f, Shape.Box(origin, size, angle));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Physics2DWorld.Overlap(point, radius, layerMask).ToArray();

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Physics2DWorld.Overlap(point, 0f, layerMask).FirstOrDefault();
    }
}
