// A stand-in for the Unity engine, written for this project: objects, components and the scene
// graph that src/ builds, with Unity's lifetime rules (deferred Destroy, destroyed objects equal to
// null, Awake and OnEnable on activation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontSaveInEditor = 1, NotEditable = 2, DontSaveInBuild = 4 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type Required;
        public RequireComponent(Type requiredComponent) { Required = requiredComponent; }
    }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj != null) StandIn.DestroyAtEndOfFrame(obj); }
        public static void DestroyImmediate(Object obj) { if (obj != null) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }

        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            components.Add(transform);
            StandIn.roots.Add(transform);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            // The mesh here is a bare Mesh carrying only the type's name, not Unity's built-in
            // shape.
            primitive.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            primitive.AddComponent<MeshRenderer>();
            // A plain Collider, where Unity adds the shape's own collider, such as a BoxCollider
            // for a cube or a SphereCollider for a sphere.
            primitive.AddComponent<Collider>();
            return primitive;
        }

        /// <summary>
        /// Adds the components named by [RequireComponent] first. On an active object a behaviour
        /// gets Awake and OnEnable at once; on an inactive one, when the object is activated.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(need.Required) == null) AddComponent(need.Required);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                StandIn.behaviours.Add(behaviour);
                if (activeInHierarchy) behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T found ? found : default;

        Component GetComponent(Type type)
        {
            foreach (var component in components)
                if (!component.destroyed && type.IsInstanceOfType(component)) return component;
            return null;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // Deactivating sends nothing here, whereas Unity calls OnDisable on each enabled
            // behaviour that leaves the active hierarchy.
            if (activeInHierarchy) EnableTree(transform);
        }

        static void EnableTree(Transform node)
        {
            foreach (var component in node.gameObject.components.ToArray())
                if (component is MonoBehaviour behaviour && !behaviour.destroyed) behaviour.Enable();
            foreach (var child in node.children.ToArray())
                if (child.gameObject.activeSelf) EnableTree(child);
        }

        internal void Remove(Component component) => components.Remove(component);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var component in components.ToArray()) component.DestroyNow();
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            destroyed = true;
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: setting it calls neither OnEnable nor OnDisable, as Unity does when
        /// the value changes on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake;

        /// <summary>Awake the first time, then OnEnable, for the behaviours that run in this mode.</summary>
        internal void Enable()
        {
            if (!StandIn.Runs(this)) return;
            if (!awake) { awake = true; StandIn.Send(this, "Awake"); }
            if (enabled && !destroyed) StandIn.Send(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Only OnDestroy is sent, whereas Unity first calls OnDisable on a behaviour that was
            // enabled and active.
            if (awake) StandIn.Send(this, "OnDestroy");
            base.DestroyNow();
            StandIn.behaviours.Remove(this);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform(GameObject owner) { gameObject = owner; }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // Only position and rotation are kept, whereas Unity also adjusts localScale so the
            // world scale stays where it can.
            if (worldPositionStays)
            {
                Vector3 position = this.position;
                Quaternion rotation = this.rotation;
                SetParent(newParent, false);
                this.position = position;
                this.rotation = rotation;
                return;
            }
            if (parent != null) parent.children.Remove(this); else StandIn.roots.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this); else if (!gameObject.destroyed) StandIn.roots.Add(this);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parent != null) point = parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(unrotated.x / localScale.x, unrotated.y / localScale.y, unrotated.z / localScale.z);
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        /// <summary>A direct child by name, or null.</summary>
        public Transform Find(string childName)
        {
            // A name holding slashes is compared whole here, where Unity's Find follows it as a
            // path down the hierarchy, as in "Arm/Hand".
            foreach (var child in children) if (child.gameObject.name == childName) return child;
            return null;
        }
    }
}
