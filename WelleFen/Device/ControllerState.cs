/*
 * The two states a controller can report: application or bootloader.
 */
namespace WelleFen.Device
{
    public enum ControllerState
    {
        Application,
        Bootloader
    }
}
