/*
 * Server packet that relays one player's status in a room: LUID, ready flag, spectate flag, an
 * EPlayerState with a float progress, and a list of string pairs. The scalar fields go first in a
 * fixed order, and the enum is narrowed to one byte. The list follows as a one-byte count and then
 * two strings per entry. Both Serialize and Deserialize turn a null list into an empty one before
 * they use it.
 */
using System;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;
using System.Collections.Generic;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    public struct SMsgRoomPlayerState : INetSerializable
    {
        [JsonProperty] internal UInt32					LUID;
		[JsonProperty] internal bool					IsReady;
		[JsonProperty] internal bool					Spectate;
        [JsonProperty] internal EPlayerState			State;
        [JsonProperty] internal float					StateProgress;
        /// <summary>
        /// A list of string pairs. Each entry is sent as Item1 and then Item2.
        /// </summary>
        [JsonProperty] internal List<(string, string)>  LiveChannels;

        public SMsgRoomPlayerState()
        {
            this.LUID = 0;
            this.IsReady = false;
            this.Spectate = false;
            this.State = EPlayerState.None;
            this.StateProgress = 0;
            this.LiveChannels = new List<(string, string)>();
        }

        /// <summary>
        /// Copies the entries of p_LiveChannels into a new list rather than keeping the caller's
        /// list, and a null argument gives an empty list.
        /// </summary>
        internal SMsgRoomPlayerState(UInt32 p_LUID, bool p_IsReady, bool p_Spectate, EPlayerState p_State, float p_StateProgress, List<(string, string)> p_LiveChannels)
        {
            this.LUID = p_LUID;
            this.IsReady = p_IsReady;
			this.Spectate = p_Spectate;
            this.State = p_State;
            this.StateProgress = p_StateProgress;
            this.LiveChannels = new List<(string, string)>();
            if (p_LiveChannels != null)
            {
                this.LiveChannels.AddRange(p_LiveChannels);
            }
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.LUID);
            p_Writer.Put(this.IsReady);
			p_Writer.Put(this.Spectate);
            // The state is sent as a single byte, so only EPlayerState values from 0 to 255 go
            // through unchanged, and Deserialize casts that byte back.
            p_Writer.Put((byte)this.State);
            p_Writer.Put(this.StateProgress);

            // Replaces a null list with an empty one so the Count below can be read. On this
            // struct that also changes the instance being serialized.
            if (LiveChannels == null)
            {
                LiveChannels = new List<(string, string)>();
            }

            // The entry count is narrowed to one byte. Example: channels [("a","b"),("c","d")]
            // write 2, then "a","b","c","d".
            p_Writer.Put((byte)this.LiveChannels.Count);
            if (LiveChannels != null)
            {
                for (UInt32 l_i = 0; l_i < LiveChannels.Count; ++l_i)
                {
                    p_Writer.Put(LiveChannels[(int)l_i].Item1);
                    p_Writer.Put(LiveChannels[(int)l_i].Item2);
                }
            }
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.LUID = p_Reader.GetUInt();
            this.IsReady = p_Reader.GetBool();
			this.Spectate = p_Reader.GetBool();
            this.State = (EPlayerState)p_Reader.GetByte();
            this.StateProgress = p_Reader.GetFloat();

            // Makes sure a list exists so that Clear and Add below have one to work on.
            if (LiveChannels == null)
            {
                LiveChannels = new List<(string, string)>();
            }

            // Reads the one-byte count and clears the list, then reads two strings per entry, so
            // the list holds only this packet's pairs.
            byte l_Count = p_Reader.GetByte();
            LiveChannels.Clear();
            for (byte l_i = 0; l_i < l_Count; ++l_i)
            {
                LiveChannels.Add((p_Reader.GetString(), p_Reader.GetString()));
            }
        }
    }
}
