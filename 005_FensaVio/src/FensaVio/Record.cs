using System;

#nullable disable

namespace FensaVio
{
    [Serializable]
    public class Record
    {
        /// <summary>
        /// Unix time in milliseconds.
        /// </summary>
        public long Date;
        public int ModifiedScore;
        public int RawScore;
        /// <summary>
        /// Set to -1 for cleared runs; for failed or restarted runs, the number of notes played.
        /// </summary>
        public int LastNote;
        /// <summary>
        /// Read as PlayFlags bits.
        /// </summary>
        public int Param;
    }
}
