using System.Linq;
using UnityEngine;

namespace PelviVik
{
    public static partial class GameObjects
    {
        /// <summary>
        /// Gets a Sprite
        /// </summary>
        /// <param name="path">Path of GameObject to search for Sprite in</param>
        /// <param name="name">Name of Sprite to search for</param>
        /// <param name="sprite">Sprite to store found Sprite</param>
        /// <param name="includeInactive">Include inactive Components with Sprites when finding</param>
        /// <param name="weak">Disable fallback to searching all Sprites</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Sprite was found</returns>
        public static bool FindSprite(string path, string name, out Sprite sprite, bool includeInactive = false, bool weak = false, bool silent = false)
        {
            sprite = null;
            // Sprite is checked for null first because an ImageView may have no sprite assigned.
            if (FindComponent(path, out HMUI.ImageView imageView, includeInactive, weak, silent) && imageView.sprite != null && imageView.sprite.name == name)
            {
                sprite = imageView.sprite;
            }
            else if (!weak)
            {
                Sprite[] sprites = includeInactive ? Resources.FindObjectsOfTypeAll<Sprite>() : Object.FindObjectsOfType<Sprite>();
                // As with materials, duplicate names return whichever sprite the search lists
                // first.
                sprite = sprites.Where(sprite => sprite.name == name).FirstOrDefault();
            }
            if (sprite == null)
            {
                if (!silent)
                {
                    Logger.Debug("FindSprite: \"" + name + "\" not found");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets and initializes a Sprite if not already initialized
        /// </summary>
        /// <param name="path">Path of GameObject to search for Sprite in</param>
        /// <param name="name">Name of Sprite to search for</param>
        /// <param name="sprite">Sprite to store found Sprite</param>
        /// <param name="includeInactive">Include inactive Components with Sprites when finding</param>
        /// <param name="weak">Disable fallback to searching all Sprites</param>
        /// <param name="silent">Disable debug statements</param>
        /// <returns>Whether Sprite is initialized</returns>
        public static bool InitializeSprite(string path, string name, ref Sprite sprite, bool includeInactive = false, bool weak = false, bool silent = false)
        {
            if (sprite != null)
            {
                return true;
            }
            return FindSprite(path, name, out sprite, includeInactive, weak, silent);
        }
    }
}
