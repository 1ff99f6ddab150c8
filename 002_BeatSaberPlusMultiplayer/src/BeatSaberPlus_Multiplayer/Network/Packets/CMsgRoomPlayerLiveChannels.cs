/*
 * List of a player's live channels, each a display text paired with a URL. Init copies entries
 * into the packet's own list. Serialize writes a one-byte count followed by two strings per entry,
 * and Deserialize rebuilds the list in place from that layout.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BeatSaberPlus_Multiplayer.Network.BNet;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerLiveChannels : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerLiveChannels);
            }
        }

        [JsonProperty]
        internal List<(string Display, string URL)> LiveChannels;

        public CMsgRoomPlayerLiveChannels()
        {
            LiveChannels       = new List<(string Display, string URL)>();
        }

        internal void Init(List<(string Display, string URL)> p_LiveChannels)
        {
            LiveChannels.Clear();

            // A null or empty argument leaves the list empty: null?.Count yields null, and null >
            // 0 is false.
            if (p_LiveChannels?.Count > 0)
                LiveChannels.AddRange(p_LiveChannels);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt8((byte)LiveChannels?.Count);

            for (int i = 0; i < LiveChannels.Count; ++i)
            {
                p_Writer.Put(LiveChannels[i].Display);
                p_Writer.Put(LiveChannels[i].URL);
            }
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            // Clearing first keeps entries from an earlier message out of the rebuilt list.
            LiveChannels.Clear();

            byte l_LiveChannelCount = p_Reader.GetUInt8();

            for (int i = 0; i < l_LiveChannelCount; ++i)
                LiveChannels.Add((p_Reader.GetString(), p_Reader.GetString()));
        }
    }
}
