// Stand-in for the Unity engine (UnityEngine): rigidbodies, colliders, contacts, raycasts and layers.
// The physics engine itself is not rebuilt: the host sends the contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public class Rigidbody : Component
    {
        private readonly List<(Vector3 force, ForceMode mode)> _forces = new();

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass = 1f;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;
        public float maxAngularVelocity = 7f;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _forces.Add((force, mode));

        /// <summary>
        /// Sets the rotation at once, whereas Unity applies MoveRotation during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        /// <summary>The physics step: the forces added since the last step, then the move by the velocity.</summary>
        internal void Simulate(float dt)
        {
            if (isKinematic)
            {
                _forces.Clear();
                return;
            }
            // Only the queued forces change the velocity. Unlike Unity, there is no gravity, drag
            // or collision response, and angularVelocity never turns the body.
            foreach ((Vector3 force, ForceMode mode) in _forces)
            {
                velocity += mode switch
                {
                    ForceMode.Force => force / mass * dt,
                    ForceMode.Acceleration => force * dt,
                    ForceMode.Impulse => force / mass,
                    _ => force
                };
            }
            _forces.Clear();
            transform.position += velocity * dt;
        }
    }

    /// <summary>A box collider: its bounds are its size around its centre, scaled with its object.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Ignores the transform's rotation, whereas Unity's bounds are the world-space box that
        /// encloses the rotated collider.
        /// </summary>
        public Bounds bounds => new(transform.position + center, Vector3.Scale(size, transform.lossyScale));
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; }
        public Vector3 size { get; }
        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    /// <summary>Host side: built by the host and sent with OnCollisionEnter / OnCollisionStay.</summary>
    public class Collision
    {
        public Collision(Collider other, Vector3 point, Vector3 normal)
        {
            collider = other;
            contacts = new[] { new ContactPoint { point = point, normal = normal } };
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint[] contacts { get; }

        public ContactPoint GetContact(int index) => contacts[index];
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> Ignored = new();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                Ignored.Add((collider1, collider2));
            }
            else
            {
                Ignored.Remove((collider1, collider2));
                Ignored.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            Ignored.Contains((collider1, collider2)) || Ignored.Contains((collider2, collider1));

        /// <summary>Tests the ray against the bounds of the enabled colliders on the masked layers.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            Vector3 dir = direction.normalized;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                // A ray that starts inside a box hits it at distance 0 with a zero normal, whereas
                // Unity's raycasts do not report colliders that contain the ray's origin.
                if (Intersect(collider.bounds, origin, dir, out float distance, out Vector3 normal) && distance <= best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = collider };
                }
            }
            return hitInfo.collider != null;
        }

        private static bool Intersect(Bounds bounds, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            float near = 0f, far = float.MaxValue;
            normal = Vector3.zero;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            float[] min = { bounds.min.x, bounds.min.y, bounds.min.z }, max = { bounds.max.x, bounds.max.y, bounds.max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (MathF.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                if (MathF.Min(t1, t2) > near)
                {
                    near = MathF.Min(t1, t2);
                    var n = new float[3];
                    n[axis] = d[axis] > 0 ? -1f : 1f;
                    normal = new Vector3(n[0], n[1], n[2]);
                }
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> _layers = new()
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };

        /// <summary>Unity's built-in layers, and a number of its own for each other name on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            // An unknown name gets the next free number from 6 up and keeps it, whereas Unity
            // returns -1 for a name that no layer has. For example, the first two new names get 6
            // and 7.
            if (!_layers.TryGetValue(layerName, out int layer))
            {
                layer = Math.Max(6, _layers.Values.Max() + 1);
                _layers[layerName] = layer;
            }
            return layer;
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }
}
