/*
 * States the update service reports, from erasing flash through receiving to the CRC result.
 */
namespace WelleFen.Device
{
    public enum KbSoftwareUpdateServiceState : byte
    {
        Idle = 0,
        ErasingExternalFlash = 1,
        ReadyToReceiveUpdate = 2,
        ReceivingUpdate = 3,
        CheckingUpdate = 4,
        CrcOk = 5,
        CrcError = 6,
        Invalid = 0xFF
    }
}
