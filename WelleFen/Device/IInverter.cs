using JalleRel.IO.Spf;

namespace WelleFen.Device
{
    interface IInverter
    {
        /// <summary>
        /// The bus address chosen on the connection page.
        /// </summary>
        byte BusAddress { get; set; }

        InverterGeneration Generation { get; set; }

        InverterTransaction Transaction { get; }

        void Select(SpfController controller);
    }
}
