/*
 * Reads the Main controller's state, power id and versions, switches the battery off or on, and
 * resets it.
 */
using System;

namespace WelleFen.Device
{
    interface IMain
    {
        ControllerState ReadControllerState();
        UInt32 ReadPowerId();
        UInt16 ReadVersionSw();
        UInt16 ReadVersionFw();
        void DisableBattery();
        void EnableBattery();
        void Reset();
    }
}
