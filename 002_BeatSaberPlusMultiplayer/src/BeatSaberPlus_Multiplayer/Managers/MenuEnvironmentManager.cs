#region Using Directives

using System.Linq;
using UnityEngine;

#endregion

namespace BeatSaberPlus_Multiplayer.Managers
{
    /// <summary>
    /// Patches to the menu environment
    /// </summary>
    public class MenuEnvironmentManager : CP_SDK.Unity.PersistentSingleton<MenuEnvironmentManager>
    {
        #region Variables

        /// <summary>
        /// Gets or sets the backup menu position
        /// </summary>
        private Vector3? m_BackupMenuPosition;

        /// <summary>
        /// Gets or sets the backup menu size
        /// </summary>
        private Vector3? m_BackupMenuSize;

        /// <summary>
        /// Gets if the environment is currently patched
        /// </summary>
        private bool m_IsEnvironmentPatched = false;

        /// <summary>
        /// Gets the playlist manager owner
        /// </summary>
        private Transform m_PlaylistManagerOwner;

        #endregion

        #region Behaviour Methodss

        /// <summary>
        /// On MonoBehaviour created
        /// </summary>
        private void Awake()
        {
            // Removing before adding keeps a single subscription if Awake runs again for this
            // instance.
            CP_SDK.ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
            CP_SDK.ChatPlexSDK.OnGenericSceneChange += ChatPlexSDK_OnGenericSceneChange;
        }

        /// <summary>
        /// On MonoBehaviour destroyed
        /// </summary>
        private void OnDestroy()
        {
            CP_SDK.ChatPlexSDK.OnGenericSceneChange -= ChatPlexSDK_OnGenericSceneChange;
        }

        /// <summary>
        /// Unity's update method
        /// </summary>
        private void Update()
        {
            if (m_IsEnvironmentPatched && m_PlaylistManagerOwner != null)
            {
                // Reapplied every frame while patched because other code can rescale this panel;
                // the exact float compare is enough since the value written is always the same
                // 0.02.
                if (m_PlaylistManagerOwner.localScale.x != 0.02f)
                    m_PlaylistManagerOwner.localScale = 0.02f * Vector3.one;
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// Patches the menu environment based on the default arg
        /// If false, the environment will be patched to fit the mod needs
        /// </summary>
        /// <param name="p_Default">Default environment?</param>
        public void PatchMenuEnvironment(bool p_Default)
        {
            GameObject l_MenuEnvironment = GameObject.Find("DefaultMenuEnvironment");
            // Outside the menu scene this object is absent and nothing is changed, including the
            // patched flag.
            if (!l_MenuEnvironment)
                return;

            // Disable notes and pile of notes
            Transform l_Notes = l_MenuEnvironment.transform.Find("Notes");
            if (l_Notes)
                l_Notes.gameObject.SetActive(p_Default);

            Transform l_PileOfNotes = l_MenuEnvironment.transform.Find("PileOfNotes");
            if (l_PileOfNotes)
                l_PileOfNotes.gameObject.SetActive(p_Default);

            Transform l_MenuFogRing = l_MenuEnvironment.transform.Find("MenuFogRing");
            if (l_MenuFogRing)
                l_MenuFogRing.gameObject.SetActive(p_Default);

            // Change screen system position
            HMUI.ScreenSystem l_ScreenSystem = Object.FindObjectsOfType<HMUI.ScreenSystem>()?.FirstOrDefault();
            if (l_ScreenSystem)
            {
                // Captured only on the first call that finds a screen system, so later calls never
                // overwrite the backup with the already shrunk layout. A default call made first
                // records the current values and writes them back unchanged.
                if (!m_BackupMenuPosition.HasValue)
                    m_BackupMenuPosition = l_ScreenSystem.transform.localPosition;

                if (!m_BackupMenuSize.HasValue)
                    m_BackupMenuSize = l_ScreenSystem.transform.localScale;

                l_ScreenSystem.transform.localPosition = p_Default ? m_BackupMenuPosition.Value : Constants.ScreenSystemPosition_Small;
                l_ScreenSystem.transform.localScale = p_Default ? m_BackupMenuSize.Value : Constants.ScreenSystemScale_Small;
            }

            // Change the playlist manager scale
            GameObject l_OwnerObject = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "PlaylistManagerFoldersView");
            if (l_OwnerObject)
            {
                // The parent is scaled, not the found object; its reference is kept for Update.
                m_PlaylistManagerOwner = l_OwnerObject.transform.parent;
                // Both branches set the same 0.02 scale, so restoring the default layout leaves
                // this panel at 0.02 rather than an earlier scale.
                m_PlaylistManagerOwner.localScale = p_Default ? 0.02f * Vector3.one : 0.02f * Vector3.one;
            }

            // Move menu song player to avoid overlay
            GameObject l_RalnoTorSongPlayer = Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(x => x.name == "RalnoTorSongPlayer");
            if (l_RalnoTorSongPlayer)
            {
                l_RalnoTorSongPlayer.transform.localPosition = p_Default ? Vector3.zero : new Vector3(0.0f, 7.5f, 0.0f);
            }

            // Set last, so Update starts enforcing the panel scale only after a non-default patch,
            // and stops after a restore.
            m_IsEnvironmentPatched = !p_Default;
        }

        #endregion

        #region Events

        /// <summary>
        /// On generic scene changed
        /// </summary>
        /// <param name="p_Scene">Scene</param>
        private void ChatPlexSDK_OnGenericSceneChange(CP_SDK.EGenericScene p_Scene)
        {
            // Deactivating the object also stops Update, so the scale enforcement only runs while
            // the menu scene is active.
            gameObject.SetActive(p_Scene == CP_SDK.EGenericScene.Menu);
        }

        #endregion
    }
}
