/*
 * Server packet that relays one player's head and hand tracking to the room. It is tagged with the
 * player's LUID and a SyncedTime, and unlike the other packets here it is a class. The second
 * constructor builds it from the client's CMsgRoomPlayerIK by taking the three node states as they
 * are and converting the time. All five fields go on the wire in a fixed order.
 */
using CP_SDK_LiteNetLib.Utils;
using BeatSaberPlusMultiplayerServer.Network.Types;
using Newtonsoft.Json;
using System;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal class SMsgRoomPlayerIK : INetSerializable
    {
        [JsonProperty] internal UInt32 LUID;
        [JsonProperty] internal SyncedTime Time;
        [JsonProperty] internal NodeIKState Head;
        [JsonProperty] internal NodeIKState LeftHand;
        [JsonProperty] internal NodeIKState RightHand;

        /// <summary>
        /// Zeroes every field, so a fresh instance has LUID 0 and default time and node states
        /// until Deserialize fills it.
        /// </summary>
        public SMsgRoomPlayerIK()
        {
            this.LUID = 0;
            this.Time = default(SyncedTime);
            this.Head = default(NodeIKState);
            this.LeftHand = default(NodeIKState);
            this.RightHand = default(NodeIKState);
        }

        internal SMsgRoomPlayerIK(UInt32 p_LUID, ref CMsgRoomPlayerIK p_ClientIK)
        {
            this.LUID = p_LUID;
            // The time is not copied directly. It is rebuilt from the client time's ToLocaleTimeMS
            // value, so the relayed stamp comes from that conversion and not from the client's own
            // field.
            this.Time = new SyncedTime(p_ClientIK.Time.ToLocaleTimeMS());
            this.Head = p_ClientIK.Head;
            this.LeftHand = p_ClientIK.LeftHand;
            this.RightHand = p_ClientIK.RightHand;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            // The order is LUID, Time, Head, LeftHand, RightHand, and Deserialize reads in that
            // same order. Swapping any two lines here without swapping them there would shift
            // every later field.
            p_Writer.Put(this.LUID);
            p_Writer.Put(this.Time);
            p_Writer.Put(this.Head);
            p_Writer.Put(this.LeftHand);
            p_Writer.Put(this.RightHand);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.LUID = p_Reader.GetUInt();
            this.Time = p_Reader.Get<SyncedTime>();
            this.Head = p_Reader.Get<NodeIKState>();
            this.LeftHand = p_Reader.Get<NodeIKState>();
            this.RightHand = p_Reader.Get<NodeIKState>();
        }
    }
}
