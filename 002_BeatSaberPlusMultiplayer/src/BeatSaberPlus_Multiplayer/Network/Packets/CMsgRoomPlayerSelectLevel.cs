/*
 * Tells the room which level a player picked. Init builds a Level from a level id, a
 * characteristic name and a difficulty byte. Both serialize methods pass SelectedLevel by ref, so
 * the reader's Get can write straight into the field.
 */
using BeatSaberPlus_Multiplayer.Network.BNet;
using BeatSaberPlus_Multiplayer.Network.Types;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer.Network.Packets
{
    struct CMsgRoomPlayerSelectLevel : IPacket
    {
        public EOpcode _OPCODE
        {
            get
            {
                return (EOpcode.CMsgRoomPlayerSelectLevel);
            }
        }

        [JsonProperty]
        internal Level SelectedLevel;

        public CMsgRoomPlayerSelectLevel()
        {
            // A default instance skips this constructor and holds Level's default value instead of
            // a constructed one.
            SelectedLevel       = new Level();
        }

        internal void Init(string p_LevelID, string p_CharacteristicSO, byte p_Diff)
        {
            SelectedLevel       = new Level(p_LevelID, p_CharacteristicSO, p_Diff);
        }

        public void Serialize(BinaryWritter p_Writer)
        {
            p_Writer.Put(ref SelectedLevel);
        }

        public void Deserialize(BinaryReader p_Reader)
        {
            p_Reader.Get(ref SelectedLevel);
        }
    }
}
