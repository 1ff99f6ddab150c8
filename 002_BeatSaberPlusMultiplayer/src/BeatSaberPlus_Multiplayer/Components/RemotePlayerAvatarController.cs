using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace BeatSaberPlus_Multiplayer.Components
{
    /// <summary>
    /// Another player's avatar: takes the head and hand poses the network thread receives and
    /// applies the latest one, relative to the avatar's place, on the next frame.
    /// </summary>
    internal class RemotePlayerAvatarController : MonoBehaviour
    {
        internal uint PlayerLUID { get; private set; }
        internal string PlayerName { get; private set; }
        internal bool IKEnabled { get; private set; }
        internal bool NameVisible { get; private set; }
        internal bool SabersVisible { get; private set; }

        private readonly object m_Lock = new object();
        private bool m_HasPose;
        private long m_PoseTime;
        private NodeIKState m_Head, m_LeftHand, m_RightHand;

        private Transform m_HeadTransform, m_LeftHandTransform, m_RightHandTransform;

        internal void Init(uint p_PlayerLUID, string p_Name)
        {
            PlayerLUID = p_PlayerLUID;
            PlayerName = p_Name;
            m_HeadTransform = transform.Find("Head");
            m_LeftHandTransform = transform.Find("LeftHand");
            m_RightHandTransform = transform.Find("RightHand");
            NetworkManager.Logic_RemotePlayerAvatarControllers_Register(this);
        }

        private void OnDestroy() => NetworkManager.Logic_RemotePlayerAvatarControllers_Unregister(this);

        internal void SetIKEnabled(bool p_Enabled) => IKEnabled = p_Enabled;
        internal void SetName(string p_Name) => PlayerName = p_Name;
        internal void SetNameVisibile(bool p_Visible) => NameVisible = p_Visible;
        internal void SetSabersVisible(bool p_Visible) => SabersVisible = p_Visible;

        internal void PresentAvatar()
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.one;
        }

        internal void HideAvatar() => transform.localScale = Vector3.zero;

        /// <summary>
        /// The avatar moved: a pose received before the move is dropped.
        /// </summary>
        internal void OnRelocated()
        {
            lock (m_Lock)
                m_HasPose = false;
        }

        /// <summary>
        /// Called on the network thread; an older pose than the one kept is ignored.
        /// </summary>
        internal void MTOnIk(long p_Time, ref NodeIKState p_Head, ref NodeIKState p_LeftHand, ref NodeIKState p_RightHand)
        {
            lock (m_Lock)
            {
                if (m_HasPose && p_Time < m_PoseTime)
                    return;
                m_PoseTime = p_Time;
                m_Head = p_Head;
                m_LeftHand = p_LeftHand;
                m_RightHand = p_RightHand;
                m_HasPose = true;
            }
        }

        private void Update()
        {
            if (!IKEnabled)
                return;

            lock (m_Lock)
            {
                if (!m_HasPose)
                    return;
                Apply(m_HeadTransform, ref m_Head);
                Apply(m_LeftHandTransform, ref m_LeftHand);
                Apply(m_RightHandTransform, ref m_RightHand);
            }
        }

        private static void Apply(Transform p_Node, ref NodeIKState p_State)
        {
            if (p_Node == null)
                return;
            p_Node.localPosition = p_State.Position.ToUnity();
            p_Node.localRotation = p_State.Rotation.ToUnity();
        }
    }
}
