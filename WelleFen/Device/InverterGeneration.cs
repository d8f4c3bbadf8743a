/*
 * The inverter kinds; the tests derive one from the hardware-feature reply.
 */
namespace WelleFen.Device
{
    public enum InverterGeneration
    {
        StringInverterFirstGeneration,
        StringInverterSecondGeneration,
        CentralInverter
    }
}
