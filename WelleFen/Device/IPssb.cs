/*
 * Reads the Pssb controller's state, its power id and its Pssb version.
 */
using System;

namespace WelleFen.Device
{
    interface IPssb
    {
        ControllerState ReadControllerState();
        UInt32 ReadPowerId();
        UInt16 ReadVersionPssb();
    }
}
