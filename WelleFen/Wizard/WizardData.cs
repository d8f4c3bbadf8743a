/*
 * Property bag the wizard steps share; WizardLogic swaps in a fresh one on ClearData. PssbVersion
 * is nullable, unlike the other versions.
 */
using System;

namespace WelleFen.Wizard
{
    class WizardData
    {
        public String InverterName { get; set; }

        public ushort UiVersion { get; set; }
        public ushort FwVersion { get; set; }
        public ushort? PssbVersion { get; set; }
        public ushort VarDatVersion { get; set; }
        public uint PowerId { get; set; }
        public uint PssbPowerId { get; set; }


        public Boolean PssbAvailable { get; set; }
    }
}
