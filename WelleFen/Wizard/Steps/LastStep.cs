namespace WelleFen.Wizard.Steps
{
    /// <summary>
    /// Ends the list of steps (WizardLogic.GotoLast); it has no panel.
    /// </summary>
    class LastStep : WizardLogicStep
    {
        public LastStep(WizardLogic logic) : base(logic)
        {
        }

        public override string Title
        {
            get { return Localization.LastStepTitle; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
