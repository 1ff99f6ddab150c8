/*
 * Pose message for a room player: a synced timestamp plus head, left-hand and right-hand IK node
 * states. Init builds the SyncedTime from a millisecond value and stores the three node states.
 * Serialize writes the four parts, and Deserialize fills them back into the existing fields.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerIK : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerIK);
            }
        }

        [JsonProperty]
        internal SyncedTime     Time;
        [JsonProperty]
        internal NodeIKState    Head;
        [JsonProperty]
        internal NodeIKState    LeftHand;
        [JsonProperty]
        internal NodeIKState    RightHand;

        public CMsgRoomPlayerIK()
        {
            Time                = new SyncedTime();
            Head                = new NodeIKState();
            LeftHand            = new NodeIKState();
            RightHand           = new NodeIKState();
        }

        internal void Init(long p_TimeMS, NodeIKState p_Head, NodeIKState p_LeftHand, NodeIKState p_RightHand)
        {
            // The millisecond time is wrapped in a SyncedTime here, so callers pass a plain long.
            Time                = new SyncedTime(p_TimeMS);
            Head                = p_Head;
            LeftHand            = p_LeftHand;
            RightHand           = p_RightHand;
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            // The write order Time, Head, LeftHand, RightHand is the wire layout. Deserialize must
            // read in the same order, or each part would get another part's bytes.
            p_Writer.Put(ref Time);
            p_Writer.Put(ref Head);
            p_Writer.Put(ref LeftHand);
            p_Writer.Put(ref RightHand);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            p_Reader.Get(ref Time);
            p_Reader.Get(ref Head);
            p_Reader.Get(ref LeftHand);
            p_Reader.Get(ref RightHand);
        }
    }
}
