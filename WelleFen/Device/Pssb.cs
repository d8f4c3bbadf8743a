/*
 * Reads mode, power id and version from the Pssb controller, always through
 * inverter.Transaction.WithRetry with SpfController.Pssb. Unlike the Main class, it does not check
 * inverter.Generation. Each method turns SPF address-not-accessible and invalid-request errors
 * into NotSupportedException and gives WithRetry a second delegate that also throws
 * NotSupportedException, so callers see NotSupportedException on these failure paths.
 */
using System;
using LightCore;
using JalleRel.IO.Spf;

namespace WelleFen.Device
{
    class Pssb : IPssb
    {
        private readonly IContainer _container;

        // Table conversion code
        const byte SpfTableModes = 3;
        const byte SpfTableVersions = 7;

        public Pssb(IContainer container)
        {
            _container = container;
        }

        public ControllerState ReadControllerState()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Pssb, () =>
            {
                try
                {
                    // Same mode query as the Main class: 0 or 1 mean Application, 2 or 3 mean
                    // Bootloader, and any other byte throws NotSupportedException.
                    var mode = spf.WriteReadTable<byte>(SpfTableModes, (byte)0x11);
                    switch (mode)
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


        public UInt32 ReadPowerId()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Pssb, () =>
            {
                try
                {
                    // Reads table 7 index 4 as a UInt32; there is no fixed value and no 16-bit
                    // variant here.
                    return spf.ReadTable<UInt32>(SpfTableVersions, (byte)4);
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

        public UInt16 ReadVersionPssb()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Pssb, () =>
            {
                try
                {
                    // Table 7 index 1, read as a UInt16.
                    return spf.ReadTable<UInt16>(SpfTableVersions, (byte)1);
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
    }
}
