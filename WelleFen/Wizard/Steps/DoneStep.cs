using WelleFen.UI.Panels;

namespace WelleFen.Wizard.Steps
{
    /// <summary>
    /// Shown after a written update; its button starts the wizard again for the next inverter.
    /// </summary>
    class DoneStep : WizardLogicStep
    {
        public DoneStep(WizardLogic logic) : base(logic)
        {
            AllowPrevious = false;
            AllowNext = true;
            TitleNext = Localization.LastStepButtonDone;
            Panel = new DonePanel(this);
        }

        public override string Title
        {
            get { return Localization.DoneStepTitle; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override bool Validate()
        {
            WizardLogic.Restart();
            return true;
        }
    }
}
