/*
 * The step that offers the update: it compares the inverter versions stored in WizardLogic.Data by
 * the connection step with the versions given on the command line. Validate picks a question by
 * how the UI versions compare, asks it, and on Yes returns the result of IDoWork.Update, so the
 * wizard moves on only after an accepted update. The Next caption names the update file and is set
 * on entering the step.
 */
using System.IO;
using System.Windows.Forms;
using LightCore;
using WelleFen.Tools;
using WelleFen.UI.Panels;

namespace WelleFen.Wizard.Steps
{
    /// <summary>
    /// Compares what the inverter has with what the update file offers, and writes the update.
    /// </summary>
    class InfoStep : WizardLogicStep
    {
        private readonly IContainer _container;

        public InfoStep(IContainer container, WizardLogic logic) : base(logic)
        {
            _container = container;
            AllowNext = true;
            Panel = new InfoPanel(this);
        }

        /// <summary>
        /// Resolved on each use; Options is a singleton, so it is always the instance parsed at
        /// start.
        /// </summary>
        private Options Options
        {
            get { return _container.Resolve<Options>(); }
        }

        public ushort InverterVersionUi
        {
            get { return WizardLogic.Data.UiVersion; }
        }

        public ushort InverterVersionFw
        {
            get { return WizardLogic.Data.FwVersion; }
        }

        public ushort? InverterVersionPssb
        {
            get { return WizardLogic.Data.PssbVersion; }
        }

        public ushort? UpdateVersionUi
        {
            get { return Options.GetUiVersion(); }
        }

        public ushort? UpdateVersionFw
        {
            get { return Options.GetFwVersion(); }
        }

        public ushort? UpdateVersionPssb
        {
            get { return Options.GetPssbVersion(); }
        }

        public bool PssbAvailable
        {
            get { return WizardLogic.Data.PssbAvailable; }
        }

        public UpdateType UpdateType
        {
            // The UI version alone decides the question asked in Validate.
            get { return Compare(InverterVersionUi, UpdateVersionUi); }
        }

        public UpdateType UpdateTypePssb
        {
            get { return Compare(InverterVersionPssb, UpdateVersionPssb); }
        }

        /// <summary>
        /// True when the update file holds neither a firmware nor a PSSB part.
        /// </summary>
        public bool OnlyUiUpdate
        {
            get { return UpdateVersionFw == null && UpdateVersionPssb == null; }
        }

        public override string Title
        {
            get { return Localization.InfoStepTitle; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// None when either side is missing; otherwise e.g. installed 0x0530 and offered 0x0541
        /// give Upgrade, equal values Same, and a lower offer Downgrade.
        /// </summary>
        private static UpdateType Compare(ushort? installed, ushort? offered)
        {
            if (installed == null || offered == null)
                return UpdateType.None;
            if (offered > installed)
                return UpdateType.Upgrade;
            return offered == installed ? UpdateType.Same : UpdateType.Downgrade;
        }

        public override void OnEnter()
        {
            // Set here, not in the constructor; the form then shows it because ShowStep calls
            // UpdateButtons after OnEnter.
            TitleNext = Localization.InfoStepUpdate.FormatWith(Path.GetFileName(Options.File));
            base.OnEnter();
        }

        public override bool Validate()
        {
            var file = Path.GetFileName(Options.File);
            var name = WizardLogic.Data.InverterName;
            string question;
            switch (UpdateType)
            {
                case UpdateType.Same:
                    // Prints the version as two hex bytes: 0x0530 gives 0x05 and 0x30, so "05.30".
                    // Same is reached only when both versions are set.
                    question = Localization.InfoStepDoUpdateSameVersion.FormatWith(file, "{0:X2}.{1:X2}".FormatWith(UpdateVersionUi >> 8, UpdateVersionUi & 0xFF), name);
                    break;
                case UpdateType.Downgrade:
                    question = Localization.InfoStepDoUpdateOlderVersion.FormatWith(file, name);
                    break;
                // Covers Upgrade and None; None here means no ui= was given, since the installed
                // UI version is never null.
                default:
                    question = Localization.InfoStepDoUpdate.FormatWith(file, name);
                    break;
            }

            // Anything but Yes returns false, so the wizard stays on this step.
            if (MessageBoxEx.Show(_container.Resolve<MainForm>(), question, Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return false;
            return _container.Resolve<IDoWork>().Update(Options.File);
        }
    }
}
