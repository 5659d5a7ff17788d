// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour and the inspector attributes): the members the scripts use, run by Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal string objectName = "";
        [NonSerialized] internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        internal virtual bool IsAlive => !destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && o.IsAlive;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object alive through the next
        /// scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Casts the original to GameObject, so passing a component throws InvalidCastException
        /// here, unlike Unity, which clones the component's GameObject and returns the matching
        /// component of the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Instantiate((GameObject)(Object)original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)Engine.Instantiate((GameObject)(Object)original, parent);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool selfActive = true;
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => Engine.SetActive(this, value);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => c && c is T).Cast<T>().ToArray();

        public void SendMessage(string methodName) => Engine.SendMessage(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Engine.SendMessage(this, methodName, value, true);

        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
        internal override bool IsAlive => !destroyed && gameObject != null && !gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool isEnabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool live;

        public bool enabled
        {
            get => isEnabled;
            set => Engine.SetEnabled(this, value);
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }

    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
                rotation = worldRotation;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Compares only the names of direct children, so a slash-separated path such as
        /// "Panel/Button" finds nothing here, unlike Unity, which follows such paths down the
        /// hierarchy.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
