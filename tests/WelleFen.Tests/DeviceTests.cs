/*
 * Tests the device layer in two ways: through a container from Harness whose Spf has passed
 * through Harness.Connect, and through ScriptedSpf, which answers table reads with bytes the test
 * picks, inside a container holding only Spf, Inverter and Kb. They cover the reads and writes of
 * every controller, the retry rules of InverterTransaction, how generation and power id follow
 * from replies, the inverted storage of the function configuration, and the block-wise update
 * transfer with its progress reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleRel.IO.Spf;
using LightCore;
using Microsoft.Extensions.DependencyInjection;
using WelleFen.Device;
using Xunit;

namespace WelleFen.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// An Spf whose table answers the test gives, for replies the stand-in inverter never sends.
        /// </summary>
        private class ScriptedSpf : Spf
        {
            /// <summary>
            /// The default reply {0x01} maps to the second generation in
            /// GenerationFollowsHardwareFeatures.
            /// </summary>
            public Func<byte[]> Features = () => new byte[] { 0x01 };
            public Func<byte[]> Table = () => new byte[0];

            /// <summary>
            /// Every write-read answers with the feature reply, whatever index and data are passed.
            /// </summary>
            public override byte[] WriteReadTable(ushort index, byte[] data)
            {
                return Features();
            }

            public override byte[] ReadTable(ushort index)
            {
                // Table 206 gives the feature reply; every other table gives Table, empty by
                // default.
                return index == 206 ? Features() : Table();
            }
        }

        private static IKb ScriptedKb(ScriptedSpf spf)
        {
            // Container adds itself as IContainer, which Inverter's constructor takes.
            var services = new ServiceCollection();
            services.AddSingleton<Spf>(spf);
            services.AddSingleton<IInverter, Inverter>();
            services.AddSingleton<IKb, Kb>();
            // Both registrations are singletons, so the Kb shares this Spf and one Inverter.
            return new Container(services).Resolve<IKb>();
        }

        private static IContainer Connected()
        {
            var container = Harness.Container();
            Harness.Connect(container.Resolve<Spf>());
            return container;
        }

        /// <summary>
        /// Polls every 10 ms while erasing or checking and returns the first other state; it has no
        /// time limit.
        /// </summary>
        private static KbSoftwareUpdateServiceState Settle(IKb kb)
        {
            KbSoftwareUpdateServiceState state;
            while ((state = kb.GetSoftwareUpdateServiceState()) == KbSoftwareUpdateServiceState.ErasingExternalFlash || state == KbSoftwareUpdateServiceState.CheckingUpdate)
                System.Threading.Thread.Sleep(10);
            return state;
        }

        [Fact]
        public void EveryDeviceOperationWorksThroughTheContainer()
        {
            var container = Connected();
            var spf = container.Resolve<Spf>();
            var inverter = container.Resolve<IInverter>();
            var kb = container.Resolve<IKb>();
            var main = container.Resolve<IMain>();
            var pssb = container.Resolve<IPssb>();
            var gip = container.Resolve<IGip>();

            Assert.Equal("Inverter", kb.ReadName());
            Assert.Equal(new ushort[] { 0x0530, 0x0312, 0x0104 }, new[] { kb.ReadVersionSw(), kb.ReadVersionFw(), kb.ReadVersionVarDat() });
            Assert.Equal(0x2710u, kb.ReadPowerId());
            Assert.Equal(KbHardwareFeatures.Swr2, kb.ReadHardwareFeatures());
            inverter.Generation = kb.ReadInverterGeneration();
            Assert.Equal(InverterGeneration.StringInverterSecondGeneration, inverter.Generation);

            // False until SLAutoInit and SLSaveLogin store a user login for the Kb.
            Assert.False(kb.CheckSaveLogin());
            spf.SLAutoInit();
            spf.SLSaveLogin(SpfController.Kb, SpfLoginLevel.User, new byte[] { 1, 0, 0, 0 });
            Assert.True(kb.CheckSaveLogin());
            kb.DisableLogging();
            // After DisableLogging, table 97 reads back the single byte 0x08.
            Assert.Equal(new byte[] { 0x08 }, spf.ReadTable(97));
            kb.WriteFuncConfRamAndEeprom(KbFuncConf.None);
            Assert.Equal(KbFuncConf.None, kb.ReadFuncConfEeprom());

            Assert.Equal(ControllerState.Application, main.ReadControllerState());
            Assert.Equal(0x2710u, main.ReadPowerId());
            Assert.Equal(0x0210, main.ReadVersionSw());
            // Main gives no firmware version here; the call throws instead.
            Assert.Throws<NotSupportedException>(() => main.ReadVersionFw());
            main.DisableBattery();
            // Byte 5 of table 102 is 16 while the battery is disabled and 0 once it is enabled
            // again.
            Assert.Equal(16, spf.ReadTable(102)[5]);
            main.EnableBattery();
            Assert.Equal(0, spf.ReadTable(102)[5]);

            Assert.Equal(ControllerState.Application, pssb.ReadControllerState());
            Assert.Equal(0x0120, pssb.ReadVersionPssb());
            Assert.Equal(0x0BB8u, pssb.ReadPowerId());
            Assert.Equal(0x0107, gip.ReadVersionBootloaderSw());
            Assert.Equal(0x0105, gip.ReadVersionSw());

            kb.EnableSoftwareUpdateService();
            Assert.Equal(KbSoftwareUpdateServiceState.ReadyToReceiveUpdate, Settle(kb));
            kb.ResetSoftwareUpdateService();
            // Reset reaches Idle at once, so no Settle is needed.
            Assert.Equal(KbSoftwareUpdateServiceState.Idle, kb.GetSoftwareUpdateServiceState());
            main.Reset();
        }

        [Fact]
        public void FailingCallsAreTriedThreeTimes()
        {
            var container = Connected();
            var transaction = container.Resolve<IInverter>().Transaction;
            var calls = 0;
            // SpfDllException is the only type WithRetry tries again.
            Action failing = () =>
            {
                calls++;
                throw new SpfDllException(SpfResultCode.NoAnswer, "No answer");
            };

            // Three calls match Attempts; the message and inner exception come from the last
            // failure.
            var e = Assert.Throws<SpfCommunicationException>(() => transaction.WithRetry(SpfController.Kb, failing));
            Assert.Equal(3, calls);
            Assert.Equal("No answer", e.Message);
            Assert.IsType<SpfDllException>(e.InnerException);

            List<SpfDllException> seen = null;
            // An exception thrown by the failed callback replaces SpfCommunicationException, and
            // the callback still sees all three failures.
            Assert.Throws<NotSupportedException>(() => transaction.WithRetry(SpfController.Kb, failing, exceptions =>
            {
                seen = exceptions;
                throw new NotSupportedException();
            }));
            Assert.Equal(3, seen.Count);

            calls = 0;
            // Any other exception passes through after a single call.
            Assert.Throws<NotSupportedException>(() => transaction.WithRetry(SpfController.Kb, () =>
            {
                calls++;
                throw new NotSupportedException();
            }));
            Assert.Equal(1, calls);
            // calls is 1 here, so the first attempt makes it 2, 2 < 2 is false and 2 is returned
            // without a retry.
            Assert.Equal(2, transaction.WithRetry(SpfController.Kb, () => ++calls < 2 ? 0 : calls));

            // An inverter at another bus address does not answer.
            container.Resolve<IInverter>().BusAddress = 2;
            // At an address that does not answer, Kb reads exhaust their retries, while the Pssb
            // read gives NotSupportedException, which ConnectionStep takes as no Pssb.
            Assert.Throws<SpfCommunicationException>(() => container.Resolve<IKb>().ReadName());
            Assert.Throws<NotSupportedException>(() => container.Resolve<IPssb>().ReadVersionPssb());
        }

        [Fact]
        public void GenerationFollowsHardwareFeatures()
        {
            var spf = new ScriptedSpf();
            var kb = ScriptedKb(spf);
            // The one-byte {0x01} and the four-byte {0x01, 0, 0, 0} give the same generation, so
            // the reply's length does not change the result.
            var generations = new Dictionary<byte[], InverterGeneration>
            {
                { new byte[] { 0x01 }, InverterGeneration.StringInverterSecondGeneration },
                { new byte[] { 0x03, 0, 0, 0 }, InverterGeneration.CentralInverter },
                { new byte[] { 0x01, 0, 0, 0 }, InverterGeneration.StringInverterSecondGeneration },
                { new byte[] { 0x00, 0, 0, 0 }, InverterGeneration.StringInverterFirstGeneration },
            };
            foreach (var reply in generations)
            {
                spf.Features = () => reply.Key;
                Assert.Equal(reply.Value, kb.ReadInverterGeneration());
            }

            // When the feature table cannot be reached, features read as None and the generation
            // as the first.
            spf.Features = () => { throw new SpfDllException(SpfResultCode.SpfAddressNotAccessible); };
            Assert.Equal(KbHardwareFeatures.None, kb.ReadHardwareFeatures());
            Assert.Equal(InverterGeneration.StringInverterFirstGeneration, kb.ReadInverterGeneration());
        }

        [Fact]
        public void PowerIdNeedsTheWholeTableAndASetValue()
        {
            var spf = new ScriptedSpf();
            var kb = ScriptedKb(spf);
            // The power id sits in the last four bytes, 24 to 27.
            var properties = new byte[28];

            spf.Table = () => properties;
            BitConverter.GetBytes(0x12345678u).CopyTo(properties, 24);
            Assert.Equal(0x12345678u, kb.ReadPowerId());
            // Both 0 and 0xFFFFFFFF count as unset.
            foreach (var unset in new[] { 0u, uint.MaxValue })
            {
                BitConverter.GetBytes(unset).CopyTo(properties, 24);
                Assert.Throws<NotSupportedException>(() => kb.ReadPowerId());
            }
            // One byte short of the id's end.
            spf.Table = () => new byte[27];
            Assert.Throws<NotSupportedException>(() => kb.ReadPowerId());
        }

        [Fact]
        public void MainReadsByGeneration()
        {
            var container = Connected();
            var inverter = container.Resolve<IInverter>();
            var main = container.Resolve<IMain>();

            // A first-generation Main still gives its power id but no controller state.
            inverter.Generation = InverterGeneration.StringInverterFirstGeneration;
            Assert.Equal(0x2710u, main.ReadPowerId());
            Assert.Throws<NotSupportedException>(() => main.ReadControllerState());

            // A central inverter's power id is not read: no answer is needed.
            inverter.Generation = InverterGeneration.CentralInverter;
            // Address 2 does not answer, yet 100000 comes back.
            inverter.BusAddress = 2;
            Assert.Equal(100000u, main.ReadPowerId());
            Assert.Throws<NotSupportedException>(() => main.ReadControllerState());
        }

        [Fact]
        public void FunctionConfigurationIsStoredInverted()
        {
            var container = Connected();
            var spf = container.Resolve<Spf>();
            var kb = container.Resolve<IKb>();

            // Stored as the complement: ~0x05 is 0xFA, and a stored 0xF0 reads back as 0x0F.
            kb.WriteFuncConfEeprom((KbFuncConf)0x05);
            Assert.Equal(new byte[] { 0xFA }, spf.ReadMemory(SpfMemoryPage.Eeprom, (ushort)1307, 1));
            spf.WriteMemory(SpfMemoryPage.Eeprom, (ushort)1307, new byte[] { 0xF0 });
            Assert.Equal((KbFuncConf)0x0F, kb.ReadFuncConfEeprom());
        }

        [Theory]
        [InlineData(true, KbSoftwareUpdateServiceState.CrcOk)]
        [InlineData(false, KbSoftwareUpdateServiceState.CrcError)]
        public void UpdateIsSentInBlocksAndChecked(bool valid, KbSoftwareUpdateServiceState result)
        {
            var kb = Connected().Resolve<IKb>();
            var progress = new List<double>();

            kb.EnableSoftwareUpdateService();
            Settle(kb);
            // Each block reports a percentage to progress.Add.
            kb.SendUpdateToSoftwareUpdateService(Harness.UpdateFile(valid), progress.Add);

            // A valid file ends in CrcOk, an invalid one in CrcError, once checking is done.
            Assert.Equal(result, Settle(kb));
            // Reports start 0, 1, 5, 5 and end 95, 100, 16 in all.
            Assert.Equal(new double[] { 0, 1, 5, 5 }, progress.Take(4));
            Assert.Equal(new double[] { 95, 100 }, progress.Skip(progress.Count - 2));
            Assert.Equal(3 + 11 + 2, progress.Count);
        }

        [Fact]
        public void RejectedBlockEndsTheTransfer()
        {
            var kb = Connected().Resolve<IKb>();
            var progress = new List<double>();

            kb.EnableSoftwareUpdateService();
            Settle(kb);
            // The service drops out after the first block, so the device rejects the second.
            var e = Assert.Throws<SpfCommunicationException>(() => kb.SendUpdateToSoftwareUpdateService(Harness.UpdateFile(), p =>
            {
                progress.Add(p);
                // The reset runs from inside the fourth report.
                if (progress.Count == 4)
                    kb.ResetSoftwareUpdateService();
            }));

            Assert.Equal("Invalid request", e.Message);
            // No report follows the rejected block.
            Assert.Equal(4, progress.Count);
        }
    }
}
