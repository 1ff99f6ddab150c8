/*
 * Server packet that announces the room's current ERoomState and a SyncedTime for that state. The
 * state is narrowed to one byte and then the time is written through the generic Put, and
 * Deserialize reads the same two values back in that order.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomState : INetSerializable
    {
        [JsonProperty] internal ERoomState		State;
        [JsonProperty] internal SyncedTime		StateTime;

        /// <summary>
        /// The default state is SelectingSong with a default time, so a fresh packet describes song
        /// selection.
        /// </summary>
        public SMsgRoomState()
        {
            this.State = ERoomState.SelectingSong;
            this.StateTime = default(SyncedTime);
        }

        internal SMsgRoomState(ERoomState p_State, SyncedTime p_StateTime)
        {
            this.State = p_State;
            this.StateTime = p_StateTime;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            // The enum is sent as a byte, so only ERoomState values from 0 to 255 go through
            // unchanged.
            p_Writer.Put((byte)this.State);
            p_Writer.Put(this.StateTime);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            // Casts the byte straight back to ERoomState, so the client and server must agree on
            // the enum's numbering.
            this.State = (ERoomState)p_Reader.GetByte();
            this.StateTime = p_Reader.Get<SyncedTime>();
        }
    }
}
