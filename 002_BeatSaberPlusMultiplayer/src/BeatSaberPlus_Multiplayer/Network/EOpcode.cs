/*
 * Lists the values that tag each packet record on the wire. SerializePacket in Protocol writes one
 * as a UInt64 before the payload. HandlePackets reads it back, casts it to this enum and looks up
 * the handler that Register stored under it. A value with no registered handler makes
 * HandlePackets throw. These numbers must match what the other end of the connection uses, so
 * changing one breaks decoding of that packet.
 */
namespace BeatSaberPlus_Multiplayer.Network
{
    /// <summary>
    /// Packet opcodes, written as a 64-bit value before each payload. Each value is the 64-bit
    /// FNV-1a hash of "BeatSaberPlusMultiplayerServer.Network.Packets." + the packet name, the
    /// form of the one literal opcode in the code (CMsgRoomBattleSaberUse).
    /// </summary>
    public enum EOpcode : ulong
    {
        /// <summary>
        /// Every member has an explicit value, so its place in the list does not matter. If two
        /// members had the same value they would share one handler slot, and the later Register
        /// would replace the earlier one.
        /// </summary>
        CMsgAuth                          = 17639362139968283896UL,
        CMsgMenuCreateRoomRequest         = 17160617209391927167UL,
        CMsgMenuJoinRoomRequest           = 6665720876131134683UL,
        CMsgMenuQuickPlayRequest          = 726566293504652763UL,
        CMsgRoomBattleSaberUse            = 10641791834460965347UL,
        CMsgRoomKick                      = 6346945001929815627UL,
        CMsgRoomMakeHost                  = 930676452299188421UL,
        CMsgRoomPlayerIK                  = 16611777295691879708UL,
        CMsgRoomPlayerLiveChannels        = 12145259960356433942UL,
        CMsgRoomPlayerMapDownloadError    = 3178946497211624292UL,
        CMsgRoomPlayerMapDownloading      = 2551251913490270078UL,
        CMsgRoomPlayerMapMissingMods      = 15373420819427274795UL,
        CMsgRoomPlayerMapReady            = 7839132409950413625UL,
        CMsgRoomPlayerScore               = 11343529526329725846UL,
        CMsgRoomPlayerSelectLevel         = 12770993140408070474UL,
        CMsgRoomPlayerSetReady            = 7071069469542773491UL,
        CMsgRoomPlayerSetSpectate         = 1322345773241699395UL,
        CMsgRoomRegenerateCode            = 12858452901328518234UL,
        CMsgRoomSetDemocracy              = 907660005012524660UL,
        CMsgRoomSetFreeModifiers          = 17822947917847486841UL,
        CMsgRoomSetModifiers              = 14737339529631152391UL,
        CMsgRoomSetPrivate                = 13463812421713245986UL,
        CMsgRoomStopLevel                 = 8457081624815549353UL,
        SMsgAuthResult                    = 13203438254754121553UL,
        SMsgKickedFromRoom                = 17422542626386109346UL,
        SMsgRoomCreateResult              = 14449687711327835408UL,
        SMsgRoomJoinResult                = 6131267084459106452UL,
        SMsgRoomMapError                  = 17048644518502127993UL,
        SMsgRoomModifiers                 = 17709384948870287109UL,
        /// <summary>
        /// This is a different member, with a different value, from CMsgRoomPlayerIK, so each needs
        /// its own handler registration.
        /// </summary>
        SMsgRoomPlayerIK                  = 17650583708024469804UL,
        SMsgRoomPlayerJoined              = 12035190541301664781UL,
        SMsgRoomPlayerLeaved              = 18177863379210380069UL,
        SMsgRoomPlayerModifiers           = 14455968267944831450UL,
        SMsgRoomPlayerScore               = 9053967981928808774UL,
        SMsgRoomPlayerSelectedLevel       = 8214154692547354605UL,
        SMsgRoomPlayerState               = 12480650199173218049UL,
        SMsgRoomSelectedLevel             = 14314493809568473030UL,
        SMsgRoomState                     = 13705090603262222498UL,
        SMsgRoomStopLevel                 = 13056615402121256505UL,
        SMsgRoomSystemMessage             = 17423074877242244519UL,
        SMsgRoomUpdated                   = 4134930851236629852UL,
    }
}
