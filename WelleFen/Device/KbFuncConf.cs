/*
 * Function configuration flags held in one byte; only None is named.
 */
using System;

namespace WelleFen.Device
{
    [Flags]
    public enum KbFuncConf : byte
    {
        None = 0
    }
}
