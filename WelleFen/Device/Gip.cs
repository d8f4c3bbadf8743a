/*
 * Reads two device version numbers over SPF: one from two EEPROM bytes and one from a table entry.
 * Each call resolves its Spf and IInverter from the container and runs the read inside the
 * transaction's retry wrapper for controller Ens.
 */
using System;
using System.Linq;
using JalleRel.IO.Spf;
using LightCore;

namespace WelleFen.Device
{
    internal class Gip : IGip
    {
        private readonly IContainer _container;

        private const byte SpfTableVersions = 7; //SPF Tabelle dB1
        private const ushort SpfEepromFblVersion = 68; //SPF EEPROM Version ReadVersionBootloaderSw 0x0044

        public Gip(IContainer container)
        {
            _container = container;
        }

        public ushort ReadVersionBootloaderSw()
        {
            var spf = _container.Resolve<Spf>();
            return _container.Resolve<IInverter>().Transaction.WithRetry(SpfController.Ens, () =>
            {
                var result = spf.ReadMemory(SpfMemoryPage.Eeprom, SpfEepromFblVersion, 2);
                // Reversing makes the first byte read the high byte on little-endian hosts: bytes
                // 0x01, 0x02 give 0x0102.
                return BitConverter.ToUInt16(result.Reverse().ToArray(), 0);
            });
        }

        public ushort ReadVersionSw()
        {
            var spf = _container.Resolve<Spf>();
            return _container.Resolve<IInverter>().Transaction.WithRetry(SpfController.Ens, () => spf.ReadTable<UInt16>(SpfTableVersions, (byte) 1));
        }
    }
}
