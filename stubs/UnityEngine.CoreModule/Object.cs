// Stand-in for Unity's UnityEngine.CoreModule (Object, ScriptableObject, GameObject, Component, Transform, Resources): the
// object model that the mods rely on, plain. A destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public Object()
        {
            LiveObjects.objects.Add(this);
        }

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name;

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        /// <summary>
        /// Destroys at once, so the object compares equal to null right after this call; Unity
        /// waits until after the current Update loop before destroying it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.OnDestroyObject();
            }
        }

        /// <summary>The stand-in destroys at once either way.</summary>
        public static void DestroyImmediate(Object obj) => Destroy(obj);

        /// <summary>A copy of the object and its children, each with components of the same types (their values are not copied); only the copy's root is named "(Clone)".</summary>
        public static GameObject Instantiate(GameObject original) => Copy(original, original.name + "(Clone)");

        /// <summary>
        /// The copies keep the default tag "Untagged" and layer 0, whereas Unity's Instantiate also
        /// copies the original's tag and layer.
        /// </summary>
        private static GameObject Copy(GameObject original, string name)
        {
            GameObject copy = new GameObject(name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                copy.AddComponent(component.GetType());
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, child.name).transform.SetParent(copy.transform, false);
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component component ? component.gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.sceneOf = SceneManager.dontDestroyOnLoadScene;
            }
        }

        /// <summary>A copy of the object, or of the component's object, with its children and components.</summary>
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Only a Component or a GameObject can be copied here; any other Object, such as a
            // ScriptableObject, fails this cast, while Unity's Instantiate clones those too.
            GameObject source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            GameObject copy = source.Copy(source.name + "(Clone)", parent, worldPositionStays);
            return original is Component ? (T)(Object)copy.GetComponent(original.GetType()) : (T)(Object)copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>The live objects of a type, leaving out components and objects that are inactive.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => LiveObjects.objects.OfType<T>()
            .Where(o => o switch { Behaviour b => b.isActiveAndEnabled, Component c => c.gameObject.activeInHierarchy, GameObject go => go.activeInHierarchy, _ => true })
            .ToArray();

        internal virtual void OnDestroyObject()
        {
            destroyed = true;
            LiveObjects.objects.Remove(this);
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of a type, inactive ones and assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => LiveObjects.objects.OfType<T>().ToArray();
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
            transform = new Transform { gameObject = this };
            _components.Add(transform);
            sceneOf = SceneManager.GetActiveScene();
            LiveObjects.gameObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public GameObject gameObject => this;

        public Scene scene => transform.root.gameObject.sceneOf;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            if (component is Transform replacement)
            {
                // A RectTransform takes the Transform's place in the hierarchy.
                Transform old = transform;
                replacement.localPosition = old.localPosition;
                replacement.localRotation = old.localRotation;
                replacement.localScale = old.localScale;
                replacement.SetParent(old.parent);
                old.SetParent(null);
                foreach (Transform child in old.children.ToArray())
                {
                    child.SetParent(replacement);
                }
                _components[_components.IndexOf(old)] = transform = replacement;
                old.destroyed = true;
                LiveObjects.objects.Remove(old);
                return replacement;
            }
            _components.Add(component);
            if ((component is EventSystems.UIBehaviour || component is Canvas) && !(transform is RectTransform))
            {
                AddComponent(typeof(RectTransform));
            }
            if (activeInHierarchy)
            {
                component.Activate();
            }
            return component;
        }

        public T GetComponent<T>() => _components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => _components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components and its descendants', depth first; inactive objects only if asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return GetComponents<T>().Concat(transform.children.ToArray().SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        /// <summary>
        /// Inactive objects are searched as well; Unity's GetComponentInParent skips inactive
        /// objects unless asked to include them.
        /// </summary>
        public T GetComponentInParent<T>() => transform.parent == null || GetComponent<T>() != null ? GetComponent<T>() : transform.parent.gameObject.GetComponentInParent<T>();

        /// <summary>An active object by name, or by a path of names from a root ("A/B").</summary>
        public static GameObject Find(string name)
        {
            List<GameObject> live = LiveObjects.gameObjects.Where(go => go.activeInHierarchy && go.scene.isLoaded).ToList();
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                return live.Where(go => go.transform.parent == null && go.name == first)
                    .Select(go => path == first ? go.transform : go.transform.Find(path.Substring(first.Length + 1)))
                    .FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy)?.gameObject;
            }
            return live.FirstOrDefault(go => go.name == name);
        }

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

        /// <summary>A copy with copies of the components (their fields, but not the listeners added to their events) and children.</summary>
        internal GameObject Copy(string name, Transform parent, bool worldPositionStays)
        {
            GameObject copy = new GameObject(name) { _activeSelf = false, layer = layer, tag = tag };
            foreach (Component component in _components.Where(c => !c.destroyed))
            {
                Component target = component is Transform ? copy.AddComponent(component.GetType()) : (Component)Activator.CreateInstance(component.GetType(), true);
                // Every instance field, public or private, is copied by value or by reference, up
                // to the engine base classes; Unity copies only serialized fields and points
                // references to objects inside the copied hierarchy at their copies.
                for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Transform) && type != typeof(Component); type = type.BaseType)
                {
                    foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)
                        .Where(f => !typeof(Events.UnityEvent).IsAssignableFrom(f.FieldType)))
                    {
                        field.SetValue(target, field.GetValue(component));
                    }
                }
                if (!(component is Transform))
                {
                    target.gameObject = copy;
                    copy._components.Add(target);
                }
            }
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent, worldPositionStays);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Copy(child.name, copy.transform, false);
            }
            copy.SetActive(_activeSelf);
            return copy;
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

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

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

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        private Transform _parent;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            // Setting a world position here leaves out the parent's scale, so under a scaled
            // parent the result differs from Unity's, which takes the scale into account.
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Only this transform's own localScale is applied, not the scales of its ancestors;
        /// Unity's TransformPoint uses the full scale of the hierarchy.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(localScale, point);

        /// <summary>A descendant by name, or by a path of names ("A/B").</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
            {
                found = found?.children.FirstOrDefault(child => child.name == name);
            }
            return found;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            // Space.World applies the turn to localRotation, which matches a world-space turn only
            // when the parent has no rotation; Unity rotates about the world axes under any
            // parent.
            localRotation = relativeTo == Space.Self ? localRotation * Quaternion.Euler(eulers) : Quaternion.Euler(eulers) * localRotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            SetParent(parent);
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
            }
        }

        public void SetAsLastSibling()
        {
            if (parent != null)
            {
                parent.children.Remove(this);
                parent.children.Add(this);
            }
        }

        /// <summary>As Unity does, a transform is never made a child of itself or of its own descendant.</summary>
        public void SetParent(Transform parent)
        {
            for (Transform ancestor = parent; ancestor != null; ancestor = ancestor._parent)
            {
                if (ReferenceEquals(ancestor, this))
                {
                    return;
                }
            }
            this.parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (parent != null)
            {
                gameObject.sceneOf = parent.gameObject.scene;
            }
        }
    }

    public enum Space
    {
        World,
        Self
    }

    internal static class LiveObjects
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Object> objects = new List<Object>();
    }
}
