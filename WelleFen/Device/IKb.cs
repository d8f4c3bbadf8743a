/*
 * Operations on the Kb controller: identity, version and power id reads, function configuration in
 * RAM and EEPROM, logging, and the software update service. The tests drive that service in order:
 * enable it, poll its state until it is ready, send the file with a progress callback, poll again
 * for the CRC result, then reset it.
 */
using System;

namespace WelleFen.Device
{
    interface IKb
    {
        InverterGeneration ReadInverterGeneration();
        KbHardwareFeatures ReadHardwareFeatures();
        void WriteFuncConfRamAndEeprom(KbFuncConf conf);
        KbFuncConf ReadFuncConfEeprom();
        void WriteFuncConfEeprom(KbFuncConf conf);
        ushort ReadVersionSw();
        ushort ReadVersionFw();
        ushort ReadVersionVarDat();
        UInt32 ReadPowerId();
        void DisableLogging();
        void EnableSoftwareUpdateService(bool enable = true);
        KbSoftwareUpdateServiceState GetSoftwareUpdateServiceState();
        void ResetSoftwareUpdateService();
        void SendUpdateToSoftwareUpdateService(string filePath, Action<double> progressAction);
        bool CheckSaveLogin();
        string ReadName();
    }
}
