/*
 * Carries a SyncedTime and three NodeIKState values (Head, LeftHand, RightHand) for the player
 * identified by LUID. Serialize writes LUID as four bytes and then hands Time, Head, LeftHand and
 * RightHand to their own Serialize methods in that order. Deserialize reads them back in the same
 * order, filling the fields in place through the ref overloads.
 */
namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    using Newtonsoft.Json;
    using BeatSaberPlus_Multiplayer.Network.Types;

    using BinaryReader = BeatSaberPlus_Multiplayer.Network.BNet.BinaryReader;
    using BinaryWritter = BeatSaberPlus_Multiplayer.Network.BNet.BinaryWritter;

    internal struct SMsgRoomPlayerIK : BeatSaberPlus_Multiplayer.Network.BNet.IPacket
    {
        public EOpcode _OPCODE
        {
            get { return EOpcode.SMsgRoomPlayerIK; }
        }

        /// <summary>
        /// JsonProperty makes Newtonsoft.Json include these non-public fields when the packet is
        /// converted to JSON.
        /// </summary>
        [JsonProperty]
        internal uint         LUID;
        [JsonProperty]
        internal SyncedTime   Time;
        [JsonProperty]
        internal NodeIKState  Head;
        [JsonProperty]
        internal NodeIKState  LeftHand;
        [JsonProperty]
        internal NodeIKState  RightHand;

        public SMsgRoomPlayerIK()
        {
            LUID = 0;
            Time = default(SyncedTime);
            Head = default(NodeIKState);
            LeftHand = default(NodeIKState);
            RightHand = default(NodeIKState);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.PutUInt32(LUID);
            p_Writer.Put(ref Time);
            p_Writer.Put(ref Head);
            p_Writer.Put(ref LeftHand);
            p_Writer.Put(ref RightHand);
        }

        /// <summary>
        /// The order must mirror Serialize exactly; swapping two lines would feed one node's bytes
        /// into another.
        /// </summary>
        public void Deserialize(BinaryReader p_Reader)
        {
            LUID = p_Reader.GetUInt32();
            p_Reader.Get(ref Time);
            p_Reader.Get(ref Head);
            p_Reader.Get(ref LeftHand);
            p_Reader.Get(ref RightHand);
        }
    }
}
