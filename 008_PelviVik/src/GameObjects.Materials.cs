using System.Linq;
using UnityEngine;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a Material
        /// </summary>
        /// <param name="path">Path of GameObject to search for Material in</param>
        /// <param name="name">Name of Material to search for</param>
        /// <param name="material">Material to store found Material</param>
        /// <param name="includeInactive">Include inactive Components with Materials when finding</param>
        /// <param name="weak">Disable fallback to searching all Materials</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Material was found</returns>
        public static bool FindMaterial(string path, string name, out Material material, bool includeInactive = false, bool weak = false, bool silent = false)
        {
            material = null;
            // This matches only when the ImageView's current material has this exact name. Reading
            // .material follows UnityEngine.UI.Graphic, which falls back to a default material
            // when none is assigned.
            if (FindComponent(path, out HMUI.ImageView imageView, includeInactive, weak, silent) && imageView.material.name == name)
            {
                material = imageView.material;
            }
            else if (!weak)
            {
                // The global fallback takes the first material with the name. The order is not
                // defined, so duplicate names make the pick arbitrary.
                Material[] materials = includeInactive ? Resources.FindObjectsOfTypeAll<Material>() : Object.FindObjectsOfType<Material>();
                material = materials.Where(material => material.name == name).FirstOrDefault();
            }
            if (material == null)
            {
                if (!silent)
                {
                    Logger.Debug("FindMaterial: \"" + name + "\" not found");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets and initializes a Material if not already initialized
        /// </summary>
        /// <param name="path">Path of GameObject to search for Material in</param>
        /// <param name="name">Name of Material to search for</param>
        /// <param name="material">Material to store found Material</param>
        /// <param name="includeInactive">Include inactive Components with Materials when finding</param>
        /// <param name="weak">Disable fallback to searching all Materials</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Material is initialized</returns>
        public static bool InitializeMaterial(string path, string name, ref Material material, bool includeInactive = false, bool weak = false, bool silent = false)
        {
            if (material != null)
            {
                return true;
            }
            return FindMaterial(path, name, out material, includeInactive, weak, silent);
        }
    }
}
