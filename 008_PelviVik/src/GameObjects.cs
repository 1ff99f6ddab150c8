using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        ///  Gets the complete path of a GameObject
        /// </summary>
        /// <param name="gameObject">GameObject to get path of</param>
        /// <returns>Path of GameObject</returns>
        public static string GetFullPath(GameObject gameObject)
        {
            // A null GameObject yields an empty path, so callers can put it straight into log
            // messages without a null check.
            return gameObject == null ? "" : GetFullPath(gameObject.transform);
        }

        /// <summary>
        /// Gets the complete path of a Transform's GameObject
        /// </summary>
        /// <param name="transform">Transform to get path of</param>
        /// <returns>Path of Transform</returns>
        public static string GetFullPath(Transform transform)
        {
            // Unity overloads == so a destroyed Transform also compares equal to null and gets the
            // empty path.
            if (transform == null)
            {
                return "";
            }
            var path = transform.name;
            var currTransform = transform.parent;
            while (currTransform != null)
            {
                // The path is built leaf to root by prepending each parent, e.g. Canvas > Panel >
                // Button gives "Canvas/Panel/Button". There is no leading slash and no scene name.
                path = currTransform.name + "/" + path;
                currTransform = currTransform.parent;
            }

            return path;
        }

        /// <summary>
        /// Walks one path segment per depth level. Siblings that share a name are all tried, so a
        /// dead end under the first match falls back to the next same-named sibling.
        /// </summary>
        private static bool LinearSearchChildren(string[] pathDirs, int index, Transform transform, out GameObject gameObject, bool includeInactive = false)
        {
            foreach (Transform childTransform in transform)
            {
                // An inactive parent makes every descendant inactive in hierarchy, so without
                // includeInactive the whole subtree under it can never match.
                if (childTransform.name == pathDirs[index] && (includeInactive || childTransform.gameObject.activeInHierarchy))
                {
                    if (index == pathDirs.Length - 1)
                    {
                        gameObject = childTransform.gameObject;
                        return true;
                    }
                    else if (LinearSearchChildren(pathDirs, index + 1, childTransform, out gameObject, includeInactive))
                    {
                        return true;
                    }
                }
            }

            gameObject = null;
            return false;
        }

        private static bool LinearSearchRootChildren(string path, Scene scene, out GameObject gameObject, bool includeInactive = false)
        {
            // Split keeps empty segments, so "A//B" or a trailing slash needs a child with an
            // empty name and in practice fails.
            string[] pathDirs = path.Split('/');
            // An empty path splits to one empty segment. This guard makes it fail instead of
            // matching a root with an empty name.
            if (path.Length > 0)
            {
                GameObject[] roots = scene.GetRootGameObjects();
                for (int i = 0; i < roots.Length; i++)
                {
                    var root = roots[i];
                    if (root.name == pathDirs[0] && (includeInactive || root.activeInHierarchy))
                    {
                        if (pathDirs.Length == 1)
                        {
                            gameObject = root;
                            return true;
                        }
                        else if (LinearSearchChildren(pathDirs, 1, root.transform, out gameObject, includeInactive))
                        {
                            return true;
                        }
                    }
                }
            }

            gameObject = null;
            return false;
        }

        /// <summary>
        /// Depth-first, pre-order search for the first descendant with this name at any depth. The
        /// transform passed in is never checked itself, only its children.
        /// </summary>
        private static bool LinearSearchChildren(string name, Transform transform, out GameObject gameObject, bool includeInactive = false)
        {
            foreach (Transform childTransform in transform)
            {
                if (childTransform.name == name && (includeInactive || childTransform.gameObject.activeInHierarchy))
                {
                    gameObject = childTransform.gameObject;
                    return true;
                }

                // Recursion happens even when the child is inactive, so an active-looking
                // descendant of an inactive parent is still visited. The activeInHierarchy test
                // then rejects it.
                if (LinearSearchChildren(name, childTransform, out gameObject, includeInactive))
                {
                    return true;
                }
            }

            gameObject = null;
            return false;
        }

        private static bool LinearSearch(string name, Scene scene, out GameObject gameObject, bool includeInactive = false)
        {
            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                var root = roots[i];
                if (root.name == name && (includeInactive || root.activeInHierarchy))
                {
                    gameObject = root;
                    return true;
                }
                if (LinearSearchChildren(name, root.transform, out gameObject, includeInactive))
                {
                    return true;
                }
            }

            gameObject = null;
            return false;
        }

        /// <summary>
        /// Finds a GameObject by complete path
        /// </summary>
        /// <param name="path">Path of GameObject to find</param>
        /// <param name="gameObject">GameObject to store found GameObject</param>
        /// <param name="includeInactive">Include inactive GameObjects when finding</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether GameObject was found</returns>
        public static bool FindGameObjectFullPath(string path, out GameObject gameObject, bool includeInactive = false, bool silent = false)
        {
            Scene activeScene = SceneManager.GetActiveScene();
            // Loaded scenes other than the active one are searched first, and the active scene
            // last. When names collide, an object outside the active scene wins.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                // The active scene is skipped in the loop so it is not searched twice.
                if (scene.IsValid() && !scene.Equals(activeScene) && LinearSearchRootChildren(path, scene, out gameObject, includeInactive))
                {
                    return true;
                }
            }

            if (LinearSearchRootChildren(path, activeScene, out gameObject, includeInactive))
            {
                return true;
            }

            gameObject = null;
            if (!silent)
            {
                Logger.Debug($"FindGameObjectFullPath: '{path}' not found");
            }
            return false;
        }

        /// <summary>
        /// Finds and initializes a GameObject by complete path if not already initialized
        /// </summary>
        /// <param name="path">Path of GameObject to find</param>
        /// <param name="gameObject">GameObject to store found GameObject</param>
        /// <param name="includeInactive">Include inactive GameObjects when finding</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether GameObject is initialized</returns>
        public static bool InitializeGameObjectFullPath(string path, ref GameObject gameObject, bool includeInactive = false, bool silent = false)
        {
            if (gameObject != null)
            {
                return true;
            }
            return FindGameObjectFullPath(path, out gameObject, includeInactive, silent);
        }

        /// <summary>
        /// Finds a GameObject by name or path
        /// </summary>
        /// <param name="name">Name or path of GameObject to find</param>
        /// <param name="gameObject">GameObject to store found GameObject</param>
        /// <param name="includeInactive">Include inactive GameObjects when finding</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether GameObject was found</returns>
        public static bool FindGameObject(string name, out GameObject gameObject, bool includeInactive = false, bool silent = false)
        {
            // Any slash switches to exact root-anchored path matching, so a name that itself
            // contains '/' cannot be looked up by name.
            if (name.Contains("/"))
            {
                return FindGameObjectFullPath(name, out gameObject, includeInactive, silent);
            }

            // GameObject.Find returns active objects only, so it serves as a fast path just when
            // inactive objects are excluded.
            if (!includeInactive)
            {
                gameObject = GameObject.Find(name);
                if (gameObject != null)
                {
                    return true;
                }
            }

            // Slow
            Scene activeScene = SceneManager.GetActiveScene();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.IsValid() && !scene.Equals(activeScene) && LinearSearch(name, scene, out gameObject, includeInactive))
                {
                    return true;
                }
            }

            if (LinearSearch(name, activeScene, out gameObject, includeInactive))
            {
                return true;
            }

            // When nothing is found, gameObject was already set to null by the last LinearSearch
            // call.
            if (!silent)
            {
                Logger.Debug($"FindGameObject: '{name}' not found");
            }
            return false;
        }

        /// <summary>
        /// Finds and initializes a GameObject by name or path if not already initialized
        /// </summary>
        /// <param name="name">Name or path of GameObject to find</param>
        /// <param name="gameObject">GameObject to store found GameObject</param>
        /// <param name="includeInactive">Include inactive GameObjects when finding</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether GameObject is initialized</returns>
        public static bool InitializeGameObject(string name, ref GameObject gameObject, bool includeInactive = false, bool silent = false)
        {
            if (gameObject != null)
            {
                return true;
            }
            return FindGameObject(name, out gameObject, includeInactive, silent);
        }


    }
}
