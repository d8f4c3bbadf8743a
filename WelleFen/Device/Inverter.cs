/*
 * Keeps the inverter's bus address and generation, and owns one InverterTransaction built on
 * itself. Select resolves the shared Spf and sets a two-byte address from BusAddress and the
 * controller number, so each call that follows reaches that controller.
 */
using JalleRel.IO.Spf;
using LightCore;

namespace WelleFen.Device
{
    class Inverter : IInverter
    {
        private readonly IContainer _container;

        public Inverter(IContainer container)
        {
            _container = container;
            // Starts at 1, matching ConnectionStep's default TcpBusAddress.
            BusAddress = 1;
            Transaction = new InverterTransaction(this);
        }

        public byte BusAddress { get; set; }

        public InverterGeneration Generation { get; set; }

        public InverterTransaction Transaction { get; private set; }

        /// <summary>
        /// Addresses the controller through the two-byte bus address {bus address, controller}.
        /// </summary>
        public void Select(SpfController controller)
        {
            _container.Resolve<Spf>().SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { BusAddress, (byte)controller });
        }
    }
}
