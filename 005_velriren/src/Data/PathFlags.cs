/*
 * The bit values 1, 2 and 4 are distinct, so the flags combine by OR.
 */
using System;

namespace VelriRen.Data
{
    [Flags]
    public enum PathFlags
    {
        IsPath = 1 << 0,
        Root = 1 << 1,
        Instance = 1 << 2
    }
}
