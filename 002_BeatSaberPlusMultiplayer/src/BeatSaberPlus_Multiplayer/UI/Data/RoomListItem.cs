/*
 * Lists the load balancer's public rooms. Each RoomListItem holds one Room and writes its name,
 * code and player count into the RoomListCell that shows it.
 */
using BeatSaberPlus_Multiplayer.Models.LoadBalancer;
using CP_SDK.UI;
using CP_SDK.UI.Components;
using CP_SDK.UI.Data;
using UnityEngine;

namespace BeatSaberPlus_Multiplayer.UI.Data
{
    /// <summary>
    /// One public room of the room list.
    /// </summary>
    internal class RoomListItem : IListItem
    {
        internal Room RoomEntry { get; }

        internal RoomListItem(Room p_Room)
        {
            RoomEntry = p_Room;
        }

        public override void OnShow()
        {
            // For example, a room named Test with code AB12 and 3 of 8 players reads "Test AB12
            // (3/8)", with the name in bold.
            if (Cell is RoomListCell l_Cell)
                l_Cell.Text.SetText($"<b>{RoomEntry.name}</b> {RoomEntry.code} ({RoomEntry.players}/{RoomEntry.maxPlayers})");
        }
    }

    /// <summary>
    /// A room list row: the room's name, code and players.
    /// </summary>
    internal class RoomListCell : IListCell
    {
        internal CText Text;

        public override void Build()
        {
            // Build does its work once per cell: once RTransform exists, the text has already been
            // made.
            if (RTransform)
                return;

            base.Build();
            Text = UISystem.TextFactory.Create("Text", RTransform);
        }

        public override float GetCellHeight() => 5f;

        protected override IListCell AddSelfComponent(GameObject p_Target) => p_Target.GetComponent<RoomListCell>() ?? p_Target.AddComponent<RoomListCell>();
    }
}
