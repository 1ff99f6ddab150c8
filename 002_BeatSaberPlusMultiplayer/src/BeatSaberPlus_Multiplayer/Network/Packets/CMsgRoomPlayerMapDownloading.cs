/*
 * Reports a room player's map download progress as one float. Init stores it, Serialize writes it
 * with PutFloat and Deserialize reads it back with GetFloat.
 */
using System;
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerMapDownloading : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerMapDownloading);
            }
        }

        [JsonProperty]
        internal float Progress;

        public CMsgRoomPlayerMapDownloading()
        {
            Progress            = 0.0f;
        }

        internal void Init(float p_Progress)
        {
            // No range check is done here, so the value goes out exactly as the caller passes it.
            Progress            = p_Progress;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutFloat(Progress);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            Progress            = p_Reader.GetFloat();
        }
    }
}
