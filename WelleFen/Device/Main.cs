/*
 * Reads and writes SPF tables on the Strg controller, always inside inverter.Transaction.WithRetry
 * with SpfController.Strg. ReadControllerState and ReadPowerId branch on inverter.Generation,
 * which must already be known. They turn SPF address-not-accessible and invalid-request errors
 * into NotSupportedException, and each passes WithRetry a second delegate that also throws
 * NotSupportedException. The battery methods write the same 9-byte table layout with different
 * trailing bytes.
 */
using System;
using LightCore;
using JalleRel.IO.Spf;

namespace WelleFen.Device
{
    class Main : IMain
    {
        private readonly IContainer _container;

        // Table conversion code
        const byte SpfTableModes = 3;
        const byte SpfTableVersions = 7;
        const byte SpfTableBattery = 102;

        public Main(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Supported only for the second-generation string inverter. Writing 0x11 to the modes
        /// table returns one byte: 0 or 1 map to Application, 2 or 3 to Bootloader, and any other
        /// value throws NotSupportedException.
        /// </summary>
        public ControllerState ReadControllerState()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Strg, () =>
            {
                try
                {
                    switch (inverter.Generation)
                    {
                        case InverterGeneration.CentralInverter:
                        case InverterGeneration.StringInverterFirstGeneration:
                            throw new NotSupportedException();
                        case InverterGeneration.StringInverterSecondGeneration:
                            switch (spf.WriteReadTable<byte>(SpfTableModes, (byte)0x11))
                            {
                                case 0: // old software (before Bootloader #0607a)
                                case 1: // new software (after Bootloader #0607a)
                                    return ControllerState.Application;

                                case 2: // old bootloader
                                case 3: // new bootloader (after Bootloader #0607a)
                                    return ControllerState.Bootloader;

                                default:
                                    throw new NotSupportedException();
                            }
                    }

                    // Reached only when Generation holds a value not listed in the switch.
                    throw new NotSupportedException();
                }
                catch (SpfDllException e)
                {
                    if (e.ResultCode == SpfResultCode.SpfAddressNotAccessible ||
                        e.ResultCode == SpfResultCode.SpfInvalidRequest)
                    {
                        throw new NotSupportedException();
                    }

                    throw;
                }
            }, exceptions => { throw new NotSupportedException(); } );
        }


        /// <summary>
        /// The central inverter returns the fixed value 100000 without any SPF access. The first
        /// generation reads table 7 index 4 as a UInt16 widened to UInt32, and the second
        /// generation reads the same entry as a full UInt32.
        /// </summary>
        public UInt32 ReadPowerId()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry<UInt32>(SpfController.Strg, () =>
            {
                try
                {
                    switch (inverter.Generation)
                    {
                        case InverterGeneration.CentralInverter:
                        {
                            return 100000;
                        }

                        case InverterGeneration.StringInverterFirstGeneration:
                        {
                            return spf.ReadTable<UInt16>(SpfTableVersions, (byte)4);
                        }

                        case InverterGeneration.StringInverterSecondGeneration:
                        {
                            return spf.ReadTable<UInt32>(SpfTableVersions, (byte)4);
                        }
                    }

                    throw new NotSupportedException();
                }
                catch (SpfDllException e)
                {
                    if (e.ResultCode == SpfResultCode.SpfAddressNotAccessible ||
                       e.ResultCode == SpfResultCode.SpfInvalidRequest)
                    {
                        throw new NotSupportedException();
                    }

                    throw;
                }
            }, exceptions => { throw new NotSupportedException(); });
        }

        public UInt16 ReadVersionSw()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Strg, () =>
            {
                return spf.ReadTable<UInt16>(SpfTableVersions, (byte)1);
            });
        }

        public UInt16 ReadVersionFw()
        {
            // This controller offers no firmware version, so every call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Disables battery operation
        /// </summary>
        public void DisableBattery()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Strg, () =>
            {
                // Layout: byte 0 = 1, bytes 1 to 4 = float 50, bytes 5 to 8 = UInt32 16.
                // EnableBattery writes the same frame with bytes 5 to 8 left at zero, which is the
                // only difference between the two.
                byte[] tableData = new byte[9];
                tableData[0] = 1;
                BitConverter.GetBytes(50f).CopyTo(tableData, 1);
                BitConverter.GetBytes((UInt32)16).CopyTo(tableData, 5);

                spf.WriteTable(SpfTableBattery, tableData);
            });
        }

        /// <summary>
        /// Enables battery operation
        /// </summary>
        public void EnableBattery()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Strg, () =>
            {
                byte[] tableData = new byte[9];
                tableData[0] = 1;
                BitConverter.GetBytes(50f).CopyTo(tableData, 1);
                spf.WriteTable(SpfTableBattery, tableData);
            });
        }

        /// <summary>
        /// Resets the inverter.
        /// </summary>
        public void Reset()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Strg, () =>
            {
                try
                {
                    // Writing 0x80 to the modes table requests the reset. A NoAnswer result counts
                    // as success and the method returns normally; any other SPF error is rethrown.
                    spf.WriteTable(SpfTableModes, (byte)0x80);
                }
                catch (SpfDllException e)
                {
                    if (e.ResultCode == SpfResultCode.NoAnswer)
                        return;
                    throw;
                }
            });
        }
    }
}
