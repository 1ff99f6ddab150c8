/*
 * Keeps this object's world position and rotation equal to those of the game's player origin,
 * which is found once in Awake and copied every LateUpdate.
 */
using System.Linq;

using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Components
{
    internal class PlayerTransformsFollower : MonoBehaviour
    {
        private Transform m_Transform;

        private Transform m_Origin;

        private void Awake()
        {
            m_Transform = transform;
            // The origin is the grandparent of the first PlayerTransforms returned, inactive
            // objects included. It stays null if no such object or parent exists.
            m_Origin = Resources.FindObjectsOfTypeAll<PlayerTransforms>().FirstOrDefault()?.transform?.parent?.parent;
        }

        private void LateUpdate()
        {
            // The bool test also treats a destroyed origin as missing.
            if (m_Origin)
                m_Transform.SetPositionAndRotation(m_Origin.position, m_Origin.rotation);
        }
    }
}
