/*
 * Shows the multiplayer room scoreboard as one scrolling list of text cells and keeps it in step
 * with the NetworkManager. Each frame outside the Playing scene, it drains the add and remove
 * queues that NetworkManager fills, drops entries whose player can no longer be found, and
 * re-sorts by rank when flagged. A local copy of the items mirrors what the list holds, and the
 * pruning pass walks that copy.
 */
using System.Collections.Generic;
using UnityEngine.UI;

using CP_SDK;
using CP_SDK.XUI;
using CP_SDK.UI.Data;

using CP_SDK_BS.UI;

using BeatSaberPlus_Multiplayer.UI.Data;
using BeatSaberPlus_Multiplayer.Network;

namespace BeatSaberPlus_Multiplayer.UI
{
    internal class MultiplayerPRoomScoreBoard : ViewController<MultiplayerPRoomScoreBoard>
    {
        /// <summary>
        /// Set by Bind when the view is built; Update works through its Element.
        /// </summary>
        private XUIVVList m_List = null;

        protected override void OnViewCreation()
        {
            Templates.FullRectLayout(
                Templates.TitleBar("ScoreBoard"),
                XUIHLayout.Make(
                    XUIVVList.Make()
                    .SetListCellPrefab(ListCellPrefabs<TextListCell>.Get())
                    .Bind(ref m_List)
                ).SetHeight(55).SetSpacing(0).SetPadding(0).SetBackground().OnReady(x=>x.CSizeFitter.horizontalFit = x.CSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained).OnReady(x => x.HOrVLayoutGroup.childForceExpandWidth = true).OnReady(x => x.HOrVLayoutGroup.childForceExpandHeight = true)
            ).SetBackground(true, null, true).
            BuildUI(transform);
        }

        /// <summary>
        /// Mirrors the list contents; the 50 only preallocates capacity and is not a limit.
        /// </summary>
        private List<ScoreBoardListItem> m_AllItems = new List<ScoreBoardListItem>(50);
        private void Update()
        {
            // During gameplay all list work is skipped, so queued changes and both flags stay
            // pending until the scene changes.
            if (ChatPlexSDK.ActiveGenericScene == EGenericScene.Playing) return;

            if (NetworkManager.ScoreBoard_NeedUIRefresh)
            {
                while (NetworkManager.ScoreBoard_ToAdd.TryDequeue(out var item))
                {
                    // The list and the tracked copy hold each item only once, so an item queued
                    // twice is not added twice.
                    if (m_AllItems.Contains(item)) continue;
                    m_List.Element.AddListItem(item);
                    m_AllItems.Add(item);
                }
                while (NetworkManager.ScoreBoard_ToRemove.TryDequeue(out var item))
                {
                    m_List.Element.RemoveListItem(item);
                    m_AllItems.Remove(item);
                }

                NetworkManager.ScoreBoard_NeedUIRefresh = false;

                var count = m_AllItems.Count;
                // After RemoveAt, i and count both step back so the item shifted into slot i is
                // checked next; removing index 2 of 5 leaves 4 items and rechecks index 2.
                for (int i = 0; i < count; ++i)
                    if (!NetworkManager.TryGetPlayer(m_AllItems[i].PlayerLUID, out var _))
                    {
                        m_List.Element.RemoveListItem(m_AllItems[i]);
                        m_AllItems.RemoveAt(i);
                        --i;
                        --count;
                    }
            }

            if (NetworkManager.ScoreBoard_NeedUISort)
            {
                // Sorts ascending, so lower Rank values appear first; the casts expect every list
                // item to be a ScoreBoardListItem.
                m_List.Element.SortListItems((x, y) => { return ((ScoreBoardListItem)x).Rank.CompareTo(((ScoreBoardListItem)y).Rank); });
                NetworkManager.ScoreBoard_NeedUISort = false;
            }
        }
    }
}
