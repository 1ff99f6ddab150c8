/*
 * Holds one IK solver node's position and rotation for network messages. Serialize writes the
 * position and then the rotation, Deserialize reads them in that same order, and JSON uses the two
 * field names.
 */
namespace BeatSaberPlus_Multiplayer.Network.Types
{
    /// <summary>
    /// Serializable VRIKSolver NodeState
    /// </summary>
    struct NodeIKState : BNet.ISerializable
    {
        /// <summary>
        /// Solver Node Position
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        internal Vector3 Position;
        /// <summary>
        /// Solver Node Rotation
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        internal Quaternion Rotation;

        /// <summary>
        /// Leaves both fields at the default value of their types.
        /// </summary>
        public NodeIKState()
        { 
            Position = default(Vector3);
            Rotation = default(Quaternion);
        }

        internal NodeIKState(Vector3 p_Position, Quaternion p_Rotation)
        {
            Position = p_Position;
            Rotation = p_Rotation;
        }

        public void Serialize(BNet.BinaryWritter p_Writer)
        {
            // Both fields are passed by ref, and this order must match Deserialize.
            p_Writer.Put(ref Position);
            p_Writer.Put(ref Rotation);
        }

        public void Deserialize(BNet.BinaryReader p_Reader)
        {
            p_Reader.Get(ref Position);
            p_Reader.Get(ref Rotation);
        }
    }
}
