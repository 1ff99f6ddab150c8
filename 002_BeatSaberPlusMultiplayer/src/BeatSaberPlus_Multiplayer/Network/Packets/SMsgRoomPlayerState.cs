/*
 * Carries one player's IsReady and Spectate flags, an EPlayerState with a float progress value,
 * and a list of string pairs. The fixed part is 11 bytes: LUID (4 bytes), IsReady and Spectate (1
 * byte each), State as one byte, and StateProgress (4 bytes). After it come a one-byte pair count
 * and then each pair as two length-prefixed UTF-8 strings.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;

    using System.Collections.Generic;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    public struct SMsgRoomPlayerState : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerState; }
        }

        [JsonProperty]
        internal uint                           LUID;
        [JsonProperty]
        internal bool                           IsReady;
        [JsonProperty]
        internal bool                           Spectate;
        [JsonProperty]
        internal EPlayerState                   State;
        [JsonProperty]
        internal float                          StateProgress;
        [JsonProperty]
        internal List<(string, string)>         LiveChannels;

        public SMsgRoomPlayerState()
        {
            LUID                = 0;
            IsReady             = false;
            Spectate            = false;
            State               = EPlayerState.None;
            StateProgress       = 0.0f;
            LiveChannels        = new List<(string, string)>();
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.PutBool(IsReady);
            p_Writer.PutBool(Spectate);
            // The enum travels as its value cast to one byte, and Deserialize casts that byte back
            // to the enum.
            p_Writer.PutUInt8((byte)State);
            p_Writer.PutFloat(StateProgress);

            // Example: the single pair ("a", "bc") adds 1 count byte plus 4+1 and 4+2 string
            // bytes, 12 bytes after the fixed 11, for 23 in all.
            p_Writer.PutUInt8((byte)LiveChannels?.Count);
            for (int l_I = 0; l_I < LiveChannels.Count; l_I++)
            {
                p_Writer.Put(LiveChannels[l_I].Item1);
                p_Writer.Put(LiveChannels[l_I].Item2);
            }
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            LUID            = p_Reader.GetUInt32();
            IsReady         = p_Reader.GetBool();
            Spectate        = p_Reader.GetBool();
            State           = (EPlayerState)p_Reader.GetUInt8();
            StateProgress   = p_Reader.GetFloat();

            // Clearing the constructor's list before refilling it keeps entries from an earlier
            // read out of this packet. The list must already exist for this to work.
            LiveChannels.Clear();
            byte l_LiveChannelCount = p_Reader.GetUInt8();
            // C# evaluates tuple elements left to right, so the first string read becomes Item1,
            // matching the order in which Serialize writes them.
            for (int l_I = 0; l_I < l_LiveChannelCount; l_I++)
                LiveChannels.Add((p_Reader.GetString(), p_Reader.GetString()));
        }
    }
}
