/*
 * Reports the local player's score, accuracy, hit, miss and combo counts to NetworkManager during
 * multiplayer room levels, and holds the player in a pause until a shared start time.
 * Logic_OnLevelStarted resets the stats and starts Coroutine_PauseOnStart. That coroutine waits
 * for the game's controllers, hooks their score, combo, energy and note events, hides the restart
 * button and forces a pause. PauseController_didPauseEvent then hides the menu buttons, blocks
 * further pauses and runs Coroutine_ResumeCountdown, which counts down to MapStartTime, resumes
 * play and allows pauses again two seconds later. Logic_OnLevelEnded sends the final score,
 * unhooks the pause handlers and clears the cached controllers.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

using BeatSaberMarkupLanguage.Tags;

using BeatSaberPlus_Multiplayer.Network;
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_NoteTweaker.Patches;

using CP_SDK_BS.Game;

using IPA.Utilities;

using UnityEngine;
using Color = UnityEngine.Color;
using Vector3 = UnityEngine.Vector3;

using static GameplayModifiersModelSO;

namespace BeatSaberPlus_Multiplayer.Managers
{
    // The SDK's singleton, not the game's global one of the same name.
    using CP_SDK.Unity;
    /// <summary>
    /// In game manager
    /// </summary>
    public class GameplayManager : PersistentSingleton<GameplayManager>
    {
        /// <summary>
        /// Raised only for the duration of the forced Pause() call at level start, so code reading
        /// DoRegularFirstPause can tell that pause apart from others.
        /// </summary>
        private bool m_DoRegularFirstPause;
        /// <summary>
        /// Stays false from level start until two real-time seconds after the countdown resumes
        /// play.
        /// </summary>
        private bool m_AllowOtherPauses;
        /// <summary>
        /// Raised only while the countdown calls ContinueButtonPressed.
        /// </summary>
        private bool m_ForceNormalResume;

        internal bool DoRegularFirstPause   => m_DoRegularFirstPause;
        internal bool ForceNormalResume     => m_ForceNormalResume;
        internal bool AllowOtherPauses      => m_AllowOtherPauses;

        /// <summary>
        /// Compared with local DateTime.Now. When it is null or already in the past, the countdown
        /// resumes play without waiting. It is cleared at level end.
        /// </summary>
        internal DateTime? MapStartTime;

        /// <summary>
        /// Countdown label created under the pause menu's button parent and destroyed once play
        /// resumes.
        /// </summary>
        private GameObject  m_PauseText                 = null;
        private Coroutine   m_PauseOnStartCoroutine     = null;
        private Coroutine   m_CountdownCoroutine        = null;

        private PauseMenuManager    m_PauseMenuManager;
        private PauseController     m_PauseController;
        private AudioTimeSyncController m_AudioTimeSyncController;
        private ScoreController     m_ScoreController;
        private ComboController     m_ComboController;
        private GameEnergyCounter   m_GameEnergyCounter;

        /// <summary>
        /// These score fields are pushed to NetworkManager after every change and reset when a room
        /// level starts.
        /// </summary>
        private uint    m_Score = 0u;
        private float   m_Accuracy = 0f;
        private ushort  m_HitCount = 0;
        private ushort  m_MissCount = 0;
        private ushort  m_Combo = 0;
        private bool    m_Failed = false;
        /// <summary>
        /// Set at level end when the level ended through a restart.
        /// </summary>
        private bool    m_Deleted = false;
        private bool    m_InSong = false;

        /// <summary>
        /// Called when this instance shoud initialize
        /// </summary>
        internal void Awake()
        {
            // Both handlers are removed again in OnDestroy.
            Logic.OnLevelStarted    += Logic_OnLevelStarted;
            Logic.OnLevelEnded      += Logic_OnLevelEnded;
        }

        /// <summary>
        /// Called when this instance has been destroyed
        /// </summary>
        internal void OnDestroy()
        {
            Logic.OnLevelEnded  -= Logic_OnLevelEnded;
            Logic.OnLevelStarted-= Logic_OnLevelStarted;
            
            // Clearing the references after stopping keeps the null checks elsewhere accurate.
            if(m_PauseOnStartCoroutine != null)
            {
                StopCoroutine(m_PauseOnStartCoroutine);
                m_PauseOnStartCoroutine = null;
            }

            if(m_CountdownCoroutine != null)
            {
                StopCoroutine(m_CountdownCoroutine);
                m_CountdownCoroutine = null;
            }
        }

        #region Coroutines

        /// <summary>
        /// Called when the game should pause at level start
        /// </summary>
        /// <returns></returns>
        private IEnumerator Coroutine_PauseOnStart()
        {
            // Each wait polls every frame until an object of that type exists. The bool test on
            // the LastOrDefault result also treats destroyed objects as missing. The last object
            // returned is then cached.
            yield return new WaitUntil(() => Resources.FindObjectsOfTypeAll<AudioTimeSyncController>().LastOrDefault());
            yield return new WaitUntil(() => Resources.FindObjectsOfTypeAll<PauseMenuManager>().LastOrDefault());
            yield return new WaitUntil(() => Resources.FindObjectsOfTypeAll<PauseController>().LastOrDefault());
            m_AudioTimeSyncController   = Resources.FindObjectsOfTypeAll<AudioTimeSyncController>().LastOrDefault();
            m_PauseMenuManager          = Resources.FindObjectsOfTypeAll<PauseMenuManager>().LastOrDefault();
            m_PauseController           = Resources.FindObjectsOfTypeAll<PauseController>().LastOrDefault();

            yield return new WaitForEndOfFrame();

            // Waits until the song clock has moved past zero before looking up the score, combo
            // and energy components.
            yield return new WaitUntil(() => m_AudioTimeSyncController.songTime > 0f);
            m_ScoreController           = Resources.FindObjectsOfTypeAll<ScoreController>().LastOrDefault();
            m_ComboController           = Resources.FindObjectsOfTypeAll<ComboController>().LastOrDefault();
            m_GameEnergyCounter         = Resources.FindObjectsOfTypeAll<GameEnergyCounter>().LastOrDefault();

            // If any of these four is missing, the coroutine ends without hooking events or
            // pausing.
            if (m_PauseMenuManager == null || m_PauseController == null || m_AudioTimeSyncController == null || m_ScoreController == null)
                yield break;

            m_ScoreController.scoreDidChangeEvent       += ScoreController_scoreDidChangeEvent;
            m_ComboController.comboDidChangeEvent       += ComboController_comboDidChangeEvent;
            m_GameEnergyCounter.gameEnergyDidReach0Event+= GameEnergyCounter_gameEnergyDidReach0Event;

            var l_BeatmapObjectManager  = m_ScoreController._beatmapObjectManager;
            if(l_BeatmapObjectManager != null)
            {
                l_BeatmapObjectManager.noteWasCutEvent      += ScoreController_noteWasCutEvent;
                l_BeatmapObjectManager.noteWasMissedEvent   += ScoreController_noteWasMissedEvent;
            }

            // Hides the restart button through the pause menu's init data.
            var l_InitData = m_PauseMenuManager._initData;
            if (l_InitData != null)
                l_InitData.SetField("showRestartButton", false);
                    
            // When the controller is already paused the handler is called directly; otherwise
            // the handler is attached and Pause is forced with the first-pause flag raised.
            if (m_PauseController._paused != PauseController.PauseState.Unpaused)
                PauseController_didPauseEvent();
            else
            {
                // Removing the handler before adding it keeps exactly one subscription. The flag
                // is lowered right after Pause() returns, so it is true only inside that call.
                m_DoRegularFirstPause = true;
                m_PauseController.didPauseEvent -= PauseController_didPauseEvent;
                m_PauseController.didPauseEvent += PauseController_didPauseEvent;
                m_PauseController.Pause();
                m_DoRegularFirstPause = false;
            }
        }

        /// <summary>
        /// Called when the game should resume
        /// </summary>
        /// <returns></returns>
        private IEnumerator Coroutine_ResumeCountdown()
        {
            yield return new WaitForEndOfFrame();

            if(MapStartTime.HasValue)
            {
                if(m_PauseText)
                {
                    // When there is no label, or MapStartTime has already passed, the loop is
                    // skipped and play resumes at once.
                    if (MapStartTime > DateTime.Now)
                    {
                        // Remaining milliseconds, capped at 30 s. Example with the start 4.3 s
                        // away: the label shows 4, 3, 2 and 1 with one-second waits, then shows 1
                        // again during the final 300 ms wait, and the loop ends. The shown value
                        // never drops below 1.
                        int l_CurrentTimeToStart = Mathf.Min(30000, (int)(MapStartTime.Value - DateTime.Now).TotalMilliseconds);
                        TMPro.TextMeshProUGUI l_Text = m_PauseText.GetComponent<TMPro.TextMeshProUGUI>();

                        while (l_CurrentTimeToStart > 0)
                        {
                            l_Text.text = $"<color=red>Map starting in <color=yellow><b>{Math.Max(1000, l_CurrentTimeToStart) / 1000}</b>";
                            // Realtime waits ignore Time.timeScale, so they keep counting while
                            // gameplay is paused.
                            yield return new WaitForSecondsRealtime(Math.Min(l_CurrentTimeToStart, 1000) / 1000f);
                            l_CurrentTimeToStart = Mathf.Min(30000, (int)(MapStartTime.Value - DateTime.Now).TotalMilliseconds);
                        }
                    }
                }
            }

            yield return new WaitForEndOfFrame();

            // ForceNormalResume is true only during this call.
            m_ForceNormalResume = true;
            m_PauseMenuManager.ContinueButtonPressed();
            m_ForceNormalResume = false;

            if (m_PauseText)
            {
                DestroyImmediate(m_PauseText);
                m_PauseText = null;
            }

            // Further pauses stay blocked for two real-time seconds after play resumes.
            yield return new WaitForSecondsRealtime(2f);
            m_AllowOtherPauses = true;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Called when a level started
        /// </summary>
        /// <param name="p_Data"></param>
        private void Logic_OnLevelStarted(CP_SDK_BS.Game.LevelData p_Data)
        {
            // Replays, and levels started outside a room in Playing state, get no stat tracking
            // and no forced pause.
            if (p_Data.IsReplay)
                return;

            RoomData l_RoomData = NetworkManager.RoomData;
            if (l_RoomData == null || l_RoomData.State != ERoomState.Playing)
                return;

            m_Score     = 0u;
            // Accuracy starts at 1 before any note is scored.
            m_Accuracy  = 1f;
            m_HitCount  = 0;
            m_MissCount = 0;
            m_Combo     = 0;
            m_Failed    = false;
            m_Deleted   = false;

            NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);

            m_DoRegularFirstPause       = false;
            m_AllowOtherPauses          = false;
            m_ForceNormalResume         = false;
            m_InSong                    = true;
            m_PauseOnStartCoroutine     = StartCoroutine(Coroutine_PauseOnStart());
        }

        /// <summary>
        /// Called when a level ended
        /// </summary>
        /// <param name="p_Data">Completion data of the level</param>
        private void Logic_OnLevelEnded(CP_SDK_BS.Game.LevelCompletionData p_Data)
        {
            // Stops the pause and countdown coroutines started by this component. Their references
            // are cleared further down.
            StopAllCoroutines();

            // A restart marks the reported score as deleted.
            m_Deleted   = p_Data.Results.levelEndAction == LevelCompletionResults.LevelEndAction.Restart;
            m_InSong    = false;

            // The local copy is updated first, then the final values are sent to the room.
            NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
            NetworkManager.RoomPlayerScore(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);

            if (m_PauseOnStartCoroutine != null)
            {
                StopCoroutine(m_PauseOnStartCoroutine);
                m_PauseOnStartCoroutine = null;
            }

            if (m_CountdownCoroutine != null)
            {
                StopCoroutine(m_CountdownCoroutine);
                m_CountdownCoroutine = null;
            }

            // Restores the menu-button handler that PauseController_didPauseEvent detached.
            // Removing it first means it is never added twice.
            if (m_PauseController && m_PauseMenuManager)
            {
                m_PauseMenuManager.didPressMenuButtonEvent -= m_PauseController.HandlePauseMenuManagerDidPressMenuButton;
                m_PauseMenuManager.didPressMenuButtonEvent += m_PauseController.HandlePauseMenuManagerDidPressMenuButton;
            }

            if (m_PauseController)
            {
                m_PauseController.didPauseEvent     -= PauseController_didPauseEvent;
                m_PauseController.canPauseEvent     -= PauseController_canPauseEvent;
            }

            // These controllers are looked up again at the next level start.
            m_PauseMenuManager          = null;
            m_PauseController           = null;
            m_AudioTimeSyncController   = null;
            m_ScoreController           = null;
            m_ComboController           = null;
            MapStartTime                = null;

            // The NoteTweaker calls sit in their own method, which is reached only when
            // ModulePresence.NoteTweaker is set.
            if (ModulePresence.NoteTweaker)
                ResetNoteTweaker();
        }

        /// <summary>
        /// Resets NoteTweaker settings
        /// </summary>
        [MethodImpl(MethodImplOptions.NoOptimization)]
        private void ResetNoteTweaker()
        {
            // Exceptions from any of these four calls are swallowed so that none escape
            // Logic_OnLevelEnded.
            try
            {
                PGameNoteController.SetTemp(false, 1f);
                PBurstSliderGameNoteController.SetTemp(false, 1f);
                PBombNoteController.SetTemp(false, 1f);
                PColorNoteVisuals.SetBlockColorOverride(false, Color.red, Color.blue);
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Triggered when a note has been cut
        /// </summary>
        /// <param name="p_NoteController">Note controller associated with the note</param>
        /// <param name="p_NoteCutInfo">Cutting information</param>
        private void ScoreController_noteWasCutEvent(NoteController p_NoteController, in NoteCutInfo p_NoteCutInfo)
        {
            // A clean cut on a coloured note with normal scoring counts as a hit. A failed cut,
            // for any fail reason, on a coloured note whose scoring is not Ignore counts as a
            // miss. Notes with ColorType.None, and clean cuts with non-Normal scoring, are counted
            // in neither branch.
            if (p_NoteCutInfo.noteData.scoringType == NoteData.ScoringType.Normal && p_NoteCutInfo.failReason == NoteCutInfo.FailReason.None && p_NoteCutInfo.noteData.colorType != ColorType.None)
            {
                ++m_HitCount;
                NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
            }
            else if (p_NoteCutInfo.noteData.scoringType != NoteData.ScoringType.Ignore && p_NoteCutInfo.failReason != NoteCutInfo.FailReason.None && p_NoteCutInfo.noteData.colorType != ColorType.None)
            {
                ++m_MissCount;
                NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
            }
        }

        /// <summary>
        /// Triggered when a note has been missed
        /// </summary>
        /// <param name="p_Note">Note missed</param>
        private void ScoreController_noteWasMissedEvent(NoteController p_Note)
        {
            // A missed coloured note counts as a miss unless its scoring type is Ignore.
            if(p_Note.noteData.scoringType != NoteData.ScoringType.Ignore && p_Note.noteData.colorType != ColorType.None)
            {
                ++m_MissCount;
                NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
            }
        }

        /// <summary>
        /// Triggered when score changes
        /// </summary>
        /// <param name="p_RawScore">Raw score</param>
        /// <param name="p_Score">Adjusted score</param>
        private void ScoreController_scoreDidChangeEvent(int p_RawScore, int p_Score)
        {
            m_Score     = (uint)p_Score;
            // Ratio of the current score to the maximum possible so far: 9000 out of 10000 gives
            // 0.9.
            m_Accuracy  = (float)p_Score / m_ScoreController.immediateMaxPossibleMultipliedScore;
            NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
        }

        /// <summary>
        /// Triggered when combo changes
        /// </summary>
        /// <param name="p_Combo">New combo</param>
        private void ComboController_comboDidChangeEvent(int p_Combo)
        {
            // The cast keeps only the low 16 bits, so combos above 65535 wrap around.
            m_Combo = (ushort)p_Combo;
            NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
        }

        /// <summary>
        /// Triggered when player reached a zero on the game bar
        /// </summary>
        private void GameEnergyCounter_gameEnergyDidReach0Event()
        {
            // Stays true until the next room level start resets it.
            m_Failed = true;
            NetworkManager.Logic_LocalPlayerScore_Set(m_Score, m_Accuracy, m_HitCount, m_MissCount, m_Combo, m_Failed, m_Deleted);
        }

        /// <summary>
        /// Called when the game paused
        /// </summary>
        private void PauseController_didPauseEvent()
        {
            // The handler detaches itself, so it reacts only to the first pause. The resume
            // handler is attached once, using remove-then-add.
            m_PauseController.didPauseEvent -= PauseController_didPauseEvent;
            m_PauseController.didResumeEvent-= PauseController_didResumeEvent;
            m_PauseController.didResumeEvent+= PauseController_didResumeEvent;

            // All three buttons stay hidden until the resume handler shows the back and continue
            // buttons again.
            m_PauseMenuManager._backButton?.gameObject?.SetActive(false);
            m_PauseMenuManager._restartButton?.gameObject?.SetActive(false);
            m_PauseMenuManager._continueButton?.gameObject?.SetActive(false);
            // Detaching the controller's menu-button handler leaves the menu button with no
            // pause-controller action until level end adds the handler back.
            m_PauseMenuManager.didPressMenuButtonEvent -= m_PauseController.HandlePauseMenuManagerDidPressMenuButton;
            m_PauseMenuManager.didPressMenuButtonEvent -= m_PauseController.HandlePauseMenuManagerDidPressMenuButton;

            var l_Parent = m_PauseMenuManager._backButton?.gameObject?.transform?.parent;
            // The explicit null test together with the Unity bool test skips parents that are
            // missing as well as parents that have been destroyed.
            if (l_Parent != null && l_Parent)
            {
                // An existing label is reused rather than created again.
                if (m_PauseText == null || !m_PauseText)
                {
                    m_PauseText = new TextTag().CreateObject(l_Parent);
                    m_PauseText.transform.localPosition = new Vector3(38f, -45f, 0f);
                    m_PauseText.GetComponent<TMPro.TextMeshProUGUI>().fontSize = 6f;
                    // The "?" placeholder stays until the countdown writes the seconds.
                    m_PauseText.GetComponent<TMPro.TextMeshProUGUI>().text = $"<color=red>Map starting in <color=yellow><b>?</b>";
                }
            }

            // Blocks every later pause request by answering false. The handler is removed at level
            // end.
            m_PauseController.canPauseEvent -= PauseController_canPauseEvent;
            m_PauseController.canPauseEvent += PauseController_canPauseEvent;
            m_CountdownCoroutine = StartCoroutine(Coroutine_ResumeCountdown());
        }

        /// <summary>
        /// Called when the game resumed
        /// </summary>
        private void PauseController_didResumeEvent()
        {
            // Runs once: it detaches itself, restores the back and continue buttons, and keeps
            // restart hidden.
            m_PauseController.didResumeEvent -= PauseController_didResumeEvent;

            m_PauseMenuManager._backButton?.gameObject?.SetActive(true);
            m_PauseMenuManager._restartButton?.gameObject?.SetActive(false);
            m_PauseMenuManager._continueButton?.gameObject?.SetActive(true);
        }

        /// <summary>
        /// Called when the game wants to pause
        /// </summary>
        /// <param name="p_Action"></param>
        private void PauseController_canPauseEvent(System.Action<bool> p_Action) => p_Action?.Invoke(false);

        #endregion
    }
}
