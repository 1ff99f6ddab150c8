/*
 * Carries one player's tracking snapshot: a synced timestamp and the states of head, left hand and
 * right hand, written and read in that order.
 */
using BeatSaberPlusMultiplayerServer.Network.Types;
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct CMsgRoomPlayerIK : INetSerializable
    {
        [JsonProperty]
        internal SyncedTime Time;
        [JsonProperty]
        internal NodeIKState Head;
        [JsonProperty]
        internal NodeIKState LeftHand;
        [JsonProperty]
        internal NodeIKState RightHand;

        public CMsgRoomPlayerIK()
        {
            Time = default(SyncedTime);
            Head = default(NodeIKState);
            LeftHand = default(NodeIKState);
            RightHand = default(NodeIKState);
        }

        /// <summary>
        /// Wraps p_TimeMS in a SyncedTime so that serializing also stamps the send time, which the
        /// receiver uses to account for transit delay.
        /// </summary>
        internal CMsgRoomPlayerIK( long p_TimeMS, NodeIKState p_Head, NodeIKState p_LeftHand, NodeIKState p_RightHand )
        {
            Time = new SyncedTime(p_TimeMS);
            Head = p_Head;
            LeftHand = p_LeftHand;
            RightHand = p_RightHand;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put( Time );
            p_Writer.Put( Head );
            p_Writer.Put( LeftHand );
            p_Writer.Put( RightHand );
        }

        /// <summary>
        /// Fields must be read in the same order Serialize wrote them; swapping two Get calls would
        /// mix up the nodes.
        /// </summary>
        public void Deserialize(NetDataReader p_Reader)
        {
            Time = p_Reader.Get<SyncedTime>();
            Head = p_Reader.Get<NodeIKState>( );
            LeftHand = p_Reader.Get<NodeIKState>( );
            RightHand = p_Reader.Get<NodeIKState>( );
        }
    }
}
