/*
 * Hardware feature bits read from the Kb, combinable as flags.
 */
using System;

namespace WelleFen.Device
{
    [Flags]
    public enum KbHardwareFeatures
    {
        None = 0,
        Swr2 = 1,
        Zwr = 2
    }
}
