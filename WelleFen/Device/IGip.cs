/*
 * Reads two ushort version numbers: bootloader software and software.
 */
namespace WelleFen.Device
{
    interface IGip
    {
        ushort ReadVersionBootloaderSw();
        ushort ReadVersionSw();
    }
}
