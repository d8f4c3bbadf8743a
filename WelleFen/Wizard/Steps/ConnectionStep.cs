/*
 * The first wizard step: the panel fills in host name and bus address, and Validate connects over
 * TCP/IP on port 81 with timeout 3000. It reads the Kb's name, versions, power id and generation,
 * and optionally the Pssb version and power id, into WizardLogic.Data for InfoStep. Communication
 * errors and an unknown power id are shown in a message box and return false, which keeps the
 * wizard on this step.
 */
using System;
using System.Windows.Forms;
using JalleRel.IO.Spf;
using LightCore;
using WelleFen.Device;
using WelleFen.Tools;
using WelleFen.UI.Panels;

namespace WelleFen.Wizard.Steps
{
    /// <summary>
    /// Connects to the inverter over TCP/IP and reads its identity and versions into WizardData.
    /// </summary>
    class ConnectionStep : WizardLogicStep
    {
        public const uint TcpPort = 81;
        public const int TcpTimeout = 3000;

        private readonly IContainer _container;

        public ConnectionStep(IContainer container, WizardLogic logic) : base(logic)
        {
            _container = container;
            // Empty until the connection panel fills it in.
            TcpHostName = string.Empty;
            TcpBusAddress = 1;
            AllowNext = true;
            AllowPrevious = false;
            Panel = new ConnectionPanel(this);
        }

        public string TcpHostName { get; set; }

        public byte TcpBusAddress { get; set; }

        public override string Title
        {
            get { return Localization.ConnectionStepTitle; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override bool Validate()
        {
            try
            {
                var spf = _container.Resolve<Spf>();
                var inverter = _container.Resolve<IInverter>();
                var kb = _container.Resolve<IKb>();
                var pssb = _container.Resolve<IPssb>();
                var data = WizardLogic.Data;

                // Must come first, because Inverter.Select uses BusAddress for every read that
                // follows.
                inverter.BusAddress = TcpBusAddress;
                spf.SetTcpIp(TcpHostName, TcpPort, TcpTimeout);
                spf.AutoOnline(true);

                data.InverterName = kb.ReadName();
                data.UiVersion = kb.ReadVersionSw();
                data.FwVersion = kb.ReadVersionFw();
                data.VarDatVersion = kb.ReadVersionVarDat();
                data.PowerId = kb.ReadPowerId();
                // Stored on the inverter because Main's reads depend on the generation, as the
                // tests show.
                inverter.Generation = kb.ReadInverterGeneration();
                // A Pssb NotSupportedException means the inverter has no Pssb; it does not fail
                // the step.
                try
                {
                    data.PssbVersion = pssb.ReadVersionPssb();
                    data.PssbPowerId = pssb.ReadPowerId();
                    data.PssbAvailable = true;
                }
                catch (NotSupportedException)
                {
                    data.PssbAvailable = false;
                    // A null version makes InfoStep's Pssb comparison give None.
                    data.PssbVersion = null;
                }
                return true;
            }
            catch (SpfDllException)
            {
                ShowError(Localization.GlobalCommunicationError);
            }
            catch (SpfCommunicationException)
            {
                ShowError(Localization.GlobalCommunicationError);
            }
            catch (NotSupportedException)
            {
                ShowError(Localization.ConnectionStepUnknownPowerId);
            }
            return false;
        }

        private void ShowError(string text)
        {
            // MessageBoxEx shows the box on the form's thread when Validate runs off it.
            MessageBoxEx.Show(_container.Resolve<MainForm>(), text, Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
