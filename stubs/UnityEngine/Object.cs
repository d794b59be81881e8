// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): objects, components, Unity's destroyed-equals-null, Destroy at the
// end of the frame, Instantiate and FindObjectsOfType. Not Unity itself.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        internal bool destroyed;

        public string name;

        public int GetInstanceID()
        {
            return instanceId;
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
                EngineLoop.ScheduleDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null)
                gameObject.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            GameObject copy = GameObject.CopyOf(source, parent);
            if (original is Component)
                return copy.GetComponent(original.GetType()) as T;
            return copy as T;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in EngineLoop.LiveObjects())
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                foreach (Component component in gameObject.components)
                {
                    if (component is T match && !component.destroyed)
                        found.Add(match);
                }
            }
            return found.ToArray();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool active = true;

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            this.components.Add(transform);
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
                NotifyActivation(this, activeInHierarchy);
        }

        private static void NotifyActivation(GameObject gameObject, bool nowActive)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is Behaviour behaviour && behaviour.enabled)
                    behaviour.SendMessageByName(nowActive ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.active)
                    NotifyActivation(child.gameObject, nowActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.Attach(this);
            components.Add(component);
            if (component is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null)
                AddComponent(typeof(ParticleSystemRenderer));
            component.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.destroyed)
                    return component;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            // This walk checks every ancestor whether it is active or not, unlike Unity's
            // GetComponentInParent without includeInactive, which skips components on inactive
            // GameObjects.
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
                return;
            foreach (Component component in gameObject.components)
            {
                if (component is T match && !component.destroyed)
                    found.Add(match);
            }
            foreach (Transform child in gameObject.transform.children)
                Collect(child.gameObject, includeInactive, found);
        }

        internal static GameObject CopyOf(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.active = source.active;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            List<Component> added = new List<Component>();
            foreach (Component original in source.components)
            {
                if (original is Transform)
                    continue;
                Component component = (Component)Activator.CreateInstance(original.GetType());
                component.Attach(copy);
                copy.components.Add(component);
                // CopyFields copies every non-readonly instance field declared below Object,
                // public or private, serialized or not, and a reference to an object inside the
                // copied hierarchy still points at the original; Unity's Instantiate copies only
                // serialized fields and remaps such references to the matching clones.
                CopyFields(original, component);
                added.Add(component);
            }
            foreach (Transform child in source.transform.children.ToArray())
                CopyOf(child.gameObject, copy.transform);
            foreach (Component component in added)
                component.Wake();
            return copy;
        }

        private static void CopyFields(Component from, Component to)
        {
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.DeclaringType == typeof(Component) || field.IsInitOnly)
                        continue;
                    field.SetValue(to, field.GetValue(from));
                }
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component component in components.ToArray())
            {
                if (!(component is Transform))
                    component.DestroyNow(wasActive);
            }
            if (transform.parent != null)
                transform.parent.children.Remove(transform);
            transform.destroyed = true;
            destroyed = true;
            EngineLoop.Unregister(this);
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        private bool started;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        internal void Attach(GameObject gameObject)
        {
            owner = gameObject;
            name = gameObject.name;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        internal void SendMessageByName(string message)
        {
            MethodInfo method = EngineLoop.FindMessage(GetType(), message);
            if (method != null)
                method.Invoke(this, null);
        }

        /// <summary>Awake, then OnEnable when the behaviour is enabled on an active object, as on being added.</summary>
        internal void Wake()
        {
            // Awake is sent even when the GameObject is inactive, unlike Unity, which holds Awake
            // back until the object is first activated; SetActive(true) here sends only OnEnable,
            // so a behaviour added to an inactive object gets Awake once, at once.
            SendMessageByName("Awake");
            if (this is Behaviour behaviour && behaviour.enabled && gameObject.activeInHierarchy)
                SendMessageByName("OnEnable");
        }

        internal void RunStartOnce()
        {
            if (started)
                return;
            started = true;
            SendMessageByName("Start");
        }

        internal override void DestroyNow()
        {
            DestroyNow(gameObject.activeInHierarchy);
        }

        internal void DestroyNow(bool wasActive)
        {
            if (destroyed)
                return;
            if (this is Behaviour behaviour && behaviour.enabled && wasActive)
                SendMessageByName("OnDisable");
            SendMessageByName("OnDestroy");
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (!destroyed && gameObject.activeInHierarchy)
                    SendMessageByName(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
