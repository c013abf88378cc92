/*
 * Bit flags in which Always equals 3, setting both Background and Foreground.
 */
using System;

namespace VelriRen.Mes
{
    [Flags]
    public enum MessageDelivery
    {
        None = 0,
        Background = 1 << 0,
        Foreground = 1 << 1,
        Always = Background | Foreground
    }
}
