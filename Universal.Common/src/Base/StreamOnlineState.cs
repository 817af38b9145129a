/*
 * Serializable online states of a stream; Unknown is the default value.
 */
using System;

namespace Universal.Common.Base
{
    [Serializable]
    public enum StreamOnLineState
    {
        Unknown,
        Disabled,
        IsOffLine,
        IsOnLine
    }

}
