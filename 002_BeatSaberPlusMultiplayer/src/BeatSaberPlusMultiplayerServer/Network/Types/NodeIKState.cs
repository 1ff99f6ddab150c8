/*
 * Carries a position and rotation pair for one tracked node. It writes them to the network as
 * Position followed by Rotation, the order in which Deserialize reads them back.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Types
{
    internal struct NodeIKState : INetSerializable
    {
        [JsonProperty]
        internal Vector3 Position;

        [JsonProperty]
        internal Quaternion Rotation;

        /// <summary>
        /// Sets both values to their defaults, so new NodeIKState() starts with all-zero fields.
        /// </summary>
        public NodeIKState()
        {
            Position = default(Vector3);
            Rotation = default(Quaternion);
        }

        internal NodeIKState(Vector3 p_Position,Quaternion p_Rotation)
        {
            Position = p_Position;
            Rotation = p_Rotation;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(Position);
            p_Writer.Put(Rotation);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            Position = p_Reader.Get<Vector3>();
            Rotation = p_Reader.Get<Quaternion>();
        }
    }
}
