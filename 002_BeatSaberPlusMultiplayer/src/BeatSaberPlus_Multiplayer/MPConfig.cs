/*
 * Defines the saved mod settings as a JsonConfig singleton whose file path is built from the SDK
 * product name. Settings are grouped into nested sections for avatars, chat commands, gameplay,
 * lobby, overlay, room quick settings and server. Each section field starts as a new default
 * instance and is marked to ignore null values, so a JSON file that stores null for a section
 * keeps the default instead of nulling it. Other code reads values through MPConfig.Instance, as
 * Multiplayer does with the Commands section when it answers chat commands.
 */
using CP_SDK.Config;
using Newtonsoft.Json;

namespace BeatSaberPlus_Multiplayer
{
    /// <summary>
    /// Mod configuration
    /// </summary>
    internal class MPConfig : JsonConfig<MPConfig>
    {
        /// <summary>
        /// Get relative path
        /// </summary>
        public override string GetRelativePath() => $"{CP_SDK.ChatPlexSDK.ProductName}Plus/MultiplayerPlus/Config";

        /// <summary>
        /// Was the instance created
        /// </summary>
        protected override void OnInit(bool p_OnCreation) { }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _Avatar            Avatar                  = new _Avatar();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _Commands          Commands                = new _Commands();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _GamePlay          GamePlay                = new _GamePlay();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _Lobby             Lobby                   = new _Lobby();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _OverlayIntegration OverlayIntegration     = new _OverlayIntegration();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _RoomQuickSettings RoomQuickSettings       = new _RoomQuickSettings();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal _Server            Server                  = new _Server();

        /// <summary>
        /// The game server: nothing in the code names one, so it is set here.
        /// </summary>
        internal class _Server
        {
            /// <summary>
            /// The defaults are an empty host and port 0. As a ushort, the port can only hold
            /// values from 0 to 65535.
            /// </summary>
            [JsonProperty] internal string  Host = string.Empty;
            [JsonProperty] internal ushort  Port = 0;
        }

        internal class _Avatar
        {
            [JsonProperty] internal bool    DisplayAvatar   = true;
            /// <summary>
            /// Nothing here bounds this count, so a negative or very large value read from the file
            /// is kept as read.
            /// </summary>
            [JsonProperty] internal int     AmountToDisplay = 50;
            [JsonProperty] internal bool    DisplayNames    = true;
        }

        internal class _Commands
        {
            [JsonProperty] internal bool    Code_Enabled                    = true;
            [JsonProperty] internal bool    Code_AllowOnPrivate             = false;
            /// <summary>
            /// Multiplayer matches this as a lowercased prefix of the lowercased message, so
            /// "!room" also matches "!ROOM" and "!roomcode". The message must still start with '!'
            /// and be at least two characters long, or it is ignored before this check.
            /// </summary>
            [JsonProperty] internal string  Code_Command                    = "!room";
            /// <summary>
            /// SendChatMessage replaces $UserName with the sender's display name in each reply.
            /// Code_Command_Room also has $Code replaced with the current room code before it is
            /// sent.
            /// </summary>
            [JsonProperty] internal string  Code_Command_NoRoom             = "@$UserName not in room currently!";
            [JsonProperty] internal string  Code_Command_Room               = "@$UserName current room code $Code!";
            [JsonProperty] internal string  Code_Command_PrivateRoom        = "@$UserName current room is private!";
            [JsonProperty] internal string  Code_Command_TournamentRoom     = "@$UserName current room is a tournament room!";
            /// <summary>
            /// These four flags are passed to HasPower in this order. The broadcaster always
            /// passes, and setting Code_Viewers to true lets every chatter use the command whatever
            /// the other three flags say.
            /// </summary>
            [JsonProperty] internal bool    Code_Moderators                 = true;
            [JsonProperty] internal bool    Code_VIP                        = false;
            [JsonProperty] internal bool    Code_Subscribers                = false;
            [JsonProperty] internal bool    Code_Viewers                    = false;
        }

        internal class _GamePlay
        {
            [JsonProperty] internal bool    ShowRank                = true;
            [JsonProperty] internal bool    ShowAccDiff             = true;
            [JsonProperty] internal float   SoundEffectVolume       = 0.7f;
        }

        internal class _Lobby
        {
            [JsonProperty] internal bool    StayReady          = true;
            [JsonProperty] internal bool    PlaySound          = true;
            [JsonProperty] internal bool    AutoJoinHostChat   = true;
        }

        internal class _OverlayIntegration
        {
            [JsonProperty] internal string  RoomCodeFormat     = "Current room code %c";
        }

        internal class _RoomQuickSettings
        {
            [JsonProperty] internal bool    Arena                   = true;
            [JsonProperty] internal bool    Scores                  = true;
        }
    }
}
