/*
 * Builds one player row of a list, with a bold name on the left 40% of the width, a status button
 * filling most of the rest and a fixed-width context button pinned near the right edge. Clicks on
 * either button go to the row's bound item, when it is a PlayerListItem.
 */
using BeatSaberPlus_Multiplayer.Network.Types;
using BeatSaberPlus_Multiplayer.UI.Data;
using CP_SDK.Unity;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BeatSaberPlus_Multiplayer.UI.Data
{
    public class PlayerListCell : IListCell
    {
        public CText                                Name;
        public CSecondaryButton                     Status;
        public CSecondaryButton                     Context;

        /*
         * Build UI part
         * 
         */
        public override void Build()
        {
            // A non-null RTransform is taken to mean the row is already built, so building again
            // never adds duplicate children.
            if (RTransform)
                return;
            
            base.Build();
            SetSelectable(false);

            // Borders are fractions of the cell: with a height of 10, a 0.1 border insets each
            // child 1 unit from top and bottom, and 0.01 insets the outer sides by 1% of the
            // width.
            float l_BorderY         = 0.1f;
            float l_BorderX         = 0.01f;
            
            #region Name
            Name = UISystem.TextFactory.Create("Name", RTransform);
            Name.SetAlign(TextAlignmentOptions.CaplineLeft);
            Name.SetOverflowMode(TextOverflowModes.Ellipsis);
            Name.SetMargins(1f, 0f, 1f, 0f);
            Name.SetStyle(FontStyles.Bold);
            Name.SetFontSizes(4f, 2.75f);
            
            Name.RTransform.anchorMin = new Vector2(0f + l_BorderX, 0f + l_BorderY);
            // The name stretches between the anchors: from 1% to 40% of the width, and from 10% to
            // 90% of the height.
            Name.RTransform.anchorMax = new Vector2(0.4f, 1f - l_BorderY);
            Name.RTransform.pivot = new Vector2(0.5f, 0.5f);
            Name.RTransform.sizeDelta = new Vector2(0f, 0f);
            Name.RTransform.anchoredPosition = new Vector2(0f, 0f);
            #endregion

            #region Status
            Status = UISystem.SecondaryButtonFactory.Create("Status", RTransform);
            Status.CSizeFitter.enabled = false;
            Status.TextC.SetAlign(TextAlignmentOptions.MidlineLeft);
            Status.SetOverflowMode(TextOverflowModes.Ellipsis);
            Status.OnClick(OnStatusButton, true);
            
            // The status button starts at the 40% mark where the name ends, and its left pivot
            // keeps its left edge fixed there.
            Status.RTransform.anchorMin = new Vector2(0.4f, 0f + l_BorderY);
            Status.RTransform.anchorMax = new Vector2(1f, 1f - l_BorderY);
            Status.RTransform.pivot = new Vector2(0f, 0.5f);
            // A width delta of -12 makes the button 12 units narrower than its anchored span, so
            // its right edge stops 12 units short of the row's right edge and leaves room for the
            // 10-unit context button.
            Status.RTransform.sizeDelta = new Vector2(-12f, 0f);
            Status.RTransform.anchoredPosition = new Vector2(0f, 0f);
            #endregion

            #region Context
            Context = UISystem.SecondaryButtonFactory.Create("Context", RTransform);
            Context.CSizeFitter.enabled = false;
            Context.SetText("👥");
            Context.OnClick(OnContextPanelButton, true);
            
            // Both horizontal anchors sit at 99%, and with a right pivot the button's fixed
            // 10-unit width extends leftward from that point.
            Context.RTransform.anchorMin = new Vector2(1f - l_BorderX, 0f + l_BorderY);
            Context.RTransform.anchorMax = new Vector2(1f - l_BorderX, 1f - l_BorderY);
            Context.RTransform.pivot = new Vector2(1f, 0.5f);
            Context.RTransform.sizeDelta = new Vector2(10f, 0f);
            Context.RTransform.anchoredPosition = new Vector2(0f, 0f);
            #endregion
        }

        /*
         * Get this cell height
         * 
         */
        public override float GetCellHeight()
        {
            // The fixed height of 10 is the reference for the fractional borders in Build.
            return 10f;
        }

        /*
         * Internal cell add self generic type component
         * 
         * @param GameObject p_Target: Target GameObject 
         */
        protected override IListCell AddSelfComponent(GameObject p_Target)
        {
            // An existing PlayerListCell on the target is reused, so a second one is never added.
            return p_Target.GetComponent<PlayerListCell>() ?? p_Target.AddComponent<PlayerListCell>();
        }

        /*
         * On status button click
         * 
         */
        private void OnStatusButton()
        {
            (ListItem as PlayerListItem)?.OnStatusButton();
        }

        /*
         * On context button click
         * 
         */
        private void OnContextPanelButton()
        {
            (ListItem as PlayerListItem)?.OnContextPanelButton();
        }
    }
}
