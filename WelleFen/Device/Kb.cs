/*
 * Reads and writes SPF tables and EEPROM memory on the Kb controller. Every public method resolves
 * Spf and IInverter from the container on each call and runs its SPF access inside
 * inverter.Transaction.WithRetry with SpfController.Kb. ReadHardwareFeatures feeds
 * ReadInverterGeneration. The function configuration is stored bit-inverted, so the write and read
 * paths each apply a bitwise complement. The software-update methods share tables 201 to 204, and
 * SendUpdateToSoftwareUpdateService polls GetSoftwareUpdateServiceState between its start message
 * and its data blocks.
 */
using System;
using System.IO;
using System.Threading;
using LightCore;
using JalleRel.IO.Spf;

namespace WelleFen.Device
{
    class Kb : IKb
    {
        /// <summary>
        /// The container is the only stored state; Spf and IInverter are resolved again on every
        /// call rather than cached.
        /// </summary>
        private readonly IContainer _container;

        // Table conversion code
        const byte SpfTableVersions = 7;
        /// <summary>
        /// Table numbers passed to the Spf read and write calls; the Kb and Main classes each
        /// declare their own copy of the versions table number 7.
        /// </summary>
        const byte SpfTableName = 68;
        const byte SpfTableFreigaben = 97;
        const byte SpfTableProperties = 144;
        const byte SpfTableSavelogin = 160;
        const byte SpfTableHwFeatures = 206;

        // Software-Update service
        const byte SpfTableSusEnable = 201;
        const byte SpfTableSusState = 202;
        const byte SpfTableSusSendData = 203;
        const byte SpfTableSusReset = 204;

        // Messages for Sending Update-Data-Package to kb-Slave
        const byte SusSendDataMsgStart = 0x00;
        /// <summary>
        /// Each frame written to table 203 starts with one of these type bytes: start, then data
        /// blocks, then end.
        /// </summary>
        const byte SusSendDataMsgData = 0x01;
        const byte SusSendDataMsgEnd = 0x02;
        /// <summary>
        /// Payload bytes per data frame; a 200-byte file goes out as blocks at offsets 0, 96 and
        /// 192 with lengths 96, 96 and 8.
        /// </summary>
        const byte SusSendDataBlockSize = 96;

        /// <summary>
        /// EEPROM address of the single inverted function-configuration byte, shared by
        /// ReadFuncConfEeprom and WriteFuncConfEeprom.
        /// </summary>
        const ushort SpfEepromFuncConf = 1307;

        public Kb(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The order of the checks matters: Zwr wins even when Swr2 is also set, and None
        /// (including an inaccessible features table) falls through to the first generation.
        /// </summary>
        public InverterGeneration ReadInverterGeneration()
        {
            var features = ReadHardwareFeatures();
            if (features.HasFlag(KbHardwareFeatures.Zwr))
                return InverterGeneration.CentralInverter;
            if (features.HasFlag(KbHardwareFeatures.Swr2))
                return InverterGeneration.StringInverterSecondGeneration;
            return InverterGeneration.StringInverterFirstGeneration;
        }

        public KbHardwareFeatures ReadHardwareFeatures()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            // A write-read with 0x00 that returns the single byte 0x01 means Swr2 alone; any other
            // reply leads to a second read of the same table as a UInt32 flag set. An
            // address-not-accessible error yields None, and every other SPF error is rethrown.
            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                try
                {
                    var swr2 = spf.WriteReadTable(SpfTableHwFeatures, new byte[] { 0x00 });
                    if (swr2.Length == 1 && swr2[0] == 0x01)
                        return KbHardwareFeatures.Swr2;
                    return (KbHardwareFeatures)spf.ReadTable<UInt32>(SpfTableHwFeatures);
                }
                catch (SpfDllException e)
                {
                    if (e.ResultCode == SpfResultCode.SpfAddressNotAccessible)
                        return KbHardwareFeatures.None;
                    throw;
                }
            });
        }

        /// <summary>
        /// Setzt die Inverter-Funktionskonfiguration im RAM und EEPROM.
        /// </summary>
        /// <param name="conf"></param>
        public void WriteFuncConfRamAndEeprom(KbFuncConf conf)
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // Writes the complement of the low byte of conf, e.g. conf 0x05 is sent as 0xFA,
                // matching the inversion undone in ReadFuncConfEeprom.
                spf.WriteTable(SpfTableHwFeatures, (byte)~(byte)conf);
            });
        }

        /// <summary>
        /// Liest die Inverter-Funktionskonfiguration aus dem EEPROM.
        /// </summary>
        /// <returns></returns>
        public KbFuncConf ReadFuncConfEeprom()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // The ~ operator promotes the byte to int, and the cast back to byte keeps the low
                // 8 bits, so a stored 0xFA reads back as 0x05.
                return (KbFuncConf)(byte)~spf.ReadMemory<byte>(SpfMemoryPage.Eeprom, SpfEepromFuncConf);
            });
        }

        /// <summary>
        /// Schreibt die Inverter-Funktionskonfiguration ins EEPROM.
        /// </summary>
        /// <param name="conf"></param>
        public void WriteFuncConfEeprom(KbFuncConf conf)
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // Same complement as the read path, so writing and then reading through these two
                // methods returns the original value.
                spf.WriteMemory(SpfMemoryPage.Eeprom, SpfEepromFuncConf, (byte)~(byte)conf);
            });
        }

        /// <summary>
        /// ReadVersionSw, ReadVersionFw and ReadVersionVarDat differ only in the index byte sent
        /// with table 7: 1, 5 and 4.
        /// </summary>
        public ushort ReadVersionSw()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                return spf.ReadTable<UInt16>(SpfTableVersions, (byte)1);
            });
        }

        public ushort ReadVersionFw()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                return spf.ReadTable<UInt16>(SpfTableVersions, (byte)5);
            });
        }

        public ushort ReadVersionVarDat()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                return spf.ReadTable<UInt16>(SpfTableVersions, (byte)4);
            });
        }

        public UInt32 ReadPowerId()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                var properties = spf.ReadTable(SpfTableProperties);
                // The properties table must be exactly 28 bytes; the power id is the UInt32 in
                // bytes 24 to 27, decoded in the machine's byte order by BitConverter.
                if (properties.Length != 28)
                    throw new NotSupportedException();

                var powerId = BitConverter.ToUInt32(properties, 24);
                // Both the all-zero and the all-ones value are rejected with NotSupportedException
                // from inside the WithRetry body.
                if (powerId == 0 || powerId == UInt32.MaxValue)
                    throw new NotSupportedException();

                return powerId;
            });
        }

        /// <summary>
        /// Deaktiviert das Loggen der Hardware-Version.
        /// </summary>
        public void DisableLogging()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                var logging = spf.ReadTable<byte>(SpfTableFreigaben);
                // Clears bits 0, 1 and 2 and keeps the rest, e.g. a read of 0x0F is written back
                // as 0x08.
                spf.WriteTable(SpfTableFreigaben, (byte)((logging & ~3) & ~4));
            });
        }

        public void EnableSoftwareUpdateService(bool enable = true)
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                spf.WriteTable(SpfTableSusEnable, new byte[] { enable ? (byte)1 : (byte)0 });
            });
        }

        public KbSoftwareUpdateServiceState GetSoftwareUpdateServiceState()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // The raw byte is cast to the enum without a range check, so an unknown value
                // comes back as an unnamed numeric enum value.
                var state = spf.ReadTable<byte>(SpfTableSusState);
                return (KbSoftwareUpdateServiceState)state;
            });
        }

        public void ResetSoftwareUpdateService()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                spf.WriteTable(SpfTableSusReset, new byte[] { 0x01 });
            });
        }

        /// <summary>
        /// Progress runs 0, then 1 after the start frame, 5 once ReceivingUpdate is seen, 5 to 95
        /// across the data blocks, 95 before the end frame and 100 after it.
        /// </summary>
        public void SendUpdateToSoftwareUpdateService(string filePath, Action<double> progressAction)
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            progressAction(0);

            // Send start message
            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // The start frame has the same shape as a data header: a type byte followed by
                // four 0xff bytes in place of a block address.
                spf.WriteTable(SpfTableSusSendData, new byte[] { SusSendDataMsgStart, 0xff, 0xff, 0xff, 0xff });
            });

            progressAction(1);

            // Wait for ReceivingUpdate state
            var waitingWatch = new System.Diagnostics.Stopwatch();
            // Polls every 100 ms. ReadyToReceiveUpdate and Invalid keep waiting, any other state
            // except ReceivingUpdate throws InvalidOperationException at once, and after 5000 ms a
            // TimeoutException ends the wait.
            waitingWatch.Reset();
            waitingWatch.Start();
            while (true)
            {
                var state = GetSoftwareUpdateServiceState();
                if (state == KbSoftwareUpdateServiceState.ReceivingUpdate)
                    break;

                if (state != KbSoftwareUpdateServiceState.ReadyToReceiveUpdate &&
                    state != KbSoftwareUpdateServiceState.Invalid)
                    throw new InvalidOperationException(string.Format("Wrong state!\nActual: {0}\nExpected: {1}", state, KbSoftwareUpdateServiceState.ReceivingUpdate));

                if (waitingWatch.ElapsedMilliseconds >= 5000)
                    throw new TimeoutException();

                Thread.Sleep(100);
            }

            progressAction(5);

            // Read the update file
            byte[] updateFile;
            using (var file = File.Open(filePath, FileMode.Open))
            {
                // updateFile is indexed by startindex up to file.Length, so it must hold at least
                // as many bytes as the stream reports.
                updateFile = StreamGetBytes.GetBytes(file);

                // Send update in 96 byte blocks
                for (int startindex = 0; startindex < file.Length; startindex += SusSendDataBlockSize)
                {
                    // Only the last block can be shorter, e.g. startindex 192 of a 200-byte file
                    // gives length 8.
                    var length = (int)(file.Length - startindex);
                    if (length > SusSendDataBlockSize) length = SusSendDataBlockSize;

                    // Read state
                    var state = GetSoftwareUpdateServiceState();

                    // prepare the data block
                    var blockAddr = SpfTools.ConvertStructToByteArray(startindex);
                    // Frame layout: byte 0 is the data type, then the bytes of startindex from
                    // SpfTools.ConvertStructToByteArray, then the payload, which is copied at
                    // fixed offset 5.
                    var transfer = new byte[1 + blockAddr.Length + length];
                    transfer[0] = SusSendDataMsgData;
                    Array.Copy(blockAddr, 0, transfer, 1, blockAddr.Length);
                    Array.Copy(updateFile, startindex, transfer, 5, length);

                    // and send it
                    inverter.Transaction.WithRetry(SpfController.Kb, () =>
                    {
                        try
                        {
                            spf.WriteTable(SpfTableSusSendData, transfer);
                        }
                        catch (SpfDllException e)
                        {
                            // An SpfInvalidRequest reply reads the state first. Every error then
                            // goes back to WithRetry, which resends the block.
                            if (e.ResultCode != SpfResultCode.SpfInvalidRequest)
                                throw;

                            // check failed; how did it behave? (no way too check for error response, unfortunately)
                            state = GetSoftwareUpdateServiceState();
                            throw;
                        }
                    });

                    // Reported after each block from its start offset, e.g. 96 of 200 bytes gives
                    // 96/200*90+5 = 48.2; the last block therefore reports below 95.
                    progressAction((double)startindex / file.Length * 90 + 5);
                }
            }

            progressAction(95);

            inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                // End frame, the same five-byte shape as the start frame with the end type byte.
                spf.WriteTable(SpfTableSusSendData, new byte[] { SusSendDataMsgEnd, 0xff, 0xff, 0xff, 0xff });
            });

            progressAction(100);
        }

        /// <summary>
        /// Returns true only when the save-login table reads back exactly 16 bytes; an
        /// address-not-accessible error gives false, and any other SPF error is rethrown.
        /// </summary>
        public bool CheckSaveLogin()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb, () =>
            {
                try
                {
                    byte[] table = spf.ReadTable(SpfTableSavelogin);
                    return table.Length == 16;
                }
                catch (SpfDllException e)
                {
                    if (e.ResultCode == SpfResultCode.SpfAddressNotAccessible)
                        return false;
                    throw;
                }
            });
        }

        public string ReadName()
        {
            var spf = _container.Resolve<Spf>();
            var inverter = _container.Resolve<IInverter>();

            return inverter.Transaction.WithRetry(SpfController.Kb,() =>
            {
                var nameBytes = spf.ReadTable(SpfTableName);
                // Encoding.ASCII turns bytes above 0x7F into '?'. The name is cut at the first
                // NUL, so a table padded with zeros gives only the text before them, and an empty
                // table gives an empty string.
                string name = System.Text.Encoding.ASCII.GetString(nameBytes, 0, nameBytes.Length);
                if (name.IndexOf('\0') > -1)
                    name = name.Substring(0, name.IndexOf('\0'));
                return name;
            });
        }
    }
}
