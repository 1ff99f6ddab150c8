/*
 * Client setting for whether the room is private. Init's p_IsLocked argument becomes Private, and
 * the payload is that single bool.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomSetPrivate : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomSetPrivate);
            }
        }

        [JsonProperty]
        internal bool Private;

        public CMsgRoomSetPrivate()
        {
            // Both new() and a default instance give false, a non-private room.
            Private             = false;
        }

        internal void Init(bool p_IsLocked)
        {
            Private             = p_IsLocked;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutBool(Private);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Private             = p_Reader.GetBool();
        }
    }
}
