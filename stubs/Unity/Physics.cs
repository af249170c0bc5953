// Stand-in for the Unity engine (UnityEngine): rigidbodies moved by their forces in the fixed
// step, colliders, rays, planes, raycasts against the enabled colliders, and the camera's screen
// rays. There are no contacts between bodies. Not the engine; see README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool detectCollisions = true;
        public Vector3 velocity;
        Vector3 force;
        bool hasRotation;
        Quaternion nextRotation;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 f) { force += f / mass; }

        public void MoveRotation(Quaternion r)
        {
            nextRotation = r;
            hasRotation = true;
        }

        internal void Simulate(float dt)
        {
            if (hasRotation)
            {
                transform.rotation = nextRotation;
                hasRotation = false;
            }
            if (isKinematic)
            {
                force = Vector3.zero;
                return;
            }
            // No gravity is added to the velocity here, so a body moves only under AddForce. In
            // Unity, a rigidbody with useGravity (on by default) also falls.
            velocity += force * dt;
            velocity *= 1f / (1f + drag * dt);
            force = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 direction { get { return dir; } set { dir = value.normalized; } }

        public Vector3 GetPoint(float distance) { return origin + dir * distance; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal);
            float ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public class Collider : Behaviour
    {
        /// <summary>The distance along the ray to this collider, or a negative number.</summary>
        internal virtual float Intersect(Ray ray) { return -1f; }

        protected static float Sphere(Ray ray, Vector3 centre, float radius)
        {
            Vector3 oc = ray.origin - centre;
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - radius * radius;
            float h = b * b - c;
            if (h < 0f) return -1f;
            h = Mathf.Sqrt(h);
            // A ray that starts inside the sphere hits it at distance 0 here. Unity's raycasts do
            // not detect a collider that the ray starts inside. The box test below does the same,
            // since its tmin starts at 0.
            return -b - h >= 0f ? -b - h : (-b + h >= 0f ? 0f : -1f);
        }

        protected float MaxScale
        {
            get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override float Intersect(Ray ray)
        {
            // The capsule as the spheres along its axis, a radius apart.
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            float half = Mathf.Max(0f, height / 2f - radius);
            float best = -1f;
            for (float d = -half; d <= half + 1e-4f; d += Mathf.Max(radius, 0.05f))
            {
                // The surface dips inward between neighbouring spheres. A ray that grazes the
                // capsule's side can therefore miss where Unity's exact capsule would be hit, and
                // a hit distance can come out slightly long.
                float t = Sphere(ray, transform.TransformPoint(center + axis * d), radius * MaxScale);
                if (t >= 0f && (best < 0f || t < best)) best = t;
            }
            return best;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Intersect(Ray ray)
        {
            // Slabs in the box's own space.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformVector(ray.direction);
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float h = size[i] / 2f;
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -h || o[i] > h) return -1f;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Mathf.Max(tmin, t1);
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1f;
            }
            // t is in the box's space; the world distance follows from the hit point.
            Vector3 hit = transform.TransformPoint(o + center + d * tmin);
            return (hit - ray.origin).magnitude;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Engine.LiveComponents().OfType<Collider>())
            {
                if (!c.enabledState || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                Rigidbody rb = c.GetComponent<Rigidbody>();
                if (rb != null && !rb.detectCollisions) continue;
                float t = c.Intersect(ray);
                if (t >= 0f && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) });
            }
            // Hits come back sorted nearest first, whereas Unity leaves the order of RaycastAll's
            // results undefined.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray, maxDistance, layerMask).Length > 0;
        }
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2
    }

    public class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;
        public Shader replacementShader;
        public string replacementTag;
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        internal readonly RenderTexture sourceTexture = new RenderTexture(Screen.width, Screen.height, 24);

        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.LiveComponents())
                {
                    if (c is Camera cam && cam.enabledState && cam.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        public void SetReplacementShader(Shader shader, string tag)
        {
            replacementShader = shader;
            replacementTag = tag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            // Both rays below start at the camera's position, not on its near clip plane as in
            // Unity, so hit distances count from the camera. In the orthographic case the start is
            // offset within the camera's plane.
            float nx = p.x / Screen.width * 2f - 1f;
            float ny = p.y / Screen.height * 2f - 1f;
            if (orthographic)
            {
                Vector3 origin = transform.position + transform.right * (nx * orthographicSize * aspect) + transform.up * (ny * orthographicSize);
                return new Ray(origin, transform.forward);
            }
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            Vector3 dir = transform.forward + transform.right * (nx * tan * aspect) + transform.up * (ny * tan);
            return new Ray(transform.position, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = transform.InverseTransformDirection(world - transform.position);
            if (orthographic)
            {
                return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f * Screen.width, (local.y / orthographicSize + 1f) / 2f * Screen.height, local.z);
            }
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = local.z == 0f ? 1e-5f : local.z;
            return new Vector3((local.x / (z * tan * aspect) + 1f) / 2f * Screen.width, (local.y / (z * tan) + 1f) / 2f * Screen.height, local.z);
        }
    }
}
