/*
 * Client packet that carries one FreeModifiers flag for a room. Serialize writes the flag as a
 * single bool and Deserialize reads one bool back, so the two methods must stay matched field for
 * field.
 */
using CP_SDK_LiteNetLib.Utils;
using Newtonsoft.Json;

namespace BeatSaberPlusMultiplayerServer.Network.Packets
{
    struct CMsgRoomSetFreeModifiers : INetSerializable
    {
        [JsonProperty] internal bool FreeModifiers;

        public CMsgRoomSetFreeModifiers()
        {
            this.FreeModifiers = false;
        }

        /// <summary>
        /// Copies the requested state as given, and false clears the setting.
        /// </summary>
        internal CMsgRoomSetFreeModifiers(bool p_State)
        {
            this.FreeModifiers = p_State;
        }

        public void Serialize(NetDataWriter p_Writer)
        {
            p_Writer.Put(this.FreeModifiers);
        }

        public void Deserialize(NetDataReader p_Reader)
        {
            this.FreeModifiers = p_Reader.GetBool();
        }
    }
}
