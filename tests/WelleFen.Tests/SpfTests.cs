using System;
using JalleRel.IO.Spf;
using Xunit;

namespace WelleFen.Tests
{
    public class SpfTests
    {
        /// <summary>
        /// Returns the thrown exception so callers can check its ResultCode and Message; the test
        /// fails if no SpfDllException is thrown.
        /// </summary>
        private static SpfDllException Fails(Action call)
        {
            return Assert.Throws<SpfDllException>(call);
        }

        [Fact]
        public void LibraryReadsAndWritesTablesAndLogsIn()
        {
            var spf = Harness.Connect(new Spf());
            spf.SetControllerDataFormat(SpfControllerDataFormat.LittleEndian);
            spf.Login("secret");

            // Table 68 holds a zero-terminated ASCII name, so only the prefix up to the terminator
            // is compared.
            Assert.StartsWith("Inverter\0", System.Text.Encoding.ASCII.GetString(spf.ReadTable(68)));
            spf.WriteTable(97, (byte)0x08);
            Assert.Equal(new byte[] { 0x08 }, spf.ReadTable(97));
            // With the little-endian format set, index 1 of table 7 reads back as 0x0530, the same
            // UI version that WizardTests expects from the connection step.
            Assert.Equal((ushort)0x0530, spf.ReadTable<ushort>(7, (byte)1));
            Assert.Equal((byte)1, spf.WriteReadTable<byte>(206, (byte)0));

            spf.SLAutoInit();
            // Unlike the same call in ResultCodesBecomeExceptionsWithTheDriversText, this one
            // works because SLAutoInit ran first. Table 160 then answers on the Pssb controller,
            // while controller 0 without a login reports SpfAddressNotAccessible.
            spf.SLSaveLogin(SpfController.Pssb, SpfLoginLevel.Oem, new byte[] { 1, 7, 0, 0 });
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, (byte)SpfController.Pssb });
            Assert.Equal(16, spf.ReadTable(160).Length);
        }

        [Fact]
        public void MemoryRequestsCarryPageLengthAndBigEndianAddress()
        {
            var spf = Harness.Connect(new Spf());

            // Reading with the byte address 0x12 finds the bytes written at ushort 0x0012. The
            // Eeprom page and ushort address 0x1200 read zeros, so the page and the address byte
            // order both take part in selecting the cell.
            spf.WriteMemory(SpfMemoryPage.Ram, (ushort)0x0012, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, spf.ReadMemory(SpfMemoryPage.Ram, (byte)0x12, 3));
            Assert.Equal(new byte[] { 0, 0, 0 }, spf.ReadMemory(SpfMemoryPage.Eeprom, (byte)0x12, 3));
            Assert.Equal(new byte[] { 0, 0, 0 }, spf.ReadMemory(SpfMemoryPage.Ram, (ushort)0x1200, 3));

            spf.WriteMemory(SpfMemoryPage.Eeprom, (byte)0x40, (uint)0x12345678);
            Assert.Equal(0x12345678u, spf.ReadMemory<uint>(SpfMemoryPage.Eeprom, (ushort)0x40));
            // The Rom page refuses any write, even a single byte at address 0.
            Assert.Equal(SpfResultCode.SpfAddressIsWriteProtected, Fails(() => spf.WriteMemory(SpfMemoryPage.Rom, (byte)0, new byte[] { 1 })).ResultCode);
        }

        [Fact]
        public void ShortMemoryReplyIsNoAnswer()
        {
            var spf = Harness.Connect(new Spf());

            // Only the two bytes 0xFFFE and 0xFFFF lie below the end of the address space, so a
            // four-byte read gets a short reply and reports NoAnswer rather than returning partial
            // data.
            Assert.Equal(SpfResultCode.NoAnswer, Fails(() => spf.ReadMemory(SpfMemoryPage.Ram, (ushort)0xFFFE, 4)).ResultCode);
        }

        [Fact]
        public void TypedReadsTruncateLongRepliesAndRejectShortOnes()
        {
            Harness.Container();
            var spf = Harness.Connect(new Spf(), (byte)SpfController.Strg);

            Assert.Equal((ushort)0x2710, spf.ReadTable<ushort>(7, (byte)4));
            // Table 102 on Strg is at least six bytes long
            // (UpdateIsWrittenWithTheBatterySwitchedOff reads index 5), and a byte read keeps only
            // its first byte, 1.
            Assert.Equal((byte)1, spf.ReadTable<byte>(102));
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, 0 });
            // On controller 0, table 206 is read as a four-byte uint, and the reply is too short
            // for that. The test expects this to fail with a fixed message instead of being
            // padded.
            var mismatch = Fails(() => spf.ReadTable<uint>(206));
            Assert.Equal(SpfResultCode.FormatDataMismatch, mismatch.ResultCode);
            Assert.Equal("Data format mismatch", mismatch.Message);
            Assert.Equal(SpfResultCode.FormatDataMismatch, Fails(() => spf.WriteReadTable<uint>(206, (byte)0)).ResultCode);
            Assert.Equal("Data format mismatch", Fails(() => SpfTools.ConvertByteArrayToStruct<uint>(new byte[2])).Message);
        }

        [Fact]
        public void ResultCodesBecomeExceptionsWithTheDriversText()
        {
            var spf = new Spf();

            // An empty host, an unresolvable host and COM port 0 all map to the same
            // ComPortUnavailable code.
            var port = Fails(() => spf.SetTcpIp("", 81, 1000));
            Assert.Equal(SpfResultCode.ComPortUnavailable, port.ResultCode);
            Assert.Equal("Port not available", port.Message);
            Assert.Equal(SpfResultCode.ComPortUnavailable, Fails(() => spf.SetTcpIp("no-such-host.invalid", 81, 1000)).ResultCode);
            Assert.Equal(SpfResultCode.ComPortUnavailable, Fails(() => spf.SetComPort(0, 9600, 1000)).ResultCode);
            Assert.Equal(SpfResultCode.SpfInvalidLogin, Fails(() => spf.Login("")).ResultCode);
            Assert.Equal(SpfResultCode.SpfServiceNotInitialized, Fails(() => spf.SLSaveLogin(SpfController.Kb, SpfLoginLevel.User, new byte[] { 1, 0, 0, 0 })).ResultCode);

            Harness.Connect(spf);
            Assert.Equal(SpfResultCode.SpfAddressNotAccessible, Fails(() => spf.ReadTable(160)).ResultCode);
            Assert.Equal(SpfResultCode.SpfCommandNotSupported, Fails(() => { SpfMsg answer; spf.TransmitMessage(new SpfMsg(0) { Command = 9 }, out answer); }).ResultCode);
        }

        [Fact]
        public void BusAddressSelectsInverterAndController()
        {
            var spf = Harness.Connect(new Spf());

            // A TwoBytes address needs exactly two bytes: the inverter number, then the
            // controller.
            Assert.Throws<ArgumentException>(() => spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1 }));
            // No inverter 2 answers. Controller Hss1 on inverter 1 is silent too, while Ens
            // answers but has no table 68.
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 2, 0 });
            Assert.Equal(SpfResultCode.NoAnswer, Fails(() => spf.ReadTable(68)).ResultCode);
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, (byte)SpfController.Hss1 });
            Assert.Equal(SpfResultCode.NoAnswer, Fails(() => spf.ReadTable(68)).ResultCode);
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, (byte)SpfController.Ens });
            Assert.Equal(SpfResultCode.SpfAddressNotAccessible, Fails(() => spf.ReadTable(68)).ResultCode);
        }

        [Fact]
        public void RequestsNeedOnlineOrAutoOnline()
        {
            Harness.Container();
            var spf = Evravan.Industrie.LightCore.ContainerProvider.Get().Resolve<Spf>();
            spf.SetComPort(1, 9600, 1000);
            spf.SetBusAddress(SpfBusAddressType.TwoBytes, new byte[] { 1, 0 });
            // An Spf resolved from the container on COM port 1 has auto-online off, so requests
            // fail until it goes online.
            Assert.Equal(SpfResultCode.ComPortNotOnline, Fails(() => spf.ReadTable(68)).ResultCode);

            using (new SpfManualOnline())
            {
                Assert.True(spf.IsOnline());
                spf.ReadTable(68);
            }
            // The connection is online only inside the scope and offline again after it.
            using (new SpfAutoOffline())
                Assert.True(spf.IsOnline());
            Assert.False(spf.IsOnline());
            // SpfManualOnline left auto-online on.
            spf.ReadTable(68);
            spf.AutoOnline(false);
            Assert.Equal(SpfResultCode.ComPortNotOnline, Fails(() => spf.ReadTable(68)).ResultCode);
        }
    }
}
