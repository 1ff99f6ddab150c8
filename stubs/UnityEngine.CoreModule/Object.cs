// Stand-in for Unity's UnityEngine.CoreModule (Object, ScriptableObject, GameObject, Component, Transform): the object model
// that the mods rely on, plain. A destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name;

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.OnDestroyObject();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component component ? component.gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.sceneOf = SceneManager.dontDestroyOnLoadScene;
            }
        }

        internal virtual void OnDestroyObject()
        {
            destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal Scene sceneOf;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            _components.Add(transform);
            sceneOf = SceneManager.GetActiveScene();
            LiveObjects.gameObjects.Add(this);
        }

        public Transform transform { get; }

        public Scene scene => transform.root.gameObject.sceneOf;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            component.name = name;
            _components.Add(component);
            if (activeInHierarchy)
            {
                component.Activate();
            }
            return component;
        }

        public T GetComponent<T>() => _components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                ActiveChanged(value);
            }
        }

        internal void ActiveChanged(bool active)
        {
            foreach (Component component in _components.ToArray())
            {
                if (active)
                {
                    component.Activate();
                }
                else
                {
                    component.Deactivate();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.ActiveChanged(active);
                }
            }
        }

        internal override void OnDestroyObject()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.OnDestroyObject();
            }
            foreach (Component component in _components.ToArray())
            {
                component.OnDestroyObject();
            }
            transform.SetParent(null);
            base.OnDestroyObject();
            LiveObjects.gameObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual void Activate()
        {
        }

        internal virtual void Deactivate()
        {
        }

        internal override void OnDestroyObject()
        {
            if (gameObject.activeInHierarchy)
            {
                Deactivate();
            }
            base.OnDestroyObject();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (parent != null)
            {
                gameObject.sceneOf = parent.gameObject.scene;
            }
        }
    }

    internal static class LiveObjects
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
    }
}
