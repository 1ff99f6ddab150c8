using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a Unity Object
        /// </summary>
        /// <typeparam name="T">Type of Object</typeparam>
        /// <param name="obj">Object to store found object</param>
        /// <param name="includeInactive">Include inactive Objects when finding</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Object was found</returns>
        public static bool FindObject<T>(out T obj, bool includeInactive = false, bool silent = false) where T : Object
        {
            // Resources.FindObjectsOfTypeAll also returns inactive objects and non-scene assets
            // such as prefabs, so the first hit may not be in any scene.
            if (includeInactive)
            {
                obj = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
            }
            else
            {
                obj = Object.FindObjectOfType<T>();
            }
            if (obj == null)
            {
                if (!silent)
                {
                    Logger.Debug($"{nameof(FindObject)}: {typeof(T)} not found");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets a Unity Component
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="gameObject">GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component was found</returns>
        public static bool FindComponent<T>(GameObject gameObject, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (gameObject == null)
            {
                component = null;
            }
            else
            {
                component = gameObject.GetComponent<T>();
            }
            // With includeInactive off, a component is rejected if its GameObject is inactive in
            // hierarchy or, for a Behaviour, if it is disabled. A component that is not a
            // Behaviour has no enabled state and only the GameObject test applies.
            if (component == null || (!includeInactive && (!component.gameObject.activeInHierarchy || (component as Behaviour)?.isActiveAndEnabled == false)))
            {
                component = null;
                if (!silent)
                {
                    Logger.Debug($"{nameof(FindComponent)}: {typeof(T)} not found in '{GetFullPath(gameObject)}'");
                }
                // Unless weak is set, a miss on the given GameObject falls back to any object of
                // type T in the loaded scenes. That object may sit on an unrelated GameObject.
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets and initializes a Unity Component if not already initialized
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="gameObject">GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponent<T>(GameObject gameObject, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (gameObject != null)
            {
                // A destroyed component compares equal to null under Unity's ==, so a stale cached
                // reference is searched for again. A null gameObject always forces a new search.
                if (component != null && component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponent(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets a Unity Component
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component was found</returns>
        public static bool FindComponent<T>(string path, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            // When the GameObject is not found by path, the type-wide fallback ignores the path
            // entirely.
            component = null;
            if (!FindGameObject(path, out GameObject gameObject, includeInactive, silent))
            {
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return FindComponent(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component if not already initialized
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponent<T>(string path, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (component != null)
            {
                if (component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponent(path, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component by complete path
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool FindComponentFullPath<T>(string path, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            component = null;
            if (!FindGameObjectFullPath(path, out GameObject gameObject, includeInactive, silent))
            {
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return FindComponent(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component by complete path
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponentFullPath<T>(string path, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (component != null)
            {
                if (component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponentFullPath(path, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets a Unity Component
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="gameObject">GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component was found</returns>
        public static bool FindComponentInChildren<T>(GameObject gameObject, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (gameObject == null)
            {
                component = null;
            }
            else
            {
                // GetComponentInChildren checks the GameObject itself before its descendants.
                // includeInactive is passed through to it.
                component = gameObject.GetComponentInChildren<T>(includeInactive);
            }
            // No enabled-state filter is applied here, unlike FindComponent. Activity is left to
            // GetComponentInChildren.
            if (component == null)
            {
                component = null;
                if (!silent)
                {
                    Logger.Debug($"{nameof(FindComponentInChildren)}: {typeof(T)} not found in '{GetFullPath(gameObject)}'");
                }
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets and initializes a Unity Component if not already initialized
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="gameObject">GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponentInChildren<T>(GameObject gameObject, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (gameObject != null)
            {
                if (component != null && component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponentInChildren(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets a Unity Component
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component was found</returns>
        public static bool FindComponentInChildren<T>(string path, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            component = null;
            if (!FindGameObject(path, out GameObject gameObject, includeInactive, silent))
            {
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return FindComponentInChildren(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component if not already initialized
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponentInChildren<T>(string path, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (component != null)
            {
                if (component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponentInChildren(path, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component by complete path
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statement</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool FindComponentInChildrenFullPath<T>(string path, out T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            component = null;
            if (!FindGameObjectFullPath(path, out GameObject gameObject, includeInactive, silent))
            {
                if (!weak)
                {
                    return FindObject<T>(out component, includeInactive, silent);
                }
                return false;
            }
            return FindComponentInChildren(gameObject, out component, includeInactive, weak, silent);
        }

        /// <summary>
        /// Gets and initializes a Unity Component by complete path
        /// </summary>
        /// <typeparam name="T">Type of Component</typeparam>
        /// <param name="path">Path of GameObject to search for Component in</param>
        /// <param name="component">Component to store found Component</param>
        /// <param name="includeInactive">Include inactive Components when finding</param>
        /// <param name="weak">Disable fallback to searching all Components</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Component is initialized</returns>
        public static bool InitializeComponentInChildrenFullPath<T>(string path, ref T component, bool includeInactive = false, bool weak = false, bool silent = false) where T : Component
        {
            if (component != null)
            {
                if (component.gameObject != null)
                {
                    return true;
                }
            }
            return FindComponentInChildrenFullPath(path, out component, includeInactive, weak, silent);
        }
    }
}
