using System;

namespace FensaVio
{
    /// <summary>
    /// Bits of Record.Param.
    /// </summary>
    [Flags]
    public enum PlayFlags
    {
        None = 0,
        SubmissionDisabled = 1
    }
}
