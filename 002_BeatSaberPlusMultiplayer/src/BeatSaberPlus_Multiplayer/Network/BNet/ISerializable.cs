namespace BeatSaberPlus_Multiplayer.Network.BNet
{
    /// <summary>
    /// A value that writes itself to and reads itself from the binary stream.
    /// </summary>
    public interface ISerializable
    {
        void Serialize(BinaryWritter p_Writer);
        void Deserialize(BinaryReader p_Reader);
    }

    /// <summary>
    /// A packet: a serializable value with its opcode.
    /// </summary>
    public interface IPacket : ISerializable
    {
        EOpcode _OPCODE { get; }
    }
}
