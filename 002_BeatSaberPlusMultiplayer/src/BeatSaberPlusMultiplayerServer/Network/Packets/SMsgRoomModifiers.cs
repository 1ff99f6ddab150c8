/*
 * Server packet that broadcasts the room's Modifiers value. It is written with the writer's
 * generic Put and read back with Get<Modifiers>, so the Modifiers type decides the layout.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;
using BeatSaberPlusMultiplayerServer.Network.Types;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    internal struct SMsgRoomModifiers : INetSerializable
    {
        [JsonProperty] internal Modifiers Modifiers;

        public SMsgRoomModifiers()
        {
            this.Modifiers = default(Modifiers);
        }

        /// <summary>
        /// Takes the Modifiers by ref and assigns it to the field.
        /// </summary>
        internal SMsgRoomModifiers(ref Modifiers p_Modifiers)
        {
            this.Modifiers = p_Modifiers;
        }

        /// <summary>
        /// This single Modifiers value is the packet's only payload, so the reader takes nothing
        /// before or after it.
        /// </summary>
        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.Modifiers);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.Modifiers = p_Reader.Get<Modifiers>();
        }
    }
}
