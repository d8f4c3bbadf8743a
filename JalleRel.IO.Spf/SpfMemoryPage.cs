/*
 * Page values occupy the top two bits of the length byte that Spf.ReadMemory and WriteMemory send,
 * so Ram with 4 bytes gives 0x40 | 3 = 0x43.
 */
namespace JalleRel.IO.Spf
{
    public enum SpfMemoryPage {
        Eeprom          = 0x00,
        Ram             = 0x40,
        Rom             = 0x80
    }
}
