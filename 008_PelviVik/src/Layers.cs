namespace PelviVik
{
    /// <summary>Layers are like layers in a photoshop document. They set the visibility of a gameObject.</summary>
    public static class Layers
    {
        /// <summary>
        /// Values are Unity layer indices, 0 to 31, so each fits one bit of a camera culling mask
        /// or a physics layer mask.
        /// </summary>
        public static readonly int Default = 0;
        public static readonly int ThirdPersonOnly = 3;

        /// <summary>Layers that only display on the UI RenderTexture</summary>
        public static readonly int UI = 5;

        /// <summary>Layers that only display on the first person game camera.</summary>
        public static readonly int FirstPersonOnly = 6;

        /// <summary>
        /// Notes and their debris use separate layers so each can be shown, hidden or masked on its
        /// own.
        /// </summary>
        public static readonly int Note = 8;
        public static readonly int NoteDebris = 9;

        /// <summary>Layers that display on both the game camera RenderTexture and the thirdparty camera RenderTexture.</summary>
        public static readonly int BothThirdPersonAndFirstPerson = 10;

        public static readonly int Obstacle = 11;
        public static readonly int Saber = 12;
        public static readonly int Environment = 14;
        /// <summary>
        /// Layer numbers here are not in ascending order; look up a value by name rather than by
        /// position.
        /// </summary>
        public static readonly int FixMRAlpha = 25;
        public static readonly int PlayersPlace = 28;

        /// <summary>The layer of the thirdparty headset.</summary>
        public static readonly int CameraScreen = 15;
    }
}
