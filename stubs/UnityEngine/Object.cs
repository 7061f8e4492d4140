// Stand-in for Unity's Object, Component, MonoBehaviour, GameObject and Transform: only what the
// scripts call. There is no hierarchy; every object holds its world pose.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // A missing reference reads as false: if (vehicleController) { ... }
        public static implicit operator bool(Object obj) => obj != null;

        /// <summary>
        /// Gives the bare name here, while Unity's adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            // As in Unity, Awake runs at once on an active object, or when it is first activated.
            if (activeSelf && component is MonoBehaviour behaviour) EngineLoop.Awaken(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
                if (component is T found) return found;
            return null;
        }

        public void SetActive(bool value)
        {
            // Deactivating keeps its coroutines in this stub, paused until it is active again,
            // unlike Unity, which stops them; OnEnable and OnDisable are not sent either.
            activeSelf = value;
            if (!value) return;
            foreach (var component in components.ToArray())
                if (component is MonoBehaviour behaviour) EngineLoop.Awaken(behaviour);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 InverseTransformPoint(Vector3 position) =>
            Quaternion.Inverse(rotation) * (position - this.position);
    }
}
